/*
 * Immutable point of two doubles that compares by exact coordinate values and converts to and from
 * a semicolon-separated text form. Save writes X then Y with IoUtils.Format, and Read splits such
 * text and parses the first two parts with IoUtils.ReadNumber.
 */
using System;
using System.Linq;
using Com.Norritor.Cake.CakeApp.IO;

// ReSharper disable CompareOfFloatsByEqualityOperator
namespace Com.Norritor.Cake.CakeApp.Model
{
    [Serializable]
    public class PointD : IPersistContent
    {
        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        private PointD() {}

        public double X { get; }

        public double Y { get; }

        public override string ToString()
        {
            return "[" + X + "," + Y + "]";
        }

        public override bool Equals(object obj)
        {
            var p2 = obj as PointD;
            // Casting to object makes this a plain reference null check; the overloaded == would
            // call Equals on p2 and so cannot be used when p2 is null.
            if ((object)p2 != null)
            {
                return X == p2.X && Y == p2.Y;
            }
            else
            {
                return base.Equals(obj);
            }
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode();
        }

        public static bool operator == (PointD m1, PointD m2)
        {
            return m1.Equals(m2);
        }

        public static bool operator != (PointD m1, PointD m2)
        {
            return !(m1 == m2);
        }

        public string Save()
        {
            return IoUtils.Format(X) + ";" + IoUtils.Format(Y);
        }

        /// <summary>
        /// Builds a new point and leaves this one unchanged. Empty parts are dropped, so "1;;2"
        /// gives [1,2]; parts after the second are ignored, and fewer than two parts make ElementAt
        /// throw.
        /// </summary>
        public object Read(string msg)
        {
            var list = msg.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(IoUtils.ReadNumber);
            return new PointD(list.ElementAt(0), list.ElementAt(1));
        }
    }
}

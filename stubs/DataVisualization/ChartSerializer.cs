// Stand-in for System.Windows.Forms.DataVisualization (Mono's is an empty shell): saves and loads
// a chart's content.
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// Saves a chart's background, areas (with their axes), legends, titles and series (with their
    /// points) as XML, and loads such XML into a chart in place of what it held. Every settable
    /// property of text, number, colour, font or enumeration type is kept; Tag is not.
    /// </summary>
    public class ChartSerializer
    {
        private readonly Chart chart;

        internal ChartSerializer(Chart chart)
        {
            this.chart = chart;
        }

        /// <summary>
        /// Writes from the stream's position and leaves it after the XML.
        /// </summary>
        public void Save(Stream stream)
        {
            var root = new XElement("Chart", new XAttribute("BackColor", Convert(chart.BackColor)));
            root.Add(chart.ChartAreas.Select(x => ToXml("ChartArea", x)));
            root.Add(chart.Legends.Select(x => ToXml("Legend", x)));
            root.Add(chart.Titles.Select(x => ToXml("Title", x)));
            root.Add(chart.Series.Select(x => ToXml("Series", x)));
            root.Save(stream);
        }

        /// <summary>
        /// Reads XML written by Save from the stream's position.
        /// </summary>
        public void Load(Stream stream)
        {
            var root = XElement.Load(stream);
            chart.BackColor = (Color)TypeDescriptor.GetConverter(typeof(Color))
                .ConvertFromInvariantString((string)root.Attribute("BackColor"));
            chart.ChartAreas.Clear();
            chart.Legends.Clear();
            chart.Titles.Clear();
            chart.Series.Clear();
            foreach (var e in root.Elements())
            {
                switch (e.Name.LocalName)
                {
                    case "ChartArea":
                        chart.ChartAreas.Add((ChartArea)FromXml(e, new ChartArea()));
                        break;
                    case "Legend":
                        chart.Legends.Add((Legend)FromXml(e, new Legend()));
                        break;
                    case "Title":
                        chart.Titles.Add((Title)FromXml(e, new Title()));
                        break;
                    case "Series":
                        chart.Series.Add((Series)FromXml(e, new Series()));
                        break;
                }
            }
        }

        /// <summary>
        /// Simple properties become attributes; read-only element properties (axes, grid, labels)
        /// and a series' points become child elements.
        /// </summary>
        private static XElement ToXml(string name, object element)
        {
            var e = new XElement(name);
            foreach (var p in element.GetType().GetProperties())
            {
                var value = p.GetValue(element);
                if (p.CanWrite && IsSimple(p.PropertyType) && value != null)
                {
                    e.SetAttributeValue(p.Name, Convert(value));
                }
                else if (!p.CanWrite && IsElement(p.PropertyType))
                {
                    e.Add(ToXml(p.Name, value));
                }
            }

            if (element is Series series)
            {
                e.Add(series.Points.Select(x => new XElement("Point",
                    new XAttribute("X", x.XValue.ToString("R", CultureInfo.InvariantCulture)),
                    new XAttribute("Y", x.YValues[0].ToString("R", CultureInfo.InvariantCulture)))));
            }

            return e;
        }

        private static object FromXml(XElement e, object element)
        {
            foreach (var a in e.Attributes())
            {
                var p = element.GetType().GetProperty(a.Name.LocalName);
                p.SetValue(element, TypeDescriptor.GetConverter(p.PropertyType).ConvertFromInvariantString(a.Value));
            }

            foreach (var child in e.Elements())
            {
                if (child.Name == "Point" && element is Series series)
                {
                    series.Points.AddXY(double.Parse((string)child.Attribute("X"), CultureInfo.InvariantCulture),
                        double.Parse((string)child.Attribute("Y"), CultureInfo.InvariantCulture));
                    continue;
                }

                FromXml(child, element.GetType().GetProperty(child.Name.LocalName).GetValue(element));
            }

            return element;
        }

        private static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(double)
                || type == typeof(Color) || type == typeof(Font);
        }

        private static bool IsElement(Type type)
        {
            return type.Namespace == typeof(Chart).Namespace && !type.IsArray && !typeof(IEnumerable).IsAssignableFrom(type);
        }

        private static string Convert(object value)
        {
            return value is double d ? d.ToString("R", CultureInfo.InvariantCulture)
                : TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
        }
    }
}

/*
 * Saves and restores a control's position and size in a text file named after the control's Name,
 * under local application data. The constructor captures the control's current bounds, Load
 * overwrites whichever of Left, Top, Width and Height the file contains, and ApplyTo writes them
 * back onto a control. Save writes the four values currently held.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Com.Norritor.Cake.CakeApp.UI
{
    public class FormSettings
    {
        private int? left;
        private int? top;
        private int? width;
        private int? height;

        public string Name { get; set; }

        public string Filename
        {
            get
            {
                var path = Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData);

                // Controls with the same Name share one settings file.
                return path + "/Norritor/CAKE/" + Name + "-settings.txt";
            }
        }

        /// <summary>
        /// Copying first means that keys missing from the file keep the control's current values
        /// after Load.
        /// </summary>
        public FormSettings(Control c)
        {
            CopyFrom(c);
        }

        public void CopyFrom(Control c)
        {
            left = c.Left;
            top = c.Top;
            width = c.Width;
            height = c.Height;
            Name = c.Name;
        }

        public void ApplyTo(Control c)
        {
            if (left.HasValue)
                c.Left = left.Value;

            if (top.HasValue)
                c.Top = top.Value;

            if (width.HasValue)
                c.Width = width.Value;

            if (height.HasValue)
                c.Height = height.Value;
        }

        public bool Load()
        {
            if (!File.Exists(Filename))
                return false;

            using (var reader = new StreamReader(Filename))
            {
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    // Each line is split at every '=', and only the first two parts are used.
                    var tokens = line.Split('=');
                    if (tokens.Length >= 2)
                    {
                        // The value is parsed before the key is checked, so any line with '=' and
                        // a non-integer value, even one with an unknown key, throws a
                        // FormatException.
                        int v = int.Parse(tokens[1], CultureInfo.InvariantCulture);
                        switch (tokens[0])
                        {
                            case "Left":
                                left = v;
                                break;
                            case "Top":
                                top = v;
                                break;
                            case "Width":
                                width = v;
                                break;
                            case "Height":
                                height = v;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            return true;
        }

        public void Save()
        {
            var path = Path.GetDirectoryName(Filename);
            if (path != null) Directory.CreateDirectory(path);

            using (var writer = new StreamWriter(Filename))
            {
                // Values are written in invariant culture, for example "Left=120", which matches
                // the invariant parse in Load.
                writer.WriteLine("Left=" + left?.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine("Top=" + top?.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine("Width=" + width?.ToString(CultureInfo.InvariantCulture));
                writer.WriteLine("Height=" + height?.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}

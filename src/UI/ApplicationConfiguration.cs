/*
 * Stores the user's paper size, number-format choice, kinetics guideline mode and security
 * classifier as key=value lines in an ini file under the user's local application data folder.
 * Load reads the file line by line and turns each recognised text value into an enum, bool or
 * string property, and properties whose keys never appear keep their current values. Save
 * recreates the folder if needed and overwrites the whole file. The string constants are shared by
 * both methods, so the text Save writes is the same text Load compares against.
 */
using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.Model.Reports;
using System;
using System.IO;

namespace Com.Norritor.Cake.CakeApp.UI
{
    class ApplicationConfiguration
    {
        private const string PreferredPaperSizeConfigKey = "PreferredPaperSize";
        private const string PreferA4PaperValue = "A4";
        private const string PreferUsLetterPaperValue = "USLetter";
        private const string UseInternationalFormatConfigKey = "UseInternationalFormat";
        private const string UseInternationalFormatYes = "Yes";
        private const string UseInternationalFormatNo = "No";
        private const string ApplicationModeConfigKey = "ApplicationMode";
        private const string ApplicationModeFocus = "FOCUS";
        private const string ApplicationModeEpa = "EPA";
        /// <summary>
        /// Load reads both this and "Both" as FocusEpa, but Save writes only this form, so "Both"
        /// is accepted on input and never written.
        /// </summary>
        private const string ApplicationModeFocusEpa = "Focus + EPA";
        private const string ApplicationModeBoth = "Both";
        private const string ApplicationModeIcama = "ICAMA";
        private const string SecurityClassifierKey = "SecurityClassifier";

        public const string DefaultSecurityClassifier = "Internal use only";

        public string FileName
        {
            get
            {
                var path = Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData);

                // The path is built by plain concatenation with '/' separators, and Save derives
                // the folder to create from it.
                return path + "/Norritor/CAKE/ApplicationConfiguration.ini";
            }
        }

        public PreferredPaperSize PreferredPaperSize { get; set; }

        public bool UseInternationalFormat { get; set; }

        public KineticsGuidelines ApplicationMode { get; set; }

        public string SecurityClassifier { get; set; }

        public bool Load()
        {
            // A missing file leaves every property as it was, and the false result tells the
            // caller that nothing was read.
            if (!File.Exists(FileName))
            {
                return false;
            }

            using (var reader = new StreamReader(FileName))
            {
                string line;
                // Lines are applied in file order, so if a key repeats, the last line wins.
                while ((line = reader.ReadLine()) != null)
                {
                    // Only the first '=' splits, so a value may contain '='.
                    var keyValue = line.Split(new[] { '=' }, 2);

                    // Lines without '=' are skipped, and keys must match exactly and
                    // case-sensitively, so " PreferredPaperSize" or "preferredpapersize" changes
                    // nothing.
                    if (keyValue.Length >= 2)
                    {
                        // Any unrecognised paper value, including an empty one, resets the
                        // property to NotSet instead of keeping the earlier value.
                        if (keyValue[0].Equals(PreferredPaperSizeConfigKey))
                        {
                            if (keyValue[1].Equals(PreferA4PaperValue))
                            {
                                PreferredPaperSize = PreferredPaperSize.A4;
                            }
                            else if (keyValue[1].Equals(PreferUsLetterPaperValue))
                            {
                                PreferredPaperSize = PreferredPaperSize.USLetter;
                            }
                            else
                            {
                                PreferredPaperSize = PreferredPaperSize.NotSet;
                            }
                        }

                        if (keyValue[0].Equals(UseInternationalFormatConfigKey))
                        {
                            // Only the exact text "Yes" gives true, so "yes", "True" or an empty
                            // value all give false.
                            if (keyValue[1].Equals(UseInternationalFormatYes))
                            {
                                UseInternationalFormat = true;
                            }
                            else
                            {
                                UseInternationalFormat = false;
                            }
                        }

                        if (keyValue[0].Equals(ApplicationModeConfigKey))
                        {
                            if (keyValue[1].Equals(ApplicationModeFocus))
                            {
                                ApplicationMode = KineticsGuidelines.Focus;
                            }
                            else if (keyValue[1].Equals(ApplicationModeEpa))
                            {
                                ApplicationMode = KineticsGuidelines.Epa;
                            }
                            else if (keyValue[1].Equals(ApplicationModeFocusEpa)
                                || keyValue[1].Equals(ApplicationModeBoth))
                            {
                                ApplicationMode = KineticsGuidelines.FocusEpa;
                            }
                            else if (keyValue[1].Equals(ApplicationModeIcama))
                            {
                                ApplicationMode = KineticsGuidelines.Icama;
                            }
                            else
                            {
                                ApplicationMode = KineticsGuidelines.NotSet;
                            }
                        }

                        // The value is taken verbatim, including any later '=' and any surrounding
                        // spaces.
                        if (keyValue[0].Equals(SecurityClassifierKey))
                        {
                            SecurityClassifier = keyValue[1];
                        }
                    }
                }
            }

            return true;
        }

        public void Save()
        {
            // The folder must exist before StreamWriter can create the file, and CreateDirectory
            // does nothing if it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            using (var writer = new StreamWriter(FileName))
            {
                // Every value other than USLetter, including NotSet, is written as A4, so a NotSet
                // paper size becomes A4 after a Save and a Load.
                writer.WriteLine(
                    PreferredPaperSizeConfigKey + "=" +
                    (PreferredPaperSize == PreferredPaperSize.USLetter ?
                        PreferUsLetterPaperValue : PreferA4PaperValue));

                writer.WriteLine(
                    UseInternationalFormatConfigKey + "=" +
                    (UseInternationalFormat ? UseInternationalFormatYes :
                        UseInternationalFormatNo));

                // NotSet and any other unmatched mode map to null, and then the key is left out,
                // so a later Load keeps whatever ApplicationMode already held.
                var applicationModeStr = ApplicationMode == KineticsGuidelines.Focus ?
                        ApplicationModeFocus : ApplicationMode == KineticsGuidelines.Epa ?
                        ApplicationModeEpa : ApplicationMode == KineticsGuidelines.FocusEpa ?
                        ApplicationModeFocusEpa : ApplicationMode == KineticsGuidelines.Icama ?
                        ApplicationModeIcama : null;

                if (applicationModeStr != null)
                {
                    writer.WriteLine(ApplicationModeConfigKey + "=" + applicationModeStr);
                }

                // A null classifier writes "SecurityClassifier=", which Load reads back as an
                // empty string, not null.
                writer.WriteLine(SecurityClassifierKey + "=" + SecurityClassifier);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.Norritor.Cake.CakeApp.Model;
using Com.Norritor.Cake.CakeApp.Utilities;

namespace Com.Norritor.Cake.CakeApp.IO
{
    /// <summary>
    /// Column conventions of data set files and pasted tables, and the reading of a data set file.
    /// </summary>
    public static class DataSetCsvIo
    {
        public static IEnumerable<char> AllowedDelimiters => new[] { ',', ';', '\t' };

        /// <summary>
        /// Turns a column header into the name the data grid shows: a reserved alias ("T", "P",
        /// "M", ...) becomes what it stands for, and a compartment key (such as "A1") becomes the
        /// compartment's exported name. Other headers are returned trimmed.
        /// </summary>
        public static string DeAlias(string header, IDictionary<string, string> compartmentNamesAgainstExportedNames)
        {
            var name = header.Trim();
            var alias = FocusConstants.ColumnAliases.FirstOrDefault(x => x.Key.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            if (alias.Key != null)
            {
                name = alias.Value;
            }

            var key = compartmentNamesAgainstExportedNames.Keys.FirstOrDefault(x => x.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            return key != null ? compartmentNamesAgainstExportedNames[key] : name;
        }

        /// <summary>
        /// Reads a delimited data set file as a new data set named after the file, numbered as
        /// duplicates are when another data set has that name. The checks of
        /// <see cref="CsvImportValidator"/> run from the coarsest to the finest, so the first one
        /// that fails names the fault most precisely; its description is thrown as a
        /// <see cref="DatasetValidationException"/>. A file without a header row takes the default
        /// columns: time, then the compartments of the topology in order. Header names are matched
        /// through the aliases and the compartments' exported names; rows with no value at all
        /// are skipped.
        /// </summary>
        public static DataSet Read(DataModel model, Topology topology, string path)
        {
            var rawFileContent = File.ReadAllText(path);
            Check(CsvImportValidator.IsEmptyFile(rawFileContent));
            var (dataMessage, delimiter) = CsvImportValidator.ValidateData(rawFileContent);
            Check(dataMessage);
            Check(CsvImportValidator.IsDuplicateHeaders(rawFileContent));

            var rows = rawFileContent.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Split(delimiter))
                .ToList();
            var hasHeader = Check(CsvImportValidator.ValidateHeader(model, rows[0])).Severity == Severity.Valid;
            var columns = hasHeader
                ? rows[0].Select(x => DeAlias(x, model.ComponentNameMap))
                    .Select(x => model.ComponentNameMap.FirstOrDefault(y => y.Value == x).Key ?? x)
                    .ToList()
                : new[] { "Time" }.Concat(topology.CompartmentNames).ToList();

            var name = Path.GetFileNameWithoutExtension(path);
            var dataSet = new DataSet(model) { Name = model.Data.Any(x => x.Name == name) ? DataSet.UniqueName(model, name + " (", 2, ")") : name };
            foreach (var row in rows.Skip(hasHeader ? 1 : 0).Where(x => !x.All(IoUtils.IsNA)))
            {
                var observation = new Observation(double.NaN, topology.CompartmentNames);
                for (var i = 0; i < row.Length && i < columns.Count; i++)
                {
                    var value = IoUtils.ReadNumberLocalOrInvariant(row[i], acceptNAValue: true);
                    if (columns[i] == "Time")
                    {
                        observation.Time = value;
                    }
                    else
                    {
                        observation.SetValue(columns[i], value);
                    }
                }

                dataSet.Data.Add(observation);
            }

            if (hasHeader)
            {
                Check(CsvImportValidator.IsHeaderWithoutData(dataSet, rows[0]));
            }

            return dataSet;
        }

        private static CsvImportMessage Check(CsvImportMessage message)
        {
            if (message.Severity == Severity.Error)
            {
                throw new DatasetValidationException(message.Description);
            }

            return message;
        }
    }
}

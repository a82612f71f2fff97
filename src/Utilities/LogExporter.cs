namespace Com.Norritor.Cake.CakeApp.Utilities
{
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;

    public static class LogExporter
    {
        public static async Task ExportToLogfile(string fileName)
        {
            // Written as UTF-16 (Encoding.Unicode) with no byte-order mark, although LogWriter
            // reports UTF8.
            var data = Encoding.Unicode.GetBytes(Program.LogWriter.GetCurrentLogs());

            // Manually setUseAsync (last parameter) to true since otherwise .NET will give this no async flag, resulting in a performance hit.
            using (var fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: 4096, useAsync: true))
            {
                // ConfigureAwait(false) means the code after the await does not return to the UI
                // thread.
                await fileStream.WriteAsync(data, 0, data.Length).ConfigureAwait(false);
            }
        }
    }
}

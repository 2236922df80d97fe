// Stand-ins for the services the platform head registers: the label printer (IPrintEtichetta) and the
// file exporter (IFileExporter). Both write what they get into the output folder (setting DRAVEREN_OUT).
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using DraveRen.Models;
using DraveRen.Services;
using Xamarin.Forms;

namespace DraveRen.Platform
{
    static class Output
    {
        public static string Write(string name, string content)
        {
            var dir = Environment.GetEnvironmentVariable("DRAVEREN_OUT") ?? Path.Combine(Path.GetTempPath(), "draveren");
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, string.Join("_", name.Split(Path.GetInvalidFileNameChars())));
            File.WriteAllText(file, content);
            return file;
        }
    }

    public class LabelPrinter : IPrintEtichetta
    {
        public Task<bool> Stampa(Articolo lotto, Page parent, int numcopies)
        {
            var label = new StringBuilder();
            for (int i = 0; i < numcopies; i++)
                label.AppendLine(lotto.Codice + ";" + lotto.Descrizione + ";" + lotto.Ean);
            Output.Write("etichetta_" + lotto.Codice + ".txt", label.ToString());
            return Task.FromResult(true);
        }
    }

    public class FileExporter : IFileExporter
    {
        public Task ExportTxtAsync(StringBuilder builder, string titolo)
        {
            Output.Write(titolo + ".txt", builder.ToString());
            return Task.CompletedTask;
        }

        public Task ExportCsvAsync(StringBuilder builder, string titolo)
        {
            Output.Write(titolo + ".csv", builder.ToString());
            return Task.CompletedTask;
        }
    }
}

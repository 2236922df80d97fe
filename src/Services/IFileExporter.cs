/*
 * Declares async export of StringBuilder contents, as plain text or CSV, under a title.
 */
using System.Text;
using System.Threading.Tasks;

namespace DraveRen.Services
{
    public interface IFileExporter
    {
        Task ExportTxtAsync(StringBuilder builder, string titolo);
        Task ExportCsvAsync(StringBuilder builder, string titolo);
    }
}

/*
 * Holds three integer column indexes, for the Codice, Descrizione and Prezzo columns.
 */
using CsvHelper;

namespace DraveRen.ViewModels
{
    public class ColumnMapping
    {
        public int CodiceIndex { get; set; }
        public int DescrizioneIndex { get; set; }
        public int PrezzoIndex { get; set; }
    }
}

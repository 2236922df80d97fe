/*
 * Represents a delivery note with its date, sender, receiver and Stock rows, plus display-only
 * summaries. Notes sort newest first.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DraveRen.Models
{
    // Bolla di carico/scarico tra due posizioni
    public class Bolla : Item
    {
        public DateTime Data { get; set; }
        public string EseguitoDa { get; set; }
        public Dipendente Da { get; set; }
        // Un Cliente indica la consegna al cliente
        public Dipendente Verso { get; set; }
        public ObservableCollection<Stock> Stocks { get; set; }

        // Alias di Data per il DatePicker
        [JsonIgnore]
        public DateTime DataString
        {
            get => Data;
            set => Data = value;
        }

        /// <summary>
        /// Formats the date as day/month/year with a 24-hour clock, and never as a date alone.
        /// </summary>
        [JsonIgnore]
        public string DataOraString => Data.ToString("dd/MM/yyyy HH:mm");

        // Riassunto breve delle righe: "COD1 x2, COD2 x5, ..."
        [JsonIgnore]
        public string DettaglioCorto
        {
            get
            {
                // A null or empty Stocks collection yields an empty string instead of throwing.
                if (Stocks == null || Stocks.Count == 0) return "";
                // Only the first three rows are listed. With five rows A x2, B x5, C x1, D x3 and
                // E x4, the text is "A x2, B x5, C x1 (+2)".
                var righe = Stocks.Take(3).Select(o => o.Codice + " x" + o.Pezzi);
                string s = string.Join(", ", righe);
                if (Stocks.Count > 3) s += " (+" + (Stocks.Count - 3) + ")";
                return s;
            }
        }

        public Bolla()
        {
            // Starts with an empty row collection so rows can be added at once.
            Stocks = new ObservableCollection<Stock>();
        }

        public override int CompareTo(Item other)
        {
            if (other is Bolla b)
            {
                // Newer dates come first; equal dates fall back to Nome, then Descrizione.
                int c = CompareDateDesc(Data, b.Data);
                return c != 0 ? c : base.CompareTo(other);
            }
            return base.CompareTo(other);
        }
    }
}

/*
 * Holds an article's catalogue data, including up to three links, and orders articles by code. The
 * JsonIgnore members are computed for display and are left out of the serialized object.
 */
using Newtonsoft.Json;

namespace DraveRen.Models
{
    public class Articolo : Item
    {
        public string Codice { get; set; }
        public string CodiceCorrelato { get; set; }
        public string Ean { get; set; }
        public string Note { get; set; }
        public string Scaffale { get; set; }
        public string ScaffaleUsato { get; set; }
        public decimal Prezzo { get; set; }
        public int Scorta { get; set; }
        public int Quanto { get; set; }
        public string Idfornitore { get; set; }
        // Nome del fornitore
        public string Fornitore { get; set; }
        public bool Alert_15 { get; set; }
        public bool Kit { get; set; }
        public int NumeroPerKit { get; set; }
        public UrlLink Url1 { get; set; }
        public UrlLink Url2 { get; set; }
        public UrlLink Url3 { get; set; }

        /// <summary>
        /// NotKit mirrors Kit for bindings. IsCorrelato compares codes case-sensitively, so a
        /// CodiceCorrelato of "a1" on article "A1" still counts as correlated.
        /// </summary>
        [JsonIgnore]
        public bool NotKit => !Kit;

        // Correlato: punta al codice di un altro articolo
        [JsonIgnore]
        public bool IsCorrelato => !string.IsNullOrEmpty(CodiceCorrelato) && CodiceCorrelato != Codice;

        /// <summary>
        /// The three links start as empty objects, so bindings such as Url1.Url never meet null on
        /// a new article.
        /// </summary>
        public Articolo()
        {
            Url1 = new UrlLink();
            Url2 = new UrlLink();
            Url3 = new UrlLink();
        }

        public override int CompareTo(Item other)
        {
            // The code comparison ignores case and applies only against another Articolo; equal
            // codes fall back to Nome, then Descrizione.
            if (other is Articolo a)
            {
                int c = CompareText(Codice, a.Codice);
                return c != 0 ? c : base.CompareTo(other);
            }
            return base.CompareTo(other);
        }
    }
}

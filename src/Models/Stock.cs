/*
 * Represents an article held at one location, adding kit piece counts, used and external
 * quantities, and display helpers for the first link and the location name. The location name is
 * resolved through AppManager's GUI_ constants and its Dipendenti list. Copies are shallow, but
 * UpdateUrl replaces the links with fresh objects.
 */
using DraveRen.Services;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace DraveRen.Models
{
    // Giacenza di un articolo in una posizione (magazzino, dipendente, cliente)
    public class Stock : Articolo
    {
        // Id del detentore (dipendente o AppManager.GUI_*)
        public string Posizione { get; set; }

        // Pezzi dei kit; per gli articoli normali Pezzi coincide con Quanto
        [JsonProperty("PezziKit")]
        private int _pezzi;

        [JsonIgnore]
        public int Pezzi
        {
            // Kit rows read the separate kit counter and other rows read Quanto. With Quanto 4 and
            // no Kit, Pezzi gives 4, and setting Pezzi to 6 writes Quanto. Turning Kit on later
            // switches which value Pezzi shows.
            get => Kit ? _pezzi : Quanto;
            set
            {
                if (Kit) _pezzi = value;
                else Quanto = value;
            }
        }

        public int Usato { get; set; }
        public int Esterni { get; set; }
        public bool EsterniEnable { get; set; }
        public string ScaffaleEsterni { get; set; }
        public DateTime UltimoSpostamento { get; set; }

        [JsonIgnore]
        public bool QuantoEnable => Quanto > 0;

        [JsonIgnore]
        public bool UsatoEnable => Usato > 0;

        [JsonIgnore]
        public string IsKit => Kit ? "KIT x" + NumeroPerKit : "";

        /// <summary>
        /// Takes the first of Url1, Url2 and Url3 whose Url is not blank, skipping null links. It
        /// is recomputed on every read.
        /// </summary>
        UrlLink PrimoLink => new[] { Url1, Url2, Url3 }.FirstOrDefault(o => !string.IsNullOrWhiteSpace(o?.Url));

        [JsonIgnore]
        public bool HasLink => PrimoLink != null;

        [JsonIgnore]
        public string Link => PrimoLink?.Url;

        [JsonIgnore]
        public string LinkText
        {
            get
            {
                var l = PrimoLink;
                if (l == null) return null;
                // Shows the link's name, or its address when the name is blank.
                return string.IsNullOrWhiteSpace(l.Nome) ? l.Url : l.Nome;
            }
        }

        // Nome leggibile della posizione
        [JsonIgnore]
        public string PosizioneConverter
        {
            get
            {
                // The checks run in this order: main warehouse, used warehouse, an employee with
                // that Id, then customer. An unmatched Id is shown as it is, and a missing
                // Dipendenti list skips the employee step.
                if (Posizione == AppManager.GUI_MAGAZZINO) return "Magazzino principale";
                if (Posizione == AppManager.GUI_USATO) return "Magazzino usato";
                var di = AppManager.Dipendenti?.Items.FirstOrDefault(o => o.Id == Posizione);
                if (di != null) return di.NomeCognome;
                if (Posizione == AppManager.GUI_CLIENTE) return "Cliente";
                return Posizione;
            }
        }

        // Copia i link dell'articolo
        public void UpdateUrl(UrlLink u1, UrlLink u2, UrlLink u3)
        {
            // Each link becomes a new object, so later edits to the article's links do not reach
            // this row. A null link becomes an empty UrlLink, never null.
            Url1 = Copia(u1);
            Url2 = Copia(u2);
            Url3 = Copia(u3);
        }

        // Copia della riga (ad es. la riga di una bolla che diventa giacenza della destinazione)
        public Stock Copia()
        {
            // Makes a shallow copy: the Url objects stay shared with the original until UpdateUrl
            // replaces them.
            return (Stock)MemberwiseClone();
        }

        static UrlLink Copia(UrlLink u)
        {
            return new UrlLink { Nome = u?.Nome, Url = u?.Url };
        }
    }
}

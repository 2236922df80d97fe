/*
 * Maps CSV columns to Articolo properties by header name for CsvHelper.
 */
using CsvHelper.Configuration;
using DraveRen.Models;

namespace DraveRen.ViewModels
{
    // Mappa CSV dell'importazione articoli, per nome di intestazione; numeri vuoti = 0
    public sealed class ArticoloMap : ClassMap<Articolo>
    {
        public ArticoloMap()
        {
            // Codice is the only required header, so reading fails when it is missing. Optional
            // columns that are absent leave their property unset, while an empty or absent Prezzo,
            // Scorta or Quanto becomes zero.
            Map(m => m.Codice).Name("Codice");
            Map(m => m.Descrizione).Name("Descrizione").Optional();
            Map(m => m.Ean).Name("Ean").Optional();
            Map(m => m.Note).Name("Note").Optional();
            Map(m => m.Scaffale).Name("Scaffale").Optional();
            Map(m => m.ScaffaleUsato).Name("ScaffaleUsato").Optional();
            Map(m => m.Prezzo).Name("Prezzo").Optional().Default(0m);
            Map(m => m.Scorta).Name("Scorta").Optional().Default(0);
            Map(m => m.Quanto).Name("Quanto").Optional().Default(0);
        }
    }
}

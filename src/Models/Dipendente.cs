/*
 * Describes an employee with contacts, permissions and login. Employees are ordered by first name,
 * then surname, then description.
 */
using Newtonsoft.Json;

namespace DraveRen.Models
{
    public class Dipendente : Item
    {
        public string Cognome { get; set; }
        public string TargaMezzo { get; set; }
        public string Telefono { get; set; }
        public string TelefonoPersonale { get; set; }
        public bool AbilitatoAutonomo { get; set; }
        public bool AbilitatoAltri { get; set; }
        public string Utente { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// NomeCognome is display-only. A missing part is dropped, so a Cognome alone gives just
        /// the surname with no leading space.
        /// </summary>
        [JsonIgnore]
        public string NomeCognome => ((Nome ?? "") + " " + (Cognome ?? "")).Trim();

        public override int CompareTo(Item other)
        {
            if (other is Dipendente d)
            {
                // Against another Dipendente, compares Nome, then Cognome, then Descrizione,
                // ignoring case. Other types use the base order.
                int c = CompareText(Nome, d.Nome);
                if (c != 0) return c;
                c = CompareText(Cognome, d.Cognome);
                return c != 0 ? c : CompareText(Descrizione, d.Descrizione);
            }
            return base.CompareTo(other);
        }
    }
}

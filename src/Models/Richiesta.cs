/*
 * A request for material by an employee, with a code or EAN, a piece count and a status; requests
 * sort newest first.
 */
using System;

namespace DraveRen.Models
{
    // Richiesta di materiale da parte di un dipendente
    public class Richiesta : Item
    {
        public DateTime Data { get; set; }
        public string Codice { get; set; }
        public string Ean { get; set; }
        public string Note { get; set; }
        public Dipendente Richiedente { get; set; }
        public StatusRichiesta Stato { get; set; }
        public int Pezzi { get; set; }

        public override int CompareTo(Item other)
        {
            if (other is Richiesta r)
            {
                // Equal dates are ordered by Nome and then Descrizione, ignoring case. Against
                // other types only the base order applies.
                int c = CompareDateDesc(Data, r.Data);
                return c != 0 ? c : base.CompareTo(other);
            }
            return base.CompareTo(other);
        }
    }
}

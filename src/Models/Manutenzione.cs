/*
 * A maintenance entry for a van, with notes and a whole-number cost; entries sort newest first.
 */
using System;

namespace DraveRen.Models
{
    public class Manutenzione : Item
    {
        public DateTime Data { get; set; }
        // Id del furgone
        public string Furgone { get; set; }
        public string Note { get; set; }
        public int Importo { get; set; }

        public override int CompareTo(Item other)
        {
            if (other is Manutenzione m)
            {
                // Equal dates fall back to Nome, then Descrizione; other types use the base order.
                int c = CompareDateDesc(Data, m.Data);
                return c != 0 ? c : base.CompareTo(other);
            }
            return base.CompareTo(other);
        }
    }
}

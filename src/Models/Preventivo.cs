/*
 * A quote with an operator, a customer name, a date and a serial number; quotes sort newest first.
 */
using System;

namespace DraveRen.Models
{
    public class Preventivo : Item
    {
        public string Operatore { get; set; }
        // Nome del cliente
        public string Cliente { get; set; }
        public DateTime Data { get; set; }
        public string Matricola { get; set; }

        public override int CompareTo(Item other)
        {
            if (other is Preventivo p)
            {
                // When dates match, the base order by Nome and Descrizione decides. Against other
                // types only the base order applies.
                int c = CompareDateDesc(Data, p.Data);
                return c != 0 ? c : base.CompareTo(other);
            }
            return base.CompareTo(other);
        }
    }
}

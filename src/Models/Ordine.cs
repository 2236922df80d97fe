/*
 * An incoming order line that extends Stock with an order id, a date and a quantity to order;
 * lines sort newest first.
 */
using System;

namespace DraveRen.Models
{
    // Riga di un ordine in arrivo
    public class Ordine : Stock
    {
        public string IdOrdine { get; set; }
        public DateTime Data { get; set; }
        public int Ordinare { get; set; }

        public override int CompareTo(Item other)
        {
            if (other is Ordine o)
            {
                // Equal dates fall back to Articolo's order: Codice, then Nome and Descrizione.
                int c = CompareDateDesc(Data, o.Data);
                return c != 0 ? c : base.CompareTo(other);
            }
            return base.CompareTo(other);
        }
    }
}

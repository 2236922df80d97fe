/*
 * A supplier: the base Item fields plus an address and a phone number.
 */
namespace DraveRen.Models
{
    public class Fornitore : Item
    {
        public string Indirizzo { get; set; }
        public string Telefono { get; set; }
    }
}

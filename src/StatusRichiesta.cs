/*
 * Request statuses; underlying values follow declaration order, from InAttesa as 0 to Cancellato
 * as 3.
 */
namespace DraveRen
{
    public enum StatusRichiesta
    {
        InAttesa,
        Ordinato,
        Consegnato,
        Cancellato,
    }
}

namespace DraveRen.Models
{
    // Destinazione "cliente" (o magazzino) di bolle e spostamenti
    public class Cliente : Dipendente
    {
    }
}

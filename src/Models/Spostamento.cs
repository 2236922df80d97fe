namespace DraveRen.Models
{
    // Spostamento di attrezzatura
    public class Spostamento : Bolla
    {
    }
}

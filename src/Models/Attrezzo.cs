/*
 * Attrezzo adds no members, so it is stored and sorted exactly like Articolo.
 */
namespace DraveRen.Models
{
    public class Attrezzo : Articolo
    {
    }
}

namespace DraveRen.Models
{
    // Collegamento (nome visualizzato + indirizzo) di un articolo
    public class UrlLink
    {
        public string Nome { get; set; }
        public string Url { get; set; }
    }
}

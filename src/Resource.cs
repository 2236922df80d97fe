namespace DraveRen
{
    /// <summary>
    /// Texts shown by the pages through {x:Static local:Resource.*}.
    /// </summary>
    public static class Resource
    {
        public static string Refresh { get; } = "Aggiorna";
        public static string Upload { get; } = "Ricarica";
        public static string CorrelaCod { get; } = "Correla codici";
        public static string NoDatafound { get; } = "Nessun dato trovato";
    }
}

namespace DraveRen
{
    /// <summary>
    /// Font Awesome glyphs used by the toolbar icons ({Static local:AppIconFont.*}).
    /// </summary>
    public static class AppIconFont
    {
        public const string Refresh = "\uf021";
        public const string Refresh_Upload = "\uf0ee";
        public const string FileCsv = "\uf6dd";
        public const string Gear = "\uf013";
    }
}

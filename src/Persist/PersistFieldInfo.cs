using System;

namespace DraveRen.Persist
{
    // Colonna aggiuntiva di uno store: nome e tipo .NET del valore
    public class PersistFieldInfo
    {
        public string Name { get; set; }
        public Type Tipo { get; set; }
    }
}

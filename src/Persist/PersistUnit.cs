using System;
using System.Collections;
using System.Collections.Generic;

namespace DraveRen.Persist
{
    // Un record di uno store: id, oggetto serializzato e valori delle colonne aggiuntive
    public class PersistUnit
    {
        // Nome dello store (tabella)
        public string Name { get; set; }
        public string Id { get; set; }
        public PersistUnitStatus Status { get; set; }
        // L'oggetto in JSON
        public string Data { get; set; }
        // Nome colonna -> valore
        public Hashtable Fields { get; set; }
        // Colonne dello store (per INIT)
        public List<PersistFieldInfo> Info { get; set; }
        public DateTime Modificato { get; set; }
    }
}

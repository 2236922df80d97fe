/*
 * Base for every stored entity: Id, Nome and Descrizione, plus a sort order. Subclasses refine
 * that order by overriding CompareTo and fall back to it on ties.
 */
using Newtonsoft.Json;
using System;

namespace DraveRen.Models
{
    public class Item : IComparable<Item>, IComparable
    {
        public string Id { get; set; }
        public string Nome { get; set; }
        public string Descrizione { get; set; }

        // Solo in memoria: un record riletto dallo store torna sempre false
        [JsonIgnore]
        public bool Nuovo { get; set; }

        public Item()
        {
        }

        // Ordine di base: Nome, poi Descrizione (senza maiuscole/minuscole); null prima
        public virtual int CompareTo(Item other)
        {
            // Any Item sorts after null.
            if (other == null) return 1;
            int c = CompareText(Nome, other.Nome);
            if (c != 0) return c;
            return CompareText(Descrizione, other.Descrizione);
        }

        int IComparable.CompareTo(object obj)
        {
            if (obj == null) return 1;
            // The non-generic path routes to the virtual overload, so subclass orderings apply; a
            // value that is not an Item throws.
            if (obj is Item item) return CompareTo(item);
            throw new ArgumentException("L'oggetto non è un Item", nameof(obj));
        }

        protected static int CompareText(string a, string b)
        {
            // The comparison is ordinal and ignores case. A null string sorts before any non-null
            // one, and two nulls are equal.
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        // Più recente prima
        protected static int CompareDateDesc(DateTime a, DateTime b)
        {
            // The arguments are swapped, so the later date gives a negative result and sorts
            // first.
            return b.CompareTo(a);
        }
    }
}

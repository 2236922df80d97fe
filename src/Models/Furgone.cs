/*
 * A van identified by its plate; NomeCompleto joins the plate and the name and trims blanks.
 */
using Newtonsoft.Json;

namespace DraveRen.Models
{
    public class Furgone : Item
    {
        public string Targa { get; set; }

        [JsonIgnore]
        public string NomeCompleto => ((Targa ?? "") + " " + (Nome ?? "")).Trim();
    }
}

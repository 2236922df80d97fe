using DraveRen.Models;
using DraveRen.Persist;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DraveRen.Services
{
    /// <summary>
    /// Callback invoked once per item, so loads can stream results to the caller.
    /// </summary>
    public delegate void Carica(Item item);

    public interface IDataStore<T>
    {
        bool IsInit { get; }

        Task InitAsync(string store, List<PersistFieldInfo> info = null);

        /// <summary>
        /// The optional table maps extra field names to the values to write.
        /// </summary>
        Task<bool> AddItemAsync(T item, Hashtable fieldValues = null);
        Task<bool> UpdateItemAsync(T item, Hashtable fieldValues = null);
        Task<bool> DeleteItemAsync(string id);
        Task<T> GetItemAsync(string id);
        Task<List<T>> GetItemsAsyncDirect(string[] param);

        // Il delegate comporta che la funzione chiamata dipende dal valore corrente del Delegate, il delegato ora fa riferimento
        // ad un metodo dello stesso tipo, che però può cambiare in tempo di esecuzione.

        void LoadAsyncItemsAsync(Carica carica, Carica rimuovi, bool descending = false, bool annoRegolato = false, int lastCreated = 0);
        void LoadLastItemsAsync(Carica aggiorna, DateTime data);
        /// <summary>
        /// The bool reports whether the archive load succeeded. Each item still arrives through
        /// caricamento.
        /// </summary>
        Task<bool> LoadArchivedAsync(string archivio, Carica caricamento);
        string Date(DateTime ini);
    }
}

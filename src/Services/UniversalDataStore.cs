/*
 * Persists models of type T through AppManager.PrimaryAdapter by wrapping each one in a
 * PersistUnit named after the store. The model is serialized to JSON with ModelJson.Settings, and
 * optional extra field values travel alongside it. InitAsync must run first: it records the store
 * name and field info and starts a single INIT call, which most operations await through
 * ReadyAsync. Before that, reads return empty results and writes return false. The loading methods
 * that take a Carica callback hand each model to the callback and write exceptions to the debug
 * output instead of throwing.
 */
using DraveRen.Models;
using DraveRen.Persist;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace DraveRen.Services
{
    /// <summary>
    /// Store generico su AppManager.PrimaryAdapter: una tabella per store, l'oggetto in JSON e le
    /// colonne aggiuntive di FillFields per le where-clause.
    /// </summary>
    public class UniversalDataStore<T> : IDataStore<T> where T : Item
    {
        /// <summary>
        /// Set once by the first InitAsync and reused by every NewUnit; a non-null _initTask marks
        /// the store as initialised.
        /// </summary>
        string _store;
        List<PersistFieldInfo> _info;
        Task _initTask;

        // Non tocca l'adapter: un'istanza statica nasce prima di AppManager.Init
        public UniversalDataStore()
        {
        }

        IAdapter Adapter => AppManager.PrimaryAdapter;

        public bool IsInit => _initTask != null;

        /// <summary>
        /// Only the first call has any effect: later calls, even with another store name or field
        /// info, get back the same task and change nothing.
        /// </summary>
        public Task InitAsync(string store, List<PersistFieldInfo> info = null)
        {
            if (_initTask == null)
            {
                _store = store;
                _info = info;
                // Adapter is read at this moment, so AppManager.PrimaryAdapter must already be
                // set, and _store and _info must be assigned before NewUnit builds the INIT unit.
                _initTask = Adapter.ExecuteSpecialAsync("INIT", NewUnit());
            }
            return _initTask;
        }

        // false se lo store non è mai stato inizializzato
        async Task<bool> ReadyAsync()
        {
            if (_initTask == null)
                return false;
            // If INIT faulted, awaiting the stored task rethrows that failure on every later call
            // instead of returning false.
            await _initTask;
            return true;
        }

        PersistUnit NewUnit()
        {
            return new PersistUnit { Name = _store, Info = _info };
        }

        PersistUnit ToUnit(T item, Hashtable fieldValues, PersistUnitStatus status)
        {
            var pu = NewUnit();
            pu.Id = item.Id;
            pu.Status = status;
            // Serializing against the declared type T with TypeNameHandling.Auto writes $type only
            // where a member's runtime type differs from its declared type.
            pu.Data = JsonConvert.SerializeObject(item, typeof(T), ModelJson.Settings);
            pu.Fields = fieldValues;
            return pu;
        }

        T FromUnit(PersistUnit pu)
        {
            // A null unit gives a null model rather than an exception.
            return pu == null ? null : JsonConvert.DeserializeObject<T>(pu.Data, ModelJson.Settings);
        }

        public async Task<bool> AddItemAsync(T item, Hashtable fieldValues = null)
        {
            // An Id is generated only when it is null; an empty string is kept as it is.
            if (!await ReadyAsync())
                return false;
            // Some callers leave the Id to the store
            if (item.Id == null)
                item.Id = Guid.NewGuid().ToString();
            await Adapter.SaveAsync(ToUnit(item, fieldValues, PersistUnitStatus.New));
            return true;
        }

        public async Task<bool> UpdateItemAsync(T item, Hashtable fieldValues = null)
        {
            if (!await ReadyAsync())
                return false;
            await Adapter.SaveAsync(ToUnit(item, fieldValues, PersistUnitStatus.Updated));
            return true;
        }

        public async Task<bool> DeleteItemAsync(string id)
        {
            if (!await ReadyAsync())
                return false;
            var pu = NewUnit();
            pu.Id = id;
            // Success is judged only by DeleteAsync returning a non-null value.
            return await Adapter.DeleteAsync(pu) != null;
        }

        public async Task<T> GetItemAsync(string id)
        {
            if (!await ReadyAsync())
                return null;
            var pu = NewUnit();
            pu.Id = id;
            return FromUnit(await Adapter.ReadAsync(pu));
        }

        // param: predicati SQL completi, messi in AND; null = tutti i record
        public async Task<List<T>> GetItemsAsyncDirect(string[] param)
        {
            if (!await ReadyAsync())
                return new List<T>();
            List<PersistUnit> units;
            if (param == null)
                units = await Adapter.ReadListAsync(NewUnit());
            else
                units = await Adapter.ReadListAsync(NewUnit(), string.Join(" AND ", param.Select(o => "(" + o + ")")));
            return units.Select(FromUnit).ToList();
        }

        public async void LoadAsyncItemsAsync(Carica carica, Carica rimuovi, bool descending = false, bool annoRegolato = false, int lastCreated = 0)
        {
            try
            {
                var items = await GetItemsAsyncDirect(null);
                // Sort uses T's default comparer; if T cannot be compared, the
                // InvalidOperationException it throws is caught and logged below.
                items.Sort();
                if (descending)
                    items.Reverse();
                // Truncation happens after ordering. With 10 items, descending set and lastCreated
                // 3, the three first items of the reversed list are kept. A value of 0 or less
                // keeps all items.
                if (lastCreated > 0 && items.Count > lastCreated)
                    items = items.GetRange(0, lastCreated);
                foreach (var item in items)
                    carica?.Invoke(item);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }

        // Record modificati dopo data
        public async void LoadLastItemsAsync(Carica aggiorna, DateTime data)
        {
            try
            {
                if (!await ReadyAsync())
                    return;
                var units = await Adapter.ReadListAsync(NewUnit());
                // The whole table is read and filtered in memory; the comparison is strict, so a
                // record modified exactly at data is skipped.
                foreach (var pu in units.Where(o => o.Modificato > data))
                    aggiorna?.Invoke(FromUnit(pu));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }

        // Legge tutti i record della tabella archivio (stesso formato)
        public async Task<bool> LoadArchivedAsync(string archivio, Carica caricamento)
        {
            try
            {
                // Reads a bare unit carrying only the archive name, without Info and without
                // waiting for InitAsync.
                var units = await Adapter.ReadListAsync(new PersistUnit { Name = archivio });
                foreach (var pu in units)
                    caricamento?.Invoke(FromUnit(pu));
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
                return false;
            }
        }

        public string Date(DateTime ini)
        {
            // The invariant culture and the 24-hour HH keep the text identical whatever the device
            // locale, and the string sorts chronologically as text.
            return ini.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }

    // Impostazioni JSON dei modelli: $type dove il tipo reale differisce da quello dichiarato
    // (Cliente in Bolla.Verso, Ordine in Stocks), ammesso solo per i tipi di DraveRen.Models
    internal static class ModelJson
    {
        /// <summary>
        /// One shared instance is used for every serialize and deserialize call in the store.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new ModelsBinder()
        };

        class ModelsBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var t = base.BindToType(assemblyName, typeName);
                // The namespace must match exactly, so types in sub-namespaces of the models
                // namespace are rejected as well.
                if (t.Namespace != typeof(Item).Namespace)
                    throw new JsonSerializationException("Tipo non ammesso nei dati: " + typeName);
                return t;
            }
        }
    }
}

/*
 * Presents stock records from the "magazzino" store as a paged list and answers lookups by product
 * code and position. The constructor registers four string fields with the data store, starts its
 * initialization, and starts a timer that reloads the list on the UI thread. The lookup methods
 * build condition strings with single quotes doubled and send them to GetItemsAsyncDirect.
 * GetDisponibilita then groups the matches by position and sums the pieces at each one. Adding and
 * selecting items both navigate to NewStockPage; for an edit, the record is handed over through a
 * static property.
 */
using DraveRen.Models;
using DraveRen.Persist;
using DraveRen.Services;
using DraveRen.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;


namespace DraveRen.ViewModels
{
    public class StockViewModel : PagerViewModel<Stock>
    {
        /// <summary>
        /// Drives the periodic reload; its interval depends on the user's role.
        /// </summary>
        Timer _th_aggiorna = new Timer();

        public StockViewModel()
        {
            Title = "Prodotti in stock";

            List<PersistFieldInfo> info = new List<PersistFieldInfo>();
            info.Add(new PersistFieldInfo {Name="Codice",Tipo=typeof(String) });
            info.Add(new PersistFieldInfo { Name = "ean", Tipo = typeof(String) });
            info.Add(new PersistFieldInfo { Name = "Descrizione", Tipo = typeof(String) });
            info.Add(new PersistFieldInfo { Name = "Posizione", Tipo = typeof(String) });

           
            // The field list kept here must name the same keys that FillFields adds.
            _info = info;
            // _initTask keeps the pending store initialization instead of blocking the
            // constructor.
            _initTask = _dataStore.InitAsync("magazzino",info); 

            // Intervals are in milliseconds: 5*60*1000 = 300000, which is five minutes for admins,
            // and fifteen minutes for everyone else.
            if (AppManager.IsAdmin)
                _th_aggiorna.Interval = 5 * 60 * 1000;
            else
                _th_aggiorna.Interval = 15 * 60 * 1000;


            _th_aggiorna.Elapsed += new ElapsedEventHandler((sender, ee) =>
            {
                // Elapsed is raised off the UI thread, so the reload is marshalled to the main
                // thread because it updates bound items.
                Device.BeginInvokeOnMainThread(() =>
                {
                    LoadItemsCommand.Execute(null);
                });

            });
            _th_aggiorna.Start();

        }

        internal async Task<List<Stock>> GetStocks(string codice)
        {


            List<string> param = new List<string>();
            // Quotes are doubled, so O'Neil becomes 'O''Neil'. A null codice concatenates as empty
            // text, giving "Codice = ''".
            param.Add("Codice = '" + codice?.Replace("'", "''") + "'");

            return await DataStore.GetItemsAsyncDirect(param.ToArray());

        }

        internal async Task<List<Stock>> GetDisponibilita(string codice)
        {
            List<Stock> result = new List<Stock>();


            List<string> param = new List<string>();
            param.Add("Codice = '" + codice?.Replace("'", "''") + "'");

            List<Stock> items = await DataStore.GetItemsAsyncDirect(param.ToArray());

            // One group per position, so every Stock record for the code at a given position is
            // counted together.
            List<IGrouping<string, Stock>> dt = items.GroupBy(o => o.Posizione).ToList();

            foreach (IGrouping<string, Stock> grp in dt)
            {
                Stock primoStock = grp.First();

                // A group whose key is an employee Id and whose total is positive becomes one
                // entry named after that employee. The main and used warehouses are listed even
                // when their total is zero. Any other group is dropped. For example, records with
                // 3 and 2 pieces at an employee's position yield Pezzi 5. Kit, NumeroPerKit and
                // Scorta are taken from the first record in the group.
                Dipendente di = AppManager.Dipendenti.Items.FirstOrDefault(o => o.Id == grp.Key);
                int q = grp.Sum(o => o.Pezzi);
                if (di != null && q> 0)
                    result.Add(new Stock
                    {
                        Nome = di.NomeCognome,
                        Posizione = grp.Key,
                        Kit = primoStock.Kit,
                        NumeroPerKit = primoStock.NumeroPerKit,
                        Scorta = primoStock.Scorta,
                        Pezzi = q
                    });
                else if (grp.Key == AppManager.GUI_MAGAZZINO)
                {
                    result.Add(new Stock
                    {
                        Nome = "Magazzino principale",
                        Posizione = grp.Key,
                        Kit = primoStock.Kit,
                        NumeroPerKit = primoStock.NumeroPerKit,
                        Scorta = primoStock.Scorta,
                        Pezzi = q
                    });
                }
                else if (grp.Key == AppManager.GUI_USATO)
                {
                    result.Add(new Stock
                    {
                        Nome = "Magazzino usato",
                        Posizione = grp.Key,
                        Kit = primoStock.Kit,
                        NumeroPerKit = primoStock.NumeroPerKit,
                        Scorta = primoStock.Scorta,
                        Pezzi = q
                    });
                }

            }

            return result;

        }

        internal async Task<Stock> GetStock(string codice,string magazzino)
        {


            List<string> param = new List<string>();
            param.Add("Codice = '" + codice?.Replace("'", "''") + "'");
            param.Add("Posizione = '" + magazzino?.Replace("'", "''") + "'");

            List<Stock> items = await DataStore.GetItemsAsyncDirect(param.ToArray());

            // Exactly one match returns that record. Several matches throw, because code plus
            // position should identify a single record. No match returns null.
            if (items.Count == 1)
                return items[0];
            else if (items.Count > 1)
            {
                throw new Exception("Stock duplicati per il codice " +codice );
            }
            else
                return null;

        }

        protected override Hashtable FillFields(Stock item,List<PersistFieldInfo> info)
        {
            // Hashtable.Add throws if the base class has already added any of these keys.
            Hashtable it = base.FillFields(item, info);

            // Riempi i campi specifici

            it.Add("ean", item.Ean);
            it.Add("Codice", item.Codice);
            it.Add("Descrizione", item.Descrizione);
            it.Add("Posizione", item.Posizione);

            return it;
        }

        protected async override void OnAddItem(object obj)
        {
            await Shell.Current.GoToAsync("NewStockPage");
        }

        protected async override void OnItemSelected(Stock item)
        {
            if (item != null)
            {
                // The record is reloaded by Id and stored on the page's static property before
                // navigation, so the page edits fresh data.
                NewStockPage.EditItem = await DataStore.GetItemAsync(item.Id);
                await Shell.Current.GoToAsync("NewStockPage");
            }
        }

        public ObservableCollection<Stock> GetMagazzino(string maguid)
        {

            // Filters only the items already loaded, without querying the store. The returned
            // collection is a snapshot that does not follow later changes to Items.
            IEnumerable<Stock> dt = Items.Where(o => o.Posizione == maguid);

            return new ObservableCollection<Stock>(dt);
           
        }




    }
}

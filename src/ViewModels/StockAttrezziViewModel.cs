/*
 * Pages tool stock rows (Stock) from the "attrezzatura" table, each tying a Codice to a Posizione
 * id. GetDisponibilita queries the store for one code and sums quantity per location. It names
 * each location after a matching employee in AppManager.Dipendenti or after one of two known
 * warehouse ids. GetMagazzino filters the loaded Items for one location, and transfers use it to
 * find the rows to adjust. Add and select open NewStockAttrezziPage, with an edit passed through
 * its static EditItem.
 */
using Newtonsoft.Json;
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
using Xamarin.Forms;

namespace DraveRen.ViewModels
{
    public class StockAttrezziViewModel : PagerViewModel<Stock>
    {
        public StockAttrezziViewModel()
        {
            Title = "Prodotti in stock";

            List<PersistFieldInfo> info = new List<PersistFieldInfo>();

            info.Add(new PersistFieldInfo { Name = "Codice", Tipo = typeof(String) });
            info.Add(new PersistFieldInfo { Name = "Descrizione", Tipo = typeof(String) });
            info.Add(new PersistFieldInfo { Name = "Posizione", Tipo = typeof(String) });
            _info = info;

            // The pager awaits this task before its first load.
            _initTask = _dataStore.InitAsync("attrezzatura", info); 

        }

        internal async Task<List<Stock>> GetDisponibilita(string codice)
        {
            List<Stock> result = new List<Stock>();
            List<string> param = new List<string>();
            // Single quotes in the code are doubled before it is placed in the filter text, so A'1
            // becomes 'A''1'. A null codice concatenates as nothing, giving Codice = ''.
            param.Add("Codice = '" + codice?.Replace("'", "''") + "'");
            // Queries DataStore with the filter instead of searching the loaded Items.
            List<Stock> items = await this.DataStore.GetItemsAsyncDirect(param.ToArray());

            // Example: rows at P1 with 2, P1 with 3 and P2 with 1 form two groups, which are
            // summed below to 5 and 1.
            List<IGrouping<string, Stock>> depo = items.GroupBy((o) => o.Posizione).ToList();
            foreach (var posizione in depo )
            {
                // An employee match takes precedence. The lookup only sees employees already
                // loaded into Dipendenti.Items.
                Dipendente luogo = AppManager.Dipendenti.Items.FirstOrDefault((o) => o.Id == posizione.Key);
                if(luogo != null)
                    result.Add(new Stock() { Nome = luogo.NomeCognome,
                                    Quanto = posizione.Sum((o) => o.Quanto)});
                else
                {
                    // A key that is neither an employee nor one of the two warehouse constants
                    // adds no entry, so that quantity is left out of the result.
                    switch (posizione.Key)
                    {
                        case AppManager.GUI_MAGAZZINO:
                            result.Add(new Stock()
                            {
                                Nome = "Magazzino principale",
                                Quanto = posizione.Sum((o) => o.Quanto)
                            });
                            break;
                        case AppManager.GUI_USATO:
                            result.Add(new Stock()
                            {
                                Nome = "Magazzino usato",
                                Quanto = posizione.Sum((o) => o.Quanto)
                            });
                            break;
                    }
                }
            }
            
            return result;

        }

    protected override Hashtable FillFields(Stock item, List<PersistFieldInfo> info)
    {
            // These keys must match the three columns declared in the constructor.
            Hashtable h = base.FillFields(item, info);

            h.Add("Codice", item.Codice);
            h.Add("Descrizione", item.Descrizione);
            h.Add("Posizione", item.Posizione);
        
        return h;
    }
    protected override async void OnAddItem(object obj)
    {
        await Shell.Current.GoToAsync(nameof(NewStockAttrezziPage));
    }

        protected override async void OnItemSelected(Stock item)
        {
            // This will push the ItemDetailPage onto the navigation stack
            if (item != null)
            {
                NewStockAttrezziPage.EditItem = await DataStore.GetItemAsync(item.Id);
                await Shell.Current.GoToAsync(nameof(NewStockAttrezziPage));
            }
        }

        public ObservableCollection<Stock> GetMagazzino(String maguid)
        {
            // Posizione must match exactly. The returned collection is new, but it holds the same
            // Stock objects as Items, which AddSpostamentoAsync relies on when it edits them.
            IEnumerable<Stock> risultato =             Items.Where((o) => o.Posizione == maguid );
            return new ObservableCollection<Stock>(risultato);

        }


    }
}

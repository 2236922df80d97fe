/*
 * Pages incoming order lines (Ordine) from the "ordinati" store and regroups them by IdOrdine into
 * Bolla objects for display. The constructor declares five persisted columns and starts store
 * initialisation, and FillFields supplies matching values when rows are written. Ordini is rebuilt
 * on every read, so loading, adding and deleting each raise a change for it to make bound views
 * regroup. Tapping a group hands its lines to ScaricaOrdinePage and navigates there.
 */
using System; 
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel; 
using System.Linq;
using Xamarin.Forms;
using DraveRen.Models;
using DraveRen.Persist;
using DraveRen.Services;
using DraveRen.Views;
using DraveRen;
using System.Threading.Tasks;

namespace DraveRen.ViewModels
{
    
    public class OrdiniViewModel : PagerViewModel<Ordine>
    {
        /// <summary>
        /// The command takes a Bolla rather than an Ordine because it is bound to the grouped
        /// Ordini list.
        /// </summary>
        public Command<Bolla> OrdineTapped { get; }

        public OrdiniViewModel()
        {
            Title = "Ordini in arrivo";
            OrdineTapped = new Command<Bolla>(OrdineSelected);

            List<PersistFieldInfo> info = new List<PersistFieldInfo>();
            info.Add(new PersistFieldInfo { Name = "Codice", Tipo = typeof(String) });
            info.Add(new PersistFieldInfo { Name = "ean", Tipo = typeof(String) });
            info.Add(new PersistFieldInfo { Name = "Descrizione", Tipo = typeof(String) }); 
            info.Add(new PersistFieldInfo { Name = "IdOrdine", Tipo = typeof(String) }); 
            info.Add(new PersistFieldInfo { Name = "Data", Tipo = typeof(DateTime) });
            _info = info;

            // The pager awaits this task at the start of ExecuteLoadItemsCommand, so the first
            // load never reads an uninitialised store.
            _initTask = _dataStore.InitAsync("ordinati", info);
        }

        protected override Hashtable FillFields(Ordine item, List<PersistFieldInfo> info)
        {
            // These keys must match the column names declared in the constructor. Hashtable.Add
            // throws if the base call already added any of them.
            Hashtable h = base.FillFields(item, info);

            h.Add("ean", item.Ean);
            h.Add("Codice", item.Codice);
            h.Add("Descrizione", item.Descrizione);
            h.Add("IdOrdine", item.IdOrdine);
            h.Add("Data", item.Data); 
            return h;
        }

        protected async void OrdineSelected(Bolla item)
        {
            // This will push the ItemDetailPage onto the navigation stack
            if (item != null)
            {
                // Stocks holds the group's Ordine rows typed as Stock, so Cast<Ordine> recovers
                // them. The page reads them from its static Dati field.
                ScaricaOrdinePage.Dati = item.Stocks.Cast<Ordine>();
                await Shell.Current.GoToAsync(nameof(ScaricaOrdinePage));
            }
        }

        public ObservableCollection<Bolla> Ordini
        {
            get {
                IEnumerable<IGrouping<string, Ordine>> gruppi;
                // GroupBy keeps the order in which each IdOrdine first appears. For example, rows
                // with ids A, B, A give two Bolla: A with two lines, then B.
                gruppi = Items.GroupBy(o => o.IdOrdine);
                ObservableCollection<Bolla> bollature = new ObservableCollection<Bolla>();

                foreach (var gruppo in gruppi)
                {
                    Bolla bolla = new Bolla();
                    // A group always has at least one row, so index 0 is never out of range. The
                    // Bolla takes the date of its first line.
                    bolla.Data = gruppo.ToList()[0].Data;
                    bolla.Stocks = new ObservableCollection<Stock>(gruppo);
                    bollature.Add(bolla);
                }
                return bollature;
            }
        }

        /// <summary>
        /// Runs after the pager has refilled Items, so the regrouped Ordini reflects the fresh
        /// load.
        /// </summary>
        protected override void ExecLoaded()
        {
            base.ExecLoaded();
            OnPropertyChanged("Ordini");
        }

        /// <summary>
        /// Adds and deletes also raise a change for Ordini, because the grouping is computed from
        /// Items on each read and not kept.
        /// </summary>
        public override async Task OperationAdd(Ordine item)
        {
            await base.OperationAdd(item);
            OnPropertyChanged("Ordini");
        }

        public override async Task OperationDelete(Ordine item)
        {
            await base.OperationDelete(item);
            OnPropertyChanged("Ordini");
        }


    }
}

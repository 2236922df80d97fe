/*
 * Pages stock transfers (Spostamento) from the "spostamenti" table and applies each new transfer
 * to the tool stock in AppManager.StockAttrezzi. Add and select open a mobile page on Android and
 * a desktop page elsewhere, and an edit is passed through the page's static EditItem.
 * AddSpostamentoAsync first saves the transfer. Then, for each moved line matched by Codice, it
 * lowers the quantity at the source and raises it at the destination. Source rows that reach zero
 * or below are deleted, and a destination with no matching row gets a new one.
 */
using Forms9Patch;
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
    public class SpostamentiViewModel : PagerViewModel<Spostamento>
    {
        public SpostamentiViewModel()
        {
            Title = "Spostamenti";

            List<PersistFieldInfo> info = new List<PersistFieldInfo>();
            info.Add(new PersistFieldInfo { Name = "Data", Tipo = typeof(DateTime) });
            info.Add(new PersistFieldInfo { Name = "EseguitoDa", Tipo = typeof(String) });
            info.Add(new PersistFieldInfo { Name = "Da", Tipo = typeof(String) });
            info.Add(new PersistFieldInfo { Name = "Verso", Tipo = typeof(String) });
            _info = info;
            
            _initTask = _dataStore.InitAsync("spostamenti", info);
        }



        protected override Hashtable FillFields(Spostamento item, List<PersistFieldInfo> info)
        {
            Hashtable h = base.FillFields(item, info);
            
            h.Add("Data", item.Data);
            h.Add("EseguitoDa", item.EseguitoDa); 
            // Da and Verso are dereferenced directly, so both must be set on any transfer being
            // written. Only their Ids are stored.
            h.Add("Da", item.Da.Id);
            h.Add("Verso", item.Verso.Id); 

            return h;
        }
        protected override async void OnAddItem(object obj)
        {
            // Any platform other than the exact string "Android", iOS included, gets the desktop
            // page.
            if (Device.RuntimePlatform == "Android")
            {
                await Shell.Current.GoToAsync(nameof(NewSpostamentoMobilePage));
            }
            else
            {
                await Shell.Current.GoToAsync(nameof(NewSpostamentoPage));
            }
        }

        protected override async void OnItemSelected(Spostamento item)
        {
            // This will push the ItemDetailPage onto the navigation stack
            if (item != null)
            {
                if (Device.RuntimePlatform == "Android")
                {
                    NewSpostamentoMobilePage.EditItem = await DataStore.GetItemAsync(item.Id);
                    await Shell.Current.GoToAsync(nameof(NewSpostamentoMobilePage));
                }
                else
                {
                    NewSpostamentoPage.EditItem = await DataStore.GetItemAsync(item.Id);
                    await Shell.Current.GoToAsync(nameof(NewSpostamentoPage));
                }
            }
        }

        /// <summary>
        /// The transfer is saved before any stock row changes. If a later stock update throws, the
        /// transfer stays recorded with stock only partly adjusted.
        /// </summary>
        internal async Task AddSpostamentoAsync(Spostamento Item)
        {
            await OperationAdd(Item);

            //Inoltre aggiornare StockAttrezzi...

            ObservableCollection<Stock> sorgente =
                AppManager.StockAttrezzi.GetMagazzino(Item.Da.Id);

            // Both lists are filtered from StockAttrezzi.Items once, before the loop. Their rows
            // are the same objects as in Items, so edits below change the loaded stock. Rows added
            // during the loop are not in destinatario, so a second moved line with the same Codice
            // adds another new row.
            ObservableCollection<Stock> destinatario =
                AppManager.StockAttrezzi.GetMagazzino(Item.Verso.Id);

            foreach(var stock in Item.Stocks)
            {
                // Only the first source row with a matching Codice is reduced. A moved line with
                // no source row still credits the destination.
                Stock giacenza = sorgente.FirstOrDefault((o) => o.Codice == stock.Codice);
                if(giacenza != null)
                {
                    // Example: the source holds 5. Moving 3 leaves 2 and the row is edited. Moving
                    // 5 or more leaves 0 or less and the row is deleted.
                    giacenza.Quanto -= stock.Quanto;
                    giacenza.UltimoSpostamento = System.DateTime.Now;
                    if (giacenza.Quanto <= 0)
                        await AppManager.StockAttrezzi.OperationDelete(giacenza);
                    else
                        await AppManager.StockAttrezzi.OperationEdit(giacenza);
                }
                // The destination lookup runs whether or not a source row was found.
                giacenza = destinatario.FirstOrDefault((o) => o.Codice == stock.Codice);
                if (giacenza != null)
                {
                    // An existing destination row is increased, for example 4 + 3 = 7.
                    giacenza.Quanto += stock.Quanto;
                    giacenza.UltimoSpostamento = System.DateTime.Now;
                    await AppManager.StockAttrezzi.OperationEdit(giacenza);
                }
                else
                {
                    // With no destination row, a copy of the moved line is placed at Verso and
                    // added as a new row; the move keeps its own line.
                    Stock riga = stock.Copia();
                    // Posizione set to Verso.Id is what GetMagazzino matches on, so this row
                    // counts as stock at the destination from now on.
                    riga.Nuovo = false;
                    riga.Posizione = Item.Verso.Id;
                    riga.UltimoSpostamento = System.DateTime.Now;
                    await AppManager.StockAttrezzi.OperationAdd(riga);
                }
            }
        }
    }
}

/*
 * Lists quotes (Preventivo) from the "Preventivi" table, without paging. The constructor declares
 * five persisted columns and starts store initialisation, and FillFields supplies their values on
 * write. Adding and selecting both open NewPreventivoPage and pass data through its static fields:
 * an operator id for a new quote, or the item re-read by Id for an edit. GetPreventivi filters the
 * loaded Items by operator.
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
using Xamarin.Forms;

namespace DraveRen.ViewModels
{
    public class PreventiviViewModel : BaseViewModel<Preventivo>
    {
        public PreventiviViewModel()
        {
            Title = "Preventivi";

            List<PersistFieldInfo> info = new List<PersistFieldInfo>();
            info.Add(new PersistFieldInfo { Name = "Operatore", Tipo = typeof(String) });
            info.Add(new PersistFieldInfo { Name = "Cliente", Tipo = typeof(String) });
            info.Add(new PersistFieldInfo { Name = "Data", Tipo = typeof(DateTime) });
            info.Add(new PersistFieldInfo { Name = "Matricola", Tipo = typeof(String) });
            info.Add(new PersistFieldInfo { Name = "Descrizione", Tipo = typeof(String) }); 

            _info = info;

            _initTask = _dataStore.InitAsync("Preventivi", info);
        }

        protected override Hashtable FillFields(Preventivo item, List<PersistFieldInfo> info)
        {
            Hashtable h = base.FillFields(item, info);

            // Operatore comes from AppManager.Operatore, not from the item, so the row records
            // whoever is current at write time.
            h.Add("Operatore", AppManager.Operatore);
            h.Add("Cliente", item.Cliente);
            h.Add("Data", item.Data);
            h.Add("Matricola", item.Matricola);
            h.Add("Descrizione", item.Descrizione);

            return h;
        }

        protected override async void OnAddItem(object obj)
        {
            // The command parameter's string form becomes the operator id that the page starts
            // with.
            NewPreventivoPage.IdOperatore = obj.ToString();
            await Shell.Current.GoToAsync("NewPreventivoPage");
        }

        protected override async void OnItemSelected(Preventivo item)
        {
            // This will push the ItemDetailPage onto the navigation stack
            if (item != null)
            {
                // The page edits the item fetched again from DataStore by Id, not the list
                // instance that was tapped.
                NewPreventivoPage.EditItem = await DataStore.GetItemAsync(item.Id);
                await Shell.Current.GoToAsync("NewPreventivoPage");
            }
        }

        public ObservableCollection<Preventivo> GetPreventivi(String operatore)
        {
            // Matches operators by exact string equality. The result is a new collection, so later
            // changes to Items do not show in it.
            IEnumerable<Preventivo> risultato = Items.Where((o) => o.Operatore == operatore);
            return new ObservableCollection<Preventivo>(risultato);
        }
    }
}

/*
 * View model for the article archive. It declares four string fields, starts the "articoli" store
 * with them, and maps each Articolo into a keyed table for persistence. Add and select actions are
 * routed to the article editing page. Selecting fetches the stored record and hands it to that
 * page before navigating.
 */
using DraveRen.Models;
using DraveRen.Persist;
using DraveRen.Services;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DraveRen.ViewModels
{
    public class ArticoliViewModel : PagerViewModel<Articolo>
    {
        public ArticoliViewModel()
        {
            Title = "Archivio articoli";
            _info = new List<PersistFieldInfo>() {
                new PersistFieldInfo() {Name="Codice",Tipo= typeof(string)},
                new PersistFieldInfo() {Name="ean" ,Tipo= typeof(string)},
                new PersistFieldInfo() {Name="Descrizione" ,Tipo= typeof(string)},
                new PersistFieldInfo() {Name="IdFornitore" ,Tipo= typeof(string)}
            };
            // A constructor cannot await, so the initialisation task is kept in _initTask instead.
            _initTask = _dataStore.InitAsync("articoli", _info);
        }

        protected internal override Task ExecuteLoadItemsCommand()
        {
            return base.ExecuteLoadItemsCommand();
        }

        /// <summary>
        /// Keys match the names declared in _info; Hashtable.Add throws if the base table already
        /// holds one of them.
        /// </summary>
        protected override Hashtable FillFields(Articolo item, List<PersistFieldInfo> info)
        {
            Hashtable field = base.FillFields(item, info);
            field.Add("ean", item.Ean);
            field.Add("Codice", item.Codice);
            field.Add("Descrizione", item.Descrizione);
            field.Add("IdFornitore", item.Idfornitore);
            return field;
        }

        protected override async void OnAddItem(object obj)
        {
            await Shell.Current.GoToAsync(nameof(Views.NewArticoloPage));
        }

        protected override async void OnItemSelected(Articolo item)
        {
            if (item == null)
                return;
            Views.NewArticoloPage.EditItem = await DataStore.GetItemAsync(item.Id);
            await Shell.Current.GoToAsync(nameof(Views.NewArticoloPage));
        }
    }
}

/*
 * View model for the tool archive, following the same pattern with two string fields, Codice and
 * Descrizione, stored in "attrezzi". Each Attrezzo becomes a keyed table for persistence, and add
 * and select actions open the tool editing page.
 */
using DraveRen.Models;
using DraveRen.Persist;
using DraveRen.Services;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DraveRen.ViewModels
{
    public class AttrezziViewModel : PagerViewModel<Attrezzo>
    {
        public AttrezziViewModel()
        {
            Title = "Archivio attrezzi";
            _info = new List<PersistFieldInfo>() {
                new PersistFieldInfo() {Name="Codice",Tipo= typeof(string)},
                new PersistFieldInfo() {Name="Descrizione" ,Tipo= typeof(string)},
            };
            _initTask = _dataStore.InitAsync("attrezzi", _info);
        }

        protected override Hashtable FillFields(Attrezzo item, List<PersistFieldInfo> info)
        {
            Hashtable field = base.FillFields(item, info);
            field.Add("Codice", item.Codice);
            field.Add("Descrizione", item.Descrizione);
            return field;
        }

        protected override async void OnAddItem(object obj)
        {
            await Shell.Current.GoToAsync(nameof(Views.NewAttrezzoPage));
        }

        /// <summary>
        /// A null item returns at once; otherwise the stored record is loaded by Id and assigned to
        /// the page's static EditItem before navigating, so the value is set when navigation
        /// starts.
        /// </summary>
        protected override async void OnItemSelected(Attrezzo item)
        {
            if (item == null)
                return;
            Views.NewAttrezzoPage.EditItem = await DataStore.GetItemAsync(item.Id);
            await Shell.Current.GoToAsync(nameof(Views.NewAttrezzoPage));
        }
    }
}

/*
 * View model for the supplier archive, with one string field, Nome, stored in "fornitori". Add and
 * select actions open the supplier editing page, and selection passes the stored record through
 * its static EditItem.
 */
using DraveRen.Models;
using DraveRen.Persist;
using DraveRen.Services;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DraveRen.ViewModels
{
    public class FornitoriViewModel : BaseViewModel<Fornitore>
    {
        public FornitoriViewModel()
        {
            Title = "Archivio Fornitori";
            _info = new List<PersistFieldInfo>() {
                new PersistFieldInfo() {Name="Nome",Tipo= typeof(string)}
            };
            _initTask = _dataStore.InitAsync("fornitori", _info);
        }
        /// <summary>
        /// Adds only the Nome key to whatever the base table holds; Hashtable.Add throws if that
        /// key is already present.
        /// </summary>
        protected override Hashtable FillFields(Fornitore item, List<PersistFieldInfo> info)
        {
            Hashtable field = base.FillFields(item, info);
            field.Add("Nome", item.Nome);
            return field;
        }

        protected override async void OnAddItem(object obj)
        {
            await Shell.Current.GoToAsync(nameof(Views.NewFornitorePage));
        }

        protected override async void OnItemSelected(Fornitore item)
        {
            // A null selection returns without navigating.
            if (item == null)
                return;
            Views.NewFornitorePage.EditItem = await DataStore.GetItemAsync(item.Id);
            await Shell.Current.GoToAsync(nameof(Views.NewFornitorePage));
        }
    }
}

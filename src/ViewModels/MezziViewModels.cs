/*
 * Holds the vehicle registry, persisted through the data store under "mezzi" with the fields
 * Targa, Nome and Descrizione, which FillFields adds to the base hash under the same names. Adding
 * opens NewMezzoPage with no input. Selecting reloads the record by Id and passes it through the
 * page's static EditItem.
 */
using DraveRen.Models;
using DraveRen.Persist;
using DraveRen.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DraveRen.ViewModels
{
    public class MezziViewModels : BaseViewModel<Furgone>
    {

        public MezziViewModels()
        {
            Title = "Archivio Mezzi";           
            var mi = new List<PersistFieldInfo>();
            mi.Add(new PersistFieldInfo() { Name = "Targa", Tipo = typeof(string) });
            mi.Add(new PersistFieldInfo() { Name = "Nome", Tipo = typeof(string) });
            mi.Add(new PersistFieldInfo() { Name = "Descrizione", Tipo = typeof(string) });
            _info = mi;           
            // Initialisation of the "mezzi" store is started without being awaited and is kept in
            // _initTask.
            _initTask = _dataStore.InitAsync("mezzi", mi);
         
        }

        protected override Hashtable FillFields(Furgone item, List<PersistFieldInfo> info)
        {
            Hashtable hash = base.FillFields(item, info);
            hash.Add("Targa", item.Targa);
            hash.Add("Nome", item.Nome);
            hash.Add("Descrizione", item.Descrizione);
            return hash;
        }

        protected override async void OnAddItem(object obj)
        {
            await Shell.Current.GoToAsync(nameof(NewMezzoPage));
        }

        protected override async void OnItemSelected(Furgone item)
        {
            if (item == null)
                return;

            // EditItem must be set before navigating so that NewMezzoPage opens on the selected
            // vehicle.
            NewMezzoPage.EditItem = await DataStore.GetItemAsync(item.Id);
            await Shell.Current.GoToAsync(nameof(NewMezzoPage));
        }
    }
}

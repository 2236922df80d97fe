/*
 * Holds maintenance records for vans, persisted through the data store under "Manutenzioni" with
 * the fields Furgone, Data and Descrizione. FillFields adds the same three names to the hash built
 * by the base class. Adding and editing both go through NewManutenzionePage, which receives its
 * input through static properties set before navigation. GetManutenzioni returns one van's records
 * from the loaded Items.
 */
using DraveRen.Models;
using DraveRen.Persist;
using DraveRen.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace DraveRen.ViewModels
{
    public class ManutenzioniViewModel : BaseViewModel<Manutenzione>
    {

        public ManutenzioniViewModel()
        {
            Title = "Manutenzioni";           
            var mi = new List<PersistFieldInfo>();
            mi.Add(new PersistFieldInfo() { Name = "Furgone", Tipo = typeof(string) });
            mi.Add(new PersistFieldInfo() { Name = "Data", Tipo = typeof(DateTime) });
            mi.Add(new PersistFieldInfo() { Name = "Descrizione", Tipo = typeof(string) });
            _info = mi;           
            // The store's initialisation is started but not awaited here; the task is kept in
            // _initTask.
            _initTask = _dataStore.InitAsync("Manutenzioni", mi);
         
        }

        protected override Hashtable FillFields(Manutenzione item, List<PersistFieldInfo> info)
        {
            Hashtable hash = base.FillFields(item, info);
            hash.Add("Furgone", item.Furgone);
            hash.Add("Data", item.Data);
            hash.Add("Descrizione", item.Descrizione);
            return hash;
        }

        protected override async void OnAddItem(object obj)
        {
            // The van id is passed as a string through a static property before navigating; a null
            // argument throws here.
            NewManutenzionePage.IdFurgone = obj.ToString();
            await Shell.Current.GoToAsync(nameof(NewManutenzionePage));
        }

        protected override async void OnItemSelected(Manutenzione item)
        {
            if (item == null)
                return;

            // The record is fetched again from the store by Id, and the page's static EditItem is
            // set before navigation so the page finds it when it opens.
            NewManutenzionePage.EditItem = await DataStore.GetItemAsync(item.Id);
            await Shell.Current.GoToAsync(nameof(NewManutenzionePage));
        }

        public ObservableCollection<Manutenzione> GetManutenzioni(string maguid)
        {
            // The result is a snapshot of the currently loaded Items; later changes to Items are
            // not reflected in the returned collection.
            var ro = from o in Items
                     where o.Furgone == maguid select o;

            return new ObservableCollection<Manutenzione>(ro);
        }


    }
}

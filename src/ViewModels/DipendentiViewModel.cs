/*
 * View model for the employee archive. It stores surname, first name, description and plate number
 * in "dipendenti" and sends add and select actions to the employee editing page. Unlike the
 * article and tool lists, it derives from BaseViewModel rather than PagerViewModel.
 */
using DraveRen.Models;
using DraveRen.Persist;
using DraveRen.Services;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DraveRen.ViewModels
{
    public class DipendentiViewModel : BaseViewModel<Dipendente>
    {
        public DipendentiViewModel()
        {
            Title = "Archivio Dipendenti";
            _info = new List<PersistFieldInfo>() {
                new PersistFieldInfo() {Name="Cognome",Tipo= typeof(string)},
                new PersistFieldInfo() {Name="Nome" ,Tipo= typeof(string)},
                new PersistFieldInfo() {Name="Descrizione" ,Tipo= typeof(string)},
                new PersistFieldInfo() {Name="Targa" ,Tipo= typeof(string)}
            };
            _initTask = _dataStore.InitAsync("dipendenti", _info);
        }
        protected override Hashtable FillFields(Dipendente item, List<PersistFieldInfo> info)
        {
            Hashtable field = base.FillFields(item, info);
            // The stored key is "Targa" while the value comes from TargaMezzo; each key added here
            // matches a name declared in _info.
            field.Add("Targa", item.TargaMezzo);
            field.Add("Nome", item.Nome);
            field.Add("Cognome", item.Cognome);
            field.Add("Descrizione", item.Descrizione);
            return field;
        }

        protected override async void OnAddItem(object obj)
        {
            await Shell.Current.GoToAsync(nameof(Views.NewDipendentePage));
        }

        protected override async void OnItemSelected(Dipendente item)
        {
            if (item == null)
                return;
            // The page receives the object returned by DataStore.GetItemAsync for this Id,
            // assigned before navigating.
            Views.NewDipendentePage.EditItem = await DataStore.GetItemAsync(item.Id);
            await Shell.Current.GoToAsync(nameof(Views.NewDipendentePage));
        }
    }
}

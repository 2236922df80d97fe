/*
 * Lists requests (Richiesta) from the "richieste" table. The constructor declares four persisted
 * columns and starts store initialisation, and FillFields supplies their values on write. Both new
 * and selected requests open NewRichiestaPage. For an edit, the item is re-read by Id and placed
 * in the page's static EditItem before navigating.
 */
using DraveRen.Models;
using DraveRen.Persist;
using DraveRen.Services;
using DraveRen.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DraveRen.ViewModels
{
    public class RichiesteViewModel : BaseViewModel<Richiesta>
    {
        public RichiesteViewModel()
        {
            Title = "Archivio richieste";

            List<PersistFieldInfo> info = new List<PersistFieldInfo>();
            info.Add(new PersistFieldInfo { Name = "Codice", Tipo = typeof(String) });
            info.Add(new PersistFieldInfo { Name = "ean", Tipo = typeof(String) });
            info.Add(new PersistFieldInfo { Name = "Richiedente", Tipo = typeof(String) });
            info.Add(new PersistFieldInfo { Name = "Stato", Tipo = typeof(int) });
            _info = info;

            _initTask = _dataStore.InitAsync("richieste", info);
        }

        protected override Hashtable FillFields(Richiesta item, List<PersistFieldInfo> info)
        {
            Hashtable h = base.FillFields(item, info);

            h.Add("ean", item.Ean);
            h.Add("Codice", item.Codice);
            // Only the requester's Id is stored. A null Richiedente stores null instead of
            // throwing.
            h.Add("Richiedente", item.Richiedente?.Id);
            h.Add("Stato", item.Stato);

            return h;
        }
        protected override async void OnAddItem(object obj)
        {
            // Unlike selection, nothing is assigned to NewRichiestaPage.EditItem before navigating
            // here.
            await Shell.Current.GoToAsync(nameof(NewRichiestaPage));
        }

        protected override async void OnItemSelected(Richiesta item)
        {
            // This will push the ItemDetailPage onto the navigation stack
            if (item != null)
            {
                NewRichiestaPage.EditItem = await DataStore.GetItemAsync(item.Id);
                await Shell.Current.GoToAsync(nameof(NewRichiestaPage));
            }
        }


    }
}

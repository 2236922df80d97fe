/*
 * Manages delivery slips that move stock between locations. Each slip is persisted in "bolle" with
 * its date, executor, source and destination ids, and a flag for non-employee destinations.
 * Editing opens a mobile page on Android and a desktop page elsewhere. AddBollaAsync saves the
 * slip, then walks its lines: matching stock at the source is reduced, and unless the destination
 * is the customer id, matching stock there is increased or a new row is added.
 */
using DraveRen.Models;
using DraveRen.Persist;
using DraveRen.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DraveRen.ViewModels
{
    public class BolleViewModel : PagerViewModel<Bolla>
    {
        public BolleViewModel()
        {
            Title = "Carico/Scarico";
            _info = new List<PersistFieldInfo>() {
                new PersistFieldInfo() {Name="Data",Tipo= typeof(DateTime)},
                new PersistFieldInfo() {Name="EseguitoDa" ,Tipo= typeof(string)},
                new PersistFieldInfo() {Name="Da" ,Tipo= typeof(string)},
                new PersistFieldInfo() {Name="Verso" ,Tipo= typeof(string)},
                new PersistFieldInfo() {Name="VersoCliente" ,Tipo= typeof(bool)},
            };
            _initTask = _dataStore.InitAsync("bolle", _info);
        }

        protected override Hashtable FillFields(Bolla item, List<PersistFieldInfo> info)
        {
            Hashtable field = base.FillFields(item, info);
            field.Add("Data", item.Data);
            field.Add("EseguitoDa", item.EseguitoDa);
            // Only the Id of Da and Verso is stored, so both must be non-null.
            field.Add("Da", item.Da.Id);
            field.Add("Verso", item.Verso.Id);
            // Exact runtime type test: a Dipendente destination gives false, and any other type,
            // subclasses of Dipendente included, gives true.
            field.Add("VersoCliente", typeof(Dipendente) != item.Verso.GetType());
            return field;
        }

        protected override async void OnAddItem(object obj)
        {
            if (Device.RuntimePlatform == "Android")
                await Shell.Current.GoToAsync(nameof(Views.NewBollaMobilePage));
            else
                await Shell.Current.GoToAsync(nameof(Views.NewBollaPage));
        }

        protected override async void OnItemSelected(Bolla item)
        {
            if (item == null)
                return;

            if (Device.RuntimePlatform == "Android")
            {
                Views.NewBollaMobilePage.EditItem = await DataStore.GetItemAsync(item.Id);
                await Shell.Current.GoToAsync(nameof(Views.NewBollaMobilePage));
            }
            else
            {
                Views.NewBollaPage.EditItem = await DataStore.GetItemAsync(item.Id);
                await Shell.Current.GoToAsync(nameof(Views.NewBollaPage));
            }
        }

        /// <summary>
        /// The slip is saved before any stock change; both stock lists are fetched once and reused
        /// for every line, and each edit is awaited in turn.
        /// </summary>
        internal async Task AddBollaAsync(Bolla Item)
        {
            await OperationAdd(Item);

            var sorgente = AppManager.Stock.GetMagazzino(Item.Da.Id);
            var destinatario = AppManager.Stock.GetMagazzino(Item.Verso.Id);
            // scaling stock
            foreach (var stock in Item.Stocks)
            {
                Stock giacenza = sorgente.FirstOrDefault(o => o.Codice == stock.Codice);
                if (giacenza != null)
                {
                    // Rows match on Codice only; e.g. 10 pieces at the source and a line of 3
                    // leaves 7. With no match, nothing is subtracted.
                    giacenza.Pezzi -= stock.Pezzi;
                    giacenza.UltimoSpostamento = DateTime.Now;
                    await AppManager.Stock.OperationEdit(giacenza);
                }
                // When Verso.Id equals AppManager.GUI_CLIENTE, no destination row is edited or
                // created.
                if (Item.Verso.Id != AppManager.GUI_CLIENTE) // cliente always recive new item, not aggregate
                {
                    giacenza = destinatario.FirstOrDefault(o => o.Codice == stock.Codice);
                    if (giacenza != null)
                    {
                        giacenza.Pezzi += stock.Pezzi;
                        giacenza.UltimoSpostamento = DateTime.Now;
                        await AppManager.Stock.OperationEdit(giacenza);
                    }
                    else
                    {
                        // With no matching row at the destination, a copy of the slip line is
                        // stored as a new stock row placed at the destination.
                        Stock riga = stock.Copia();
                        // The new row is marked not Nuovo, takes the destination Id as Posizione
                        // and gets the current time.
                        riga.Nuovo = false;
                        riga.Posizione = Item.Verso.Id;
                        riga.UltimoSpostamento = DateTime.Now;
                        await AppManager.Stock.OperationAdd(riga);
                    }
                }
            }
        }
    }
}

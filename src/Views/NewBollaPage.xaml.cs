/*
 * Builds and saves a transfer document (Bolla) that moves stock pieces from a source to a
 * destination. The constructor builds one list of Dipendente entries, with Magazzino and Usato
 * first and Cliente last, and gives it to both pickers; it then either loads a pending EditItem or
 * creates a new Bolla. A code, typed in or returned by StockSelectionPage, is looked up by
 * CercaArticolo in the source's stock and kept in appoggio, and aggiungi_Clicked copies that
 * record into Item.Stocks with the chosen quantity. save_Clicked validates and passes the Bolla to
 * the BolleViewModel, and print_Clicked renders it as HTML for printing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraveRen.Models;
using DraveRen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DraveRen.Services;
using static Forms9Patch.PrintService;
using System.Text;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewBollaPage : ContentPage
    {
        public Bolla Item { get; set; }

        /// <summary>
        /// Static handoff for an existing Bolla. The constructor reads it and then clears it, so
        /// the next page instance starts a new Bolla unless EditItem is set again.
        /// </summary>
        public static Bolla EditItem { get; internal set; }
        public BolleViewModel _viewModel { get; set; }
        /// <summary>
        /// Stock record found for the current code in the source's warehouse. It is null when the
        /// code is empty or not found, and then aggiungi and the quantity check do nothing.
        /// </summary>
        Stock appoggio = null;
        List<Dipendente> dipe = null;
        /// <summary>
        /// While true, picker changes and code lookups are ignored. This lets the constructor set
        /// selections without clearing the loaded Bolla's Stocks.
        /// </summary>
        bool flagstop = false;
        public NewBollaPage()
        {
            InitializeComponent();

            dipe = AppManager.Dipendenti.Items.ToList();

            dipe.Insert(0, new Dipendente { Id = AppManager.GUI_USATO, Nome = "Usato" });

            // Magazzino is inserted at index 0 after Usato, so the order is Magazzino, Usato, the
            // employees, then Cliente.
            dipe.Insert(0, new Dipendente { Id = AppManager.GUI_MAGAZZINO, Nome = "Magazzino" });

            dipe.Add(new Dipendente { Id = AppManager.GUI_CLIENTE, Nome = "Cliente" });
            da_picker.ItemsSource = dipe;
            da_picker.ItemDisplayBinding = new Binding("NomeCognome");
            verso_picker.ItemsSource = dipe;
            verso_picker.ItemDisplayBinding = new Binding("NomeCognome");

            if (EditItem != null)
            {
                Item = EditItem;
                EditItem = null;
                flagstop = true;
                // Matched by Id because SelectedItem must be an element of dipe; Find returns null
                // if no Id matches.
                da_picker.SelectedItem = dipe.Find(o => o.Id == Item.Da.Id);
                verso_picker.SelectedItem = dipe.Find(o => o.Id == Item.Verso.Id);
                // For a customer, the customer name is stored in Verso.Cognome (save_Clicked
                // writes it there).
                if (Item.Verso.Id == AppManager.GUI_CLIENTE)
                    entry_cliente.Text = Item.Verso.Cognome;
                flagstop = false;
            }
            else
            {
                // A new Bolla defaults to Da = Magazzino (first entry) and Verso = Cliente (last
                // entry).
                Item = new Bolla { Id = Guid.NewGuid().ToString(), Nuovo = true, Data = DateTime.Now, Da = dipe.First(), Verso = dipe.Last() };
                da_picker.SelectedItem = Item.Da;
                verso_picker.SelectedItem = Item.Verso;
            }
            _viewModel = AppManager.Bolle;

            // The page is its own binding context, so the XAML binds to properties such as Item.
            BindingContext = this;
            LottiListView.ItemsSource = Item.Stocks;
        }

        async void save_Clicked(object sender, EventArgs e)
        {
            string msg = "";

            // Each failing check overwrites msg, so only the last one is shown: no pieces beats
            // same source and destination, which beats an already saved Bolla.
            if (!Item.Nuovo)
                msg = "Non è possibile eliminare bolle gia salvate. Creare una nuova bolla";
            // Comparing indexes works because both pickers share the same dipe list.
            if (da_picker.SelectedIndex == verso_picker.SelectedIndex)
                msg = "Sorgente e Destinatario coincidono";

            if (Item.Stocks.Count == 0)
                msg = "Inserire i pezzi da trasferire";
            if (msg != "")
            {
                await DisplayAlert(" Inserimento dati", msg, "Ok");
                return;
            }

            if (Item.Nuovo)
            {
                Dipendente daz = (Dipendente)da_picker.SelectedItem;
                Dipendente verz = (Dipendente)verso_picker.SelectedItem;
                Item.Da = daz;
                Item.Verso = verz;
                // verz is the shared Cliente entry of dipe, so the typed customer name is set on
                // the same object that becomes Item.Verso.
                if (verz.Id == AppManager.GUI_CLIENTE) verz.Cognome = entry_cliente.Text;
                Item.EseguitoDa = AppManager.Operatore;
               
                // The flag is cleared before AddBollaAsync, so the stored Bolla is marked as
                // saved.
                Item.Nuovo = false;
              
                await _viewModel.AddBollaAsync(Item);

            }
            else
                await _viewModel.OperationEdit(Item);
            await Navigation.PopAsync();
        }


        #region ricerca
        private void da_picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (flagstop) return;
            // Lines were taken from the previous source's stock, so they are discarded when the
            // source changes.
            Item.Stocks.Clear();
        }

        private void verso_picker_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        async void aggiungi_Clicked(object sender, EventArgs e)
        {
            if (appoggio == null) return;
            // TryParse leaves 0 on non-numeric or empty text, which fails the < 1 check. With
            // Pezzi = 5, "7" is rejected and "3" is accepted.
            int.TryParse(quanto.Text,out int valore);
            if (valore < 1 || valore > appoggio?.Pezzi)
            {
                await DisplayAlert("Quantità non ammessa","Controllare la quantità inserita","OK");
                return;
            }

            // Only one line per code is kept, and re-adding replaces the quantity instead of
            // summing it: adding 2 and then 3 of the same code leaves 3.
            var esiste = Item.Stocks.FirstOrDefault(o => o.Codice == appoggio.Codice);
            if (esiste != null)
            {
                Item.Stocks.Remove(esiste);
            }
            // A copy is added instead of the warehouse record itself. It gets a fresh Id, an empty
            // Posizione and the requested quantity as Pezzi.
            Item.Stocks.Add(new Stock {
                Codice = appoggio.Codice,
                CodiceCorrelato = appoggio.CodiceCorrelato,
                Nome = appoggio.Nome,
                Descrizione = appoggio.Descrizione,
                Ean = appoggio.Ean,
                Id = Guid.NewGuid().ToString(),
                NumeroPerKit = appoggio.NumeroPerKit,
                Kit = appoggio.Kit,
                Note = appoggio.Note,
                Posizione = "",
                Pezzi = valore,
                Prezzo = appoggio.Prezzo,
                Scaffale = appoggio.Scaffale,
                ScaffaleUsato = appoggio.ScaffaleUsato,
                Scorta = appoggio.Scorta,
                Idfornitore = appoggio.Idfornitore,
                Fornitore = appoggio.Fornitore,
                Url1 = appoggio.Url1,
                 Url2 = appoggio.Url2,
                  Url3 = appoggio.Url3
            });
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            Dipendente daz = (Dipendente)da_picker.SelectedItem;
            // The selection page reads the source Id from a static field, so it lists that
            // source's stock.
            StockSelectionPage.Magazzino = daz.Id;
            await Shell.Current.GoToAsync("StockSelectionPage");
            // The handler is subscribed after navigation completes and is removed in
            // OnDisappearing.
            StockSelectionPage.Selezionato += SelectionPage_Selezionato;

        }
        private void SelectionPage_Selezionato(object sender, object e)
        {
            Stock s= e as Stock;
            if (s != null)
            {
                // Setting the text raises codice_TextChanged, which runs CercaArticolo for the
                // chosen code.
                codice.Text = s.Codice;
            }
        }
        protected override void OnDisappearing()
        {
            StockSelectionPage.Selezionato -= SelectionPage_Selezionato;
            base.OnDisappearing();
        }
        private void codice_TextChanged(object sender, TextChangedEventArgs e)
        {
            CercaArticolo(e.NewTextValue);
        }
        private void CercaArticolo(string testo)
        {
            try
            {
                if (flagstop) return;
                Dipendente dep = (Dipendente)da_picker.SelectedItem;
                if (!string.IsNullOrEmpty(testo))
                {
                    // Only the selected source's stock is searched, and the code must match
                    // exactly.
                    var s = AppManager.Stock.GetMagazzino(dep.Id);
                    var sto = s.FirstOrDefault(o => o.Codice == testo);
                    if (sto != null)
                    {
                        appoggio = sto;  
                        appoggio_lab.Text = sto.Descrizione + "\r\nDisponibilità: " + sto.Pezzi;
                    }
                    else {
                        appoggio = null;
                        appoggio_lab.Text = "...";
                    }
                }
                else
                {                 
                    appoggio = null;
                    appoggio_lab.Text = "...";
                }
                // Raises PropertyChanged for Item so bindings on the page refresh.
                this.OnPropertyChanged(nameof(Item));
            }
            catch (Exception ex)
            {
                // Errors are sent through MessagingCenter under "Error" and not rethrown.
                MessagingCenter.Send<Exception>(ex, "Error");
            }
        }

        private async void quanto_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Applies the same rule as aggiungi_Clicked, but only warns. Clearing the field parses
            // to 0 and also raises the alert.
            if (appoggio == null) return;
            int.TryParse(e.NewTextValue, out int valore);
            if (valore < 1 || valore > appoggio?.Pezzi)
            {
                await DisplayAlert("Quantità non ammessa", "Controllare la quantità inserita", "OK");
            }
        }

        #endregion

        private void LottiListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var selezione = e.SelectedItem as Stock;
            if (selezione == null) return;

            // Loads the row's code and quantity into the inputs, so adding again replaces that
            // line.
            codice.Text = selezione.Codice;          
            quanto.Text = selezione.Pezzi.ToString();
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            var bottone = sender as Button;
            // Each row's delete button has the row's Stock as its BindingContext.
            var articolo = bottone.BindingContext as Stock;
            if (articolo == null) return;

            var ris = await DisplayAlert("Eliminazione", "Rimuovere l'oggetto selezionato?", "Rimuovi", "Annulla");
            if (ris)
                Item.Stocks.Remove(articolo);
        }

        private async void print_Clicked(object sender, EventArgs e)
        {
            StringBuilder stb=new StringBuilder();
            string temp = "<!DOCTYPE html><html><head><title>Report Spostamento del "+Item.DataOraString+ "</title ></head><body style='font-Size:0.8em;line-height:1em'><h2>Carico/scarico effettuato il "+Item.DataOraString+ "</H2><h3>eseguito da "+Item.EseguitoDa+"</H3>";
            // A customer is shown in green as Nome (Cognome), with Cognome holding the typed
            // customer name.
            var destinatario = Item.Verso.Id == AppManager.GUI_CLIENTE ? "<span style='color:green;'>" + Item.Verso.Nome + " (" + Item.Verso.Cognome + ") </span>" : Item.Verso.NomeCognome;

            stb.Append(temp);
            temp = $"<p>Da <strong>{Item.Da.NomeCognome}</strong> verso <b>{destinatario}</b></p>";
            stb.Append(temp);
            temp = "<div style='display:flex; flex-direction:row; padding: 0 24px; background:#c6c6c6;'><p style='flex:1; '>Codice</p><p style='flex:4; '>Descrizione</p><p style='flex:1; '>Quantità</p></div>";
            stb.Append(temp);
            string color = "#fff;";
             foreach (var stock in Item.Stocks)
            {
                temp = $"<div style='display:flex; flex-direction:row; padding: 0 24px; background:{color}'><p style='flex:1;'>{stock.Codice}</p><p style='flex:4;'>{stock.Descrizione}</p><p style='flex:1;'>{stock.Pezzi}</p></div>";
                stb.Append(temp);
                // Rows alternate between white and light grey backgrounds.
                if (color == "#fff;") color = "#f0f0f0";
                else color = "#fff;";
            }
            stb.Append("</body></html>");
          
            WebView web = new WebView();
            // The effect makes the WebView printable. With FailAction.ThrowException, a print
            // failure surfaces as an exception from PrintAsync.
            Forms9Patch.WebViewPrintEffect.ApplyTo(web);
            web.Source = new HtmlWebViewSource { Html = stb.ToString() };
            await PrintAsync(web,"Carico/Scarico",Forms9Patch.FailAction.ThrowException);
        }
    }
}

/*
 * Builds a Spostamento: a list of Stock lines moved from a source to a destination. Both are
 * chosen from the employees plus two pseudo-entries for the warehouse and for used stock. The code
 * field looks up the typed code in the source's StockAttrezzi stock and keeps the match in
 * appoggio. aggiungi_Clicked checks the quantity against that match and adds a copied line to
 * Item.Stocks. save_Clicked validates the move and hands it to
 * SpostamentiViewModel.AddSpostamentoAsync, and print_Clicked renders the lines as HTML and prints
 * them through Forms9Patch. Changing the source clears the lines unless flagstop is set.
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
    public partial class NewSpostamentoPage : ContentPage
    {
        public Spostamento Item { get; set; }

        public static Spostamento EditItem { get; internal set; }
        public SpostamentiViewModel _viewModel { get; set; }
        /// <summary>
        /// The stock row last matched by CercaAttrezzo; null when nothing matched, and then adding
        /// and the quantity check do nothing.
        /// </summary>
        Stock appoggio = null;
        List<Dipendente> dipe = null;
        bool flagstop = false;
        public NewSpostamentoPage()
        {
            InitializeComponent();

            // ToList makes a separate list, so inserting the pseudo-entries leaves
            // AppManager.Dipendenti.Items untouched.
            dipe = AppManager.Dipendenti.Items.ToList();

            dipe.Insert(0, new Dipendente { Id = AppManager.GUI_USATO, Nome = "Usato" });

            // Both pseudo-entries are inserted at index 0, so the order becomes Magazzino, Usato,
            // then the employees, e.g. [Magazzino, Usato, A, B].
            dipe.Insert(0, new Dipendente { Id = AppManager.GUI_MAGAZZINO, Nome = "Magazzino" });

            // Both pickers share one list, so equal indexes mean the same holder.
            da_picker.ItemsSource = dipe;
            da_picker.ItemDisplayBinding = new Binding("NomeCognome");
            verso_picker.ItemsSource = dipe;
            verso_picker.ItemDisplayBinding = new Binding("NomeCognome");

            if (EditItem != null)
            {
                Item = EditItem;
                EditItem = null;
                // flagstop stays set while the saved pickers are restored, so the index-change
                // handler does not clear the loaded Stocks.
                flagstop = true;
                // The saved Da and Verso are matched by Id, because the objects may differ from
                // those in dipe; an Id no longer present leaves the picker empty.
                da_picker.SelectedItem = dipe.Find(o => o.Id == Item.Da.Id);
                verso_picker.SelectedItem = dipe.Find(o => o.Id == Item.Verso.Id);
                flagstop = false;
            }
            else
            {
                // By default the source is Magazzino and the destination is the last employee, or
                // Usato when there are no employees.
                Item = new Spostamento { Id = Guid.NewGuid().ToString(), Nuovo = true, Data = DateTime.Now, EseguitoDa = AppManager.Operatore, Da = dipe.First(), Verso = dipe.Last() };
                da_picker.SelectedItem = Item.Da;
                verso_picker.SelectedItem = Item.Verso;
            }
            _viewModel = AppManager.Spostamenti;

            BindingContext = this;
            // The list shows Item.Stocks itself, so adds and removes act on the lines that will be
            // saved.
            LottiListView.ItemsSource = Item.Stocks;
        }

        async void save_Clicked(object sender, EventArgs e)
        {
            string msg = "";

            // The checks run in order and each failure overwrites msg, so only the last one is
            // shown: a saved move with no lines reports "Inserire i pezzi da trasferire".
            if (!Item.Nuovo)
                msg = "Non è possibile modificare spostamenti gia salvati. Creare un nuovo spostamento";
            if (da_picker.SelectedIndex == verso_picker.SelectedIndex)
                msg = "Sorgente e Destinatario coincidono";
            if (Item.Stocks.Count == 0)
                msg = "Inserire i pezzi da trasferire";
            if (msg != "")
            {
                await DisplayAlert(" Inserimento dati", msg, "Ok");
                return;
            }

            // Da and Verso are taken from the pickers only at save time.
            Item.Da = (Dipendente)da_picker.SelectedItem;
            Item.Verso = (Dipendente)verso_picker.SelectedItem;
            Item.Nuovo = false;
            await _viewModel.AddSpostamentoAsync(Item);
            await Navigation.PopAsync();
        }

        #region ricerca
        private void da_picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (flagstop) return;
            // The lines came from the previous source's stock, so they are dropped when the source
            // changes.
            Item.Stocks.Clear();
        }

        private void verso_picker_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        async void aggiungi_Clicked(object sender, EventArgs e)
        {
            if (appoggio == null) return;
            // A failed parse leaves valore at 0. With Quanto 5, "3" is accepted, while "6", "0"
            // and "abc" are rejected.
            int.TryParse(quanto.Text, out int valore);
            if (valore < 1 || valore > appoggio?.Quanto)
            {
                await DisplayAlert("Quantità non ammessa", "Controllare la quantità inserita", "OK");
                return;
            }

            // Each code appears at most once per move: adding an existing code replaces its line.
            var esiste = Item.Stocks.FirstOrDefault(o => o.Codice == appoggio.Codice);
            if (esiste != null)
            {
                Item.Stocks.Remove(esiste);
            }
            // The line is a copy with its own new Id and an empty Posizione, and its Quanto is the
            // amount being moved, not the stock available.
            Item.Stocks.Add(new Stock {
                Codice = appoggio.Codice,
                CodiceCorrelato = appoggio.CodiceCorrelato,
                Nome = appoggio.Nome,
                Descrizione = appoggio.Descrizione,
                Ean = appoggio.Ean,
                Id = Guid.NewGuid().ToString(),
                Note = appoggio.Note,
                Posizione = "",
                Quanto = valore,
                Prezzo = appoggio.Prezzo,
                Scaffale = appoggio.Scaffale,
                Scorta = appoggio.Scorta
            });
        }

        private void codice_TextChanged(object sender, TextChangedEventArgs e)
        {
            CercaAttrezzo(e.NewTextValue);
        }
        private void CercaAttrezzo(string testo)
        {
            try
            {
                // Skips the lookup while the saved pickers are being restored.
                if (flagstop) return;
                // With no source selected, dep is null and the lookup throws; the exception is
                // sent to the "Error" channel.
                Dipendente dep = (Dipendente)da_picker.SelectedItem;
                if (!string.IsNullOrEmpty(testo))
                {
                    // The tool is searched only in the stock of the selected source, by exact code.
                    var sto = AppManager.StockAttrezzi.GetMagazzino(dep.Id).FirstOrDefault(o => o.Codice == testo);
                    if (sto != null)
                    {
                        appoggio = sto;
                        appoggio_lab.Text = sto.Descrizione + "\r\nDisponibilità: " + sto.Quanto;
                    }
                    else {
                        appoggio = null;
                        appoggio_lab.Text = "...";
                    }
                }
                else
                    appoggio = null;
            }
            catch (Exception s)
            {
                MessagingCenter.Send<Exception>(s, "Error");
            }
        }

        /// <summary>
        /// This only warns, once per keystroke; aggiungi_Clicked checks the value again before
        /// adding. With Quanto 5, typing "12" alerts at "12", and clearing the field alerts at 0.
        /// </summary>
        private async void quanto_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (appoggio == null) return;
            int.TryParse(e.NewTextValue, out int valore);
            if (valore < 1 || valore > appoggio?.Quanto)
            {
                await DisplayAlert("Quantità non ammessa", "Controllare la quantità inserita", "OK");
            }
        }

        #endregion

        private void LottiListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var riga = e.SelectedItem as Stock;
            if (riga == null) return;

            // Setting the code runs the lookup again, so adding afterwards replaces this line with
            // the new quantity.
            codice.Text = riga.Codice;
            quanto.Text = riga.Quanto.ToString();
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            var bottone = sender as Button;
            // The button's BindingContext is the list row it sits in.
            var riga = bottone.BindingContext as Stock;
            if (riga == null) return;

            var ris = await DisplayAlert("Eliminazione", "Rimuovere l'oggetto selezionato?", "Rimuovi", "Annulla");
            if (ris)
                Item.Stocks.Remove(riga);
        }

        private async void print_Clicked(object sender, EventArgs e)
        {
            StringBuilder stb = new StringBuilder();
            // Item values are inserted into the HTML as they are, without escaping.
            string temp = "<!DOCTYPE html><html><head><title>Report Spostamento del " + Item.DataOraString + "</title ></head><body style='font-Size:0.8em;line-height:1em'><h2>Spostamento effettuato il " + Item.DataOraString + "</H2><h3>eseguito da " + Item.EseguitoDa + "</H3>";
            stb.Append(temp);
            temp = $"<p>Da <strong>{Item.Da.NomeCognome}</strong> verso <b>{Item.Verso.NomeCognome}</b></p>";
            stb.Append(temp);
            temp = "<div style='display:flex; flex-direction:row; padding: 0 24px; background:#c6c6c6;'><p style='flex:1; '>Codice</p><p style='flex:4; '>Descrizione</p><p style='flex:1; '>Quantità</p></div>";
            stb.Append(temp);
            string color = "#fff;";
            foreach (var v in Item.Stocks)
            {
                temp = $"<div style='display:flex; flex-direction:row; padding: 0 24px; background:{color}'><p style='flex:1;'>{v.Codice}</p><p style='flex:4;'>{v.Descrizione}</p><p style='flex:1;'>{v.Quanto}</p></div>";
                stb.Append(temp);
                // Row backgrounds alternate, starting with white.
                if (color == "#fff;") color = "#f0f0f0";
                else color = "#fff;";
            }
            stb.Append("</body></html>");

            WebView w = new WebView();
            Forms9Patch.WebViewPrintEffect.ApplyTo(w);
            w.Source = new HtmlWebViewSource { Html = stb.ToString() };
            // With FailAction.ThrowException, a print failure is raised as an exception, and
            // nothing in this handler catches it.
            await PrintAsync(w, "Spostamento", Forms9Patch.FailAction.ThrowException);
        }
    }
}

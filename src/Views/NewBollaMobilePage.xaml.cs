/*
 * Builds a new transfer document (Bolla) that moves stock items from a source picked in da_picker
 * to a destination picked in verso_picker, or shows one passed in through EditItem. Both pickers
 * share the list dipe. Typing or choosing a code makes CercaArticolo look the article up in the
 * source's stock and keep it in appoggio. aggiungi_Clicked then copies it into Item.Stocks with a
 * checked quantity. Saving validates the pickers and rows before handing the Bolla to the shared
 * BolleViewModel, and printing renders Item as HTML for the print service. flagstop silences the
 * picker and lookup handlers while the constructor fills in an existing Bolla.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DraveRen.Models;
using DraveRen.Services;
using DraveRen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewBollaMobilePage : ContentPage
    {
        public Bolla Item { get; set; }

        /// <summary>
        /// Set by the caller before this page is created; the constructor consumes it and resets it
        /// to null, so the next new page starts a fresh Bolla.
        /// </summary>
        public static Bolla EditItem { get; internal set; }
        public BolleViewModel _viewModel { get; set; }

        /// <summary>
        /// The stock record that CercaArticolo matched in the source's stock, or null when the code
        /// has no match; the quantity checks use its Quanto as the upper limit.
        /// </summary>
        private Stock appoggio = null;
       private List<Dipendente> dipe = null;
        /// <summary>
        /// True only while the constructor selects pickers for an existing Bolla, so that
        /// da_picker_SelectedIndexChanged does not clear its rows and CercaArticolo does no lookup.
        /// </summary>
        private bool flagstop = false;
        public NewBollaMobilePage()
        {
            InitializeComponent();
            // Works on a copy: after two inserts at index 0 and one append, the order is
            // Magazzino, Usato, the employees, then Cliente, so a new Bolla defaults to Magazzino
            // → Cliente.
            dipe = AppManager.Dipendenti.Items.ToList();
            dipe.Insert(0, new Dipendente() { Id = AppManager.GUI_USATO, Nome = "Usato"});
            dipe.Insert(0, new Dipendente() { Id = AppManager.GUI_MAGAZZINO, Nome = "Magazzino" });
            dipe.Add(new Dipendente() { Id = AppManager.GUI_CLIENTE, Nome = "Cliente" });
            da_picker.ItemsSource = dipe;
            da_picker.ItemDisplayBinding = new Binding("NomeCognome");
            verso_picker.ItemsSource = dipe;
            verso_picker.ItemDisplayBinding = new Binding("NomeCognome");
            if (EditItem != null)
            {
                Item = EditItem;
                EditItem = null;
                flagstop = true;
                // Matched by Id because Item.Da and Item.Verso are not the list's own objects; a
                // picker can only show an item taken from its ItemsSource.
                da_picker.SelectedItem = dipe.Find(o => o.Id == Item.Da.Id);
                verso_picker.SelectedItem = dipe.Find(o => o.Id == Item.Verso.Id);
                // For a client destination, the client's name is held in Verso.Cognome.
                if(Item.Verso.Id== AppManager.GUI_CLIENTE)
                    entry_cliente.Text = Item.Verso.Cognome;
                flagstop = false;
            }
            else
            {
                Item = new Bolla()
                {
                    Id = Guid.NewGuid().ToString(),
                    Nuovo = true,
                    Data = DateTime.Now,
                    Da = dipe.First(),
                    Verso = dipe.Last()
                }
                ;
               
                // flagstop is false here, so this selection fires the source handler, which clears
                // Item.Stocks while it is still empty.
                da_picker.SelectedItem = Item.Da;
                verso_picker.SelectedItem = Item.Verso;
            }

            // BindingContext is the page itself, so XAML bindings go through Item and _viewModel.
            _viewModel = AppManager.Bolle;
            BindingContext = this;
            LottiListView.ItemsSource = Item.Stocks;
        }

        private async void save_Clicked(object sender, EventArgs e)
        {
            string msg = "";

            // Later checks overwrite msg, so only the last failing one is shown; for example, an
            // empty list with equal pickers shows only "Inserire i pezzi da trasferire".
            if (!Item.Nuovo) msg = "Non è possibile eliminare bolle gia salvate. Creare una nuova bolla";
            // Comparing indexes works because both pickers use the same dipe list.
            if (da_picker.SelectedIndex == verso_picker.SelectedIndex) msg = "Sorgente e Destinatario coincidono";
            if (Item.Stocks.Count == 0) msg = "Inserire i pezzi da trasferire";
            if (msg != "")
            {
                await DisplayAlert(" Inserimento dati", msg, "Ok");
                return;
            }
           
            if (Item.Nuovo)
            {
                Dipendente daz = da_picker.SelectedItem as Dipendente;
                Dipendente verz = verso_picker.SelectedItem as Dipendente;
                Item.Da = daz;
                Item.Verso = verz;
                // verz is the "Cliente" entry of dipe itself, so the typed client name is written
                // onto that shared entry.
                if (verz.Id == AppManager.GUI_CLIENTE) verz.Cognome = entry_cliente.Text;
                Item.EseguitoDa = AppManager.Operatore;
                Item.Nuovo = false;
                await _viewModel.AddBollaAsync(Item);
            }
            else await _viewModel.OperationEdit(Item);
            await Navigation.PopAsync();


        }

        private void da_picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (flagstop) return;
            // Rows were checked against the previous source's stock, so changing the source
            // empties the list.
            Item.Stocks.Clear();
        }

        private void verso_picker_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private async void aggiungi_Clicked(object sender, EventArgs e)
        {
           // Nothing is added until CercaArticolo has matched a code.
           if(appoggio==null)return;
            int valore;
            // A failed parse leaves valore at 0, which the lower bound rejects.
            int.TryParse(quanto.Text, out valore);
            if (valore < 1 || valore > appoggio?.Quanto)
            {
                await DisplayAlert("Quantità non ammessa", "Controllare la quantità inserita", "OK");
                return;
            }
            // A row with the same Codice is replaced rather than summed: adding 3 and then 5 of
            // one code leaves a single row with 5.
            Stock esiste = Item.Stocks.FirstOrDefault(o => o.Codice == appoggio.Codice);
            if (esiste != null)
            {
                Item.Stocks.Remove(esiste);
            }
            // A copy of the source record with a fresh Id, an empty Posizione and the chosen
            // quantity in place of the available one.
            Item.Stocks.Add(new Stock()
            {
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
                ScaffaleUsato = appoggio.ScaffaleUsato,
                Scorta = appoggio.Scorta

            });



        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            Dipendente daz = da_picker.SelectedItem as Dipendente;
            // The source Id goes through a static property because navigation passes only the
            // route name; the picked Stock returns through the static Selezionato event.
            StockSelectionPage.Magazzino = daz.Id; 
            await Shell.Current.GoToAsync("StockSelectionPage");
            StockSelectionPage.Selezionato += SelectionPage_Selezionato;

        }
        private void SelectionPage_Selezionato(object sender, Object e)
        {
            Stock s = e as Stock;
            if (s != null)
            {
                // Setting the code fires codice_TextChanged, which runs the lookup.
                codice.Text = s.Codice;

            }
        }

        protected override void OnDisappearing()
        {
            // Detaches the static event so it stops calling into this page.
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
                Dipendente mag = da_picker.SelectedItem as Dipendente;
                if (!string.IsNullOrEmpty(testo))
                {
                    // Looks for an exact Codice match in the stock of the selected source only.
                    var db = AppManager.Stock.GetMagazzino(mag.Id);
                    Stock articolo_app = db.FirstOrDefault(o => o.Codice == testo);
                    if (articolo_app != null)
                    {
                        appoggio = articolo_app;
                        // Shows the description and the available quantity that aggiungi_Clicked
                        // uses as its limit.
                        appoggio_lab.Text = articolo_app.Descrizione + "\r\nDisponibilità: " + articolo_app.Quanto;
                    }
                    else
                    {
                        appoggio = null;
                        appoggio_lab.Text = "...";
                    }
                }
                else
                {
                    appoggio = null;
                    appoggio_lab.Text = "...";
                }
                // Raises a change for Item so that bindings on the page read its values again.
                OnPropertyChanged(nameof(Item));

            }
            catch (Exception ex)
            {
                // Errors, such as having no source selected, are sent through MessagingCenter
                // under "Error" instead of being thrown.
                MessagingCenter.Send(ex, "Error");
            }
        }

        private async void quanto_TextChanged(object sender, TextChangedEventArgs e)
        { 
            // Only warns; aggiungi_Clicked repeats the check and is the step that actually rejects
            // the value.
            if (appoggio == null) return;
            int valore;
            int.TryParse(e.NewTextValue, out valore);
            if (valore < 1 || valore > appoggio?.Quanto)
            {
                await DisplayAlert("Quantità non ammessa", "Controllare la quantità inserita", "OK");
            }
        }

        private void LottiListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Stock selezione = e.SelectedItem as Stock;
            if (selezione == null) return;
            // Loads the row back into the entries; pressing add then replaces that row thanks to
            // the Codice match.
            codice.Text = selezione.Codice;
            quanto.Text = selezione.Quanto.ToString();
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            Button bottone = sender as Button;
            // The delete button sits in the row template, so its BindingContext is that row's
            // Stock.
            Stock articolo = bottone.BindingContext as Stock;
            if (articolo == null) return;
            bool esito = await DisplayAlert("Eliminazione", "Rimuovere l'oggetto selezionato?", "Rimuovi", "Annulla");
            if (esito) Item.Stocks.Remove(articolo);
        }

        private async void print_Clicked(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            // Placeholder {0} is used twice, in the title and in the heading, with the Bolla's
            // date.
            string ht= string.Format("<!DOCTYPE html><html><head><title>Report Spostamento del {0}</title ></head><body style='font-Size:0.8em;line-height:1em'><h2>Carico/scarico effettuato il {0}</H2><h3>eseguito da {1}</H3>"
              , Item.DataOraString, Item.EseguitoDa);
            sb.Append(ht);
            // A client destination shows Nome followed by the typed client name in green.
            ht = string.Format("<p>Da <strong>{0}</strong> verso <b>{1}</b></p>",Item.Da.NomeCognome,Item.Verso.Id==AppManager.GUI_CLIENTE?"<span style='color:green;'>"+Item.Verso.Nome+ " ("+ Item.Verso.Cognome+") </span>": Item.Verso.NomeCognome);
            sb.Append(ht);
            ht = "<div style='display:flex; flex-direction:row; padding: 0 24px; background:#c6c6c6;'><p style='flex:1; '>Codice</p><p style='flex:4; '>Descrizione</p><p style='flex:1; '>Quantità</p></div>";
            sb.Append(ht);
            // Rows alternate colours: the first is #fff;, the second #f0f0f0, the third #fff;
            // again, since the toggle compares against the value that includes the semicolon.
            string color="#fff;";
            foreach (Stock stock in Item.Stocks)
            {
                ht = string.Format("<div style='display:flex; flex-direction:row; padding: 0 24px; background:"+ color+"'><p style='flex:1;'>{0}</p><p style='flex:4;'>{1}</p><p style='flex:1;'>{2}</p></div>", 
                    stock.Codice ,stock.Descrizione, stock.Quanto);
                sb.Append(ht);
                if (color == "#fff;")color = "#f0f0f0";
                else color = "#fff;";
                

            }

            sb.Append("</body></html>");

            // The WebView is never shown; it exists only to hold the HTML, and the print effect is
            // applied to it before its source is set.
            WebView web = new WebView();
            Forms9Patch.WebViewPrintEffect.ApplyTo(web);
            web.Source = new HtmlWebViewSource { Html = sb.ToString() };

            // FailAction.ThrowException makes a failed print raise an exception instead of failing
            // silently.
            await Forms9Patch.PrintService.PrintAsync(web, "Carico/Scarico",Forms9Patch.FailAction.ThrowException);

        }
    }
}

/*
 * Shows a stock summary of tools with one row per code, split into the quantity at the warehouse
 * position and the quantity held elsewhere, paged through a PagerViewModel. CaricaDatiPaged
 * rebuilds the rows from AppManager.StockAttrezzi and AppManager.Attrezzi. It runs on appearing,
 * when either list finishes loading, 500 ms after typing stops in the search bar, and after each
 * saved transfer. Row buttons create Spostamento transfers: between the warehouse and a
 * technician, or back to the warehouse. A transfer that still needs a recipient waits in _bolla
 * until a selection page raises its static Selezionato event. The toolbar prints the current page
 * as an HTML report.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Timers;
using DraveRen.Models;
using DraveRen.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiepilogoAttrezziMobilePage : ContentPage
    {
        public ObservableCollection<Stock> Magazzini { get; set; } = new ObservableCollection<Stock>();


        #region Backing Fields

        /// <summary>
        /// Items holds every summary row built by CaricaDatiPaged, and Page is the slice bound to
        /// the list and used by the printed report; SyncPage and PrevPage/NextPage move between the
        /// two.
        /// </summary>
        public ViewModels.PagerViewModel<Stock> viewModel { get; set; } = new ViewModels.PagerViewModel<Stock>();

        #endregion

        /// <summary>
        /// Debounce timer for the search bar: each keystroke stops and restarts it, so typing "abc"
        /// quickly runs one search 500 ms after the "c".
        /// </summary>
        System.Timers.Timer _th_cerca = new System.Timers.Timer();
        /// <summary>
        /// Pending transfer that still lacks its Verso recipient. A row handler fills it before
        /// opening SelectionDipendentePage, and SelectionDipendentePage_Selezionato completes and
        /// saves it. It is null when nothing is pending.
        /// </summary>
        Spostamento _bolla = null;

        public RiepilogoAttrezziMobilePage()
        {
            InitializeComponent();
            BindingContext = this;
            _th_cerca.Interval = 500;
            _th_cerca.Elapsed += (sender, ee) =>
            {
                // System.Timers.Timer repeats by default (AutoReset), so it is stopped here to
                // make each debounce fire only once.
                _th_cerca.Stop();
                // Elapsed runs on a thread-pool thread, but the search reads the search bar and
                // changes bound collections, so it is marshalled to the UI thread.
                Device.BeginInvokeOnMainThread(() => Cerca(searchbar1.Text));
            };

            // The list is rebuilt whenever the stock collection or the tools list finishes loading, as well as on
            // each appearance.
            AppManager.StockAttrezzi.Loaded += Stock_Loaded1;
            AppManager.Attrezzi.Loaded += Stock_Loaded1;

        }

        /// <summary>
        /// Shared handler for both Loaded events subscribed in the constructor; each load fires one
        /// full rebuild.
        /// </summary>
        private void Stock_Loaded1(object sender, EventArgs e)
        {
            CaricaDatiPaged();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            CaricaDatiPaged();
        }

        private void searchbar1_TextChanged(object sender, TextChangedEventArgs e)
        {
            _th_cerca.Stop();
            _th_cerca.Start();
        }

        /// <summary>
        /// The rebuild reads searchbar1.Text itself. Exceptions are sent through MessagingCenter
        /// under "Error" rather than escaping the async void method.
        /// </summary>
        private async void Cerca(string testo)
        {
            try
            {               
                    
                    await CaricaDatiPaged();
            }
            catch (Exception ee)
            {
                MessagingCenter.Send(ee, "Error");
            }
        }

        private void Articoli_Loaded(object sender, EventArgs e)
        {
            Carica();
        }

        private void Carica()
        {

            // When the stock list is not yet loaded, the rebuild is deferred to the Loaded event
            // and the load is started; otherwise the rows are rebuilt at once.
            if (AppManager.StockAttrezzi.IsLoaded == false)
            {
                AppManager.StockAttrezzi.Loaded+= Stock_Loaded;
                AppManager.StockAttrezzi.LoadItemsCommand.Execute(null);
            }
            else
                CaricaDatiPaged();
        }

        async System.Threading.Tasks.Task CaricaDatiPaged()
        {
            // Clears the previous rows so that each call produces a full replacement rather than
            // appending duplicates.
            viewModel.ClearAll();

            StringBuilder sb = new StringBuilder();

            List<Stock> dati;

            // Matching is case-insensitive: the text and the Codice, Descrizione, Note and
            // Scaffale fields are lower-cased, and null fields count as empty. A record matches if
            // any one of them contains the text.
            if (!string.IsNullOrEmpty(searchbar1.Text))
            {
                string filtro = searchbar1.Text.ToLower();
                // AsParallel does not keep source order, which does not matter because the groups
                // are sorted by Codice below.
                var filtrati = AppManager.StockAttrezzi.Items.AsParallel().Where(o => (o.Codice ?? "").ToLower().Contains(filtro) || (o.Descrizione ?? "").ToLower().Contains(filtro) || (o.Note ?? "").ToLower().Contains(filtro) || (o.Scaffale ?? "").ToLower().Contains(filtro));
                dati = filtrati.ToList();
            }
            else
            {
                dati = AppManager.StockAttrezzi.Items.ToList();
            }

            // Only records with Pezzi > 0 are grouped. Each group holds every such record for one
            // code, across all positions.
            var gruppi = dati.Where(o => o.Pezzi > 0).OrderBy(o => o.Codice).GroupBy(o => o.Codice);

            foreach (var gruppo in gruppi)
            {

                // Warehouse quantity is the sum of Quanto for records at GUI_MAGAZZINO. For a code
                // with a warehouse record of 5 and an employee record of 2, somma is 5 and Esterni
                // below is 7 − 5 = 2.
                int somma = gruppo.Where(o => o.Posizione == AppManager.GUI_MAGAZZINO).Sum(o => o.Quanto);
                // The tool master record supplies name, description, note, shelf and Scorta for
                // the row. The lookup is a linear scan of Attrezzi for each code.
                Attrezzo attrezzo = AppManager.Attrezzi.Items.FirstOrDefault(o => o.Codice == gruppo.Key);

                // Codes with stock but no tool record are collected in sb for the alert at the end
                // and get no row.
                if (attrezzo == null)
                {
                    sb.Append(gruppo.Key + "\r\n");
                    continue;
                }

                // The summary row is a new Stock with a fresh Guid. It is not one of the stored
                // records, and its Posizione is set to the warehouse.
                Stock riga = new Stock
                {
                    Codice = attrezzo.Codice,
                    Nome = attrezzo.Nome,
                    Descrizione = attrezzo.Descrizione,
                    Id = Guid.NewGuid().ToString(),
                    Note = attrezzo.Note,
                    Posizione = AppManager.GUI_MAGAZZINO,
                    Quanto = somma,
                    Scaffale = attrezzo.Scaffale,
                    Scorta = attrezzo.Scorta,
                    Esterni = gruppo.Sum(o => o.Quanto) - somma,
                    Nuovo = false,
                };

                // Admins can open the external holders whenever some quantity is outside the
                // warehouse. Other users can only when they hold a record for this code
                // themselves. That check runs against dati, which ignores the Pezzi filter.
                if (AppManager.IsAdmin)
                    riga.EsterniEnable = riga.Esterni > 0;
                else
                {
                    // CurrentDipendente must be set for non-admin users, since its Id is read
                    // here.
                    riga.EsterniEnable = dati.FirstOrDefault(o => o.Codice == riga.Codice && o.Posizione == AppManager.CurrentDipendente.Id) != null;
                }
                viewModel.Items.Add(riga);
            }

            


            // SyncPage runs after all rows are added so that Page reflects the complete Items
            // list.
            viewModel.SyncPage();

            // Until the tools list has loaded every code would be missing; Attrezzi.Loaded rebuilds.
            if (sb.Length > 0 && AppManager.Attrezzi.IsLoaded)
                await DisplayAlert("Attrezzi non trovati", sb.ToString(), "OK");
        }

        private void Stock_Loaded(object sender, EventArgs e)
        {
            CaricaDatiPaged();
        }

        public async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();

            // Builds a standalone HTML document stamped with the current date and time. It has the
            // filter text when one is set, a grey header row, and one flex row per displayed stock
            // line.
            string ht = $"<!DOCTYPE html><html><head><title>Report situazione attrezzi del {DateTime.Now}</title ></head><body style='font-Size:0.8em;line-height:1em'>";

            sb.Append(ht);

            ht = $"<h2>Report situazione attrezzi del {DateTime.Now}</title ></h2>";

            sb.Append(ht);

            if (!string.IsNullOrEmpty(searchbar1.Text))
            {
                ht = $"<p>Filtro: <b>{searchbar1.Text}</b></p>";
                sb.Append(ht);
            }

            ht = $"<div style='display:flex; flex-direction:row; padding: 0 24px; background:#c6c6c6;'><p style='flex:1; '>Codice</p><p style='flex:5; '>Descrizione</p><p style='flex:1; '>Quantità</p><p style='flex:1; '>Esterni</p></div>";
            sb.Append(ht);

            // Row backgrounds alternate between white and light grey. The toggle compares against
            // the exact string "#fff;" assigned here.
            string color = "#fff;";
            // The report iterates the rows shown on screen (the current page of viewModel).
            foreach (var stock in viewModel.Page)
            {
                ht = $"<div style='display:flex; flex-direction:row; padding: 0 12px; background:" + color + $"'><p style='flex:1;'>{stock.Codice}</p><p style='flex:5;'>{stock.Descrizione}</p><p style='flex:1;'>{stock.Quanto}</p><p style='flex:1;'>{stock.Esterni}</p></div>";
                sb.Append(ht);
                if (color == "#fff;")
                    color = "#f0f0f0";
                else
                    color = "#fff;";
            }


            sb.Append("</body></html>");

            // The WebView is never added to the page. It only carries the HTML to the Forms9Patch
            // print service, which shows an alert if printing fails.
            WebView ww = new WebView();
            Forms9Patch.WebViewPrintEffect.ApplyTo(ww);
            ww.Source = new HtmlWebViewSource { Html = sb.ToString() };
            await Forms9Patch.PrintService.PrintAsync(ww, "MagazzinoAttrezzi", Forms9Patch.FailAction.ShowAlert);
        }

        private async void LottiListView_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            // Non-admin users open the list of employees holding this code. The static Codice is
            // set before the push so the new page can read it.
            if (!(e.SelectedItem is Stock stock)) return;

            if (!AppManager.IsAdmin)
            {
                SelectDipeStockAttrezziPage.Codice = stock.Codice;
                await Navigation.PushAsync(new SelectDipeStockAttrezziPage());
                return;

            }

            // Admins edit the tool master record. It is fetched fresh from the data store by Id,
            // and it must be assigned to the static EditItem before navigating, because the edit
            // page takes its item from there.
            Attrezzo arti = AppManager.Attrezzi.Items.FirstOrDefault(o => o.Codice == stock.Codice);

            if (arti == null)
                return;


            NewAttrezzoPage.EditItem = await AppManager.Attrezzi.DataStore.GetItemAsync(arti.Id);
            await Shell.Current.GoToAsync("NewAttrezzoPage");
        }

        private async void Quanto_Clicked(object sender, EventArgs e)
        {
            var bottone = sender as Button;
            Stock riga = bottone.BindingContext as Stock;
            if (riga == null)
                return;

            // Admins move stock from the warehouse to a technician, and other users move it into
            // their own stock.
            string action = "";
            if (AppManager.IsAdmin)
                action = "Tecnico";
            else action = "Mio magazzino";

            if (action == "Tecnico")
            {
                string quanto = await DisplayPromptAsync("Spostamento verso tecnico", "Indicare la quantità", "OK", "Cancel", "Quantità", -1, Keyboard.Numeric, "1");
                int quantita = 0;
                // Text that cannot be parsed leaves quantita at 0 and a cancelled prompt gives null, so
                // both fail the check below and show the quantity error.
                int.TryParse(quanto, out quantita);
                // Valid quantities run from 1 up to the row's warehouse quantity. With Quanto 5,
                // "6", "0", "-1", "abc" or a cancelled prompt all give the error.
                if (quantita > 0 && quantita <= riga.Quanto)
                {
                    Stock sposta = new Stock
                    {
                        Quanto = quantita,
                        Codice = riga.Codice,
                        Nome = riga.Nome,
                        Descrizione = riga.Descrizione,
                        Id = Guid.NewGuid().ToString(),
                        Note = riga.Note,
                        Posizione = "",
                        Scaffale = riga.Scaffale,

                    };
                    // The warehouse-to-technician transfer has no Verso yet. It stays pending in
                    // _bolla until an employee is picked on SelectionDipendentePage.
                    _bolla = new Spostamento
                    {
                        Id = Guid.NewGuid().ToString(),
                        Da = new Dipendente { Id = AppManager.GUI_MAGAZZINO, Nome = "Magazzino" },
                        Data = DateTime.Now,
                        EseguitoDa = AppManager.Operatore
                    };
                    _bolla.Stocks.Add(sposta);                    
                    await Shell.Current.GoToAsync("SelectionDipendentePage");
                    // The handler is subscribed after the navigation await, so the detach in
                    // OnDisappearing, which runs as this page is covered, does not cancel it.
                    // Removing before adding keeps repeated taps from attaching it twice.
                    SelectionDipendentePage.Selezionato -= SelectionDipendentePage_Selezionato;
                    SelectionDipendentePage.Selezionato += SelectionDipendentePage_Selezionato;
                }
                else
                    await DisplayAlert("Errore", "Quantità non corretta", "OK");
            }
            else if (action == "Mio magazzino")
            {
                string quanto = await DisplayPromptAsync("Spostamento verso mio magazzino", "Indicare la quantità", "OK", "Cancel", "Quantità", -1, Keyboard.Numeric, "1");
                int quantita = 0;
                int.TryParse(quanto, out quantita);
                if (quantita > 0 && quantita <= riga.Quanto)
                {
                    Stock sposta = new Stock
                    {
                        Quanto = quantita,
                        Codice = riga.Codice,
                        CodiceCorrelato = riga.CodiceCorrelato,
                        Nome = riga.Nome,
                        Descrizione = riga.Descrizione,
                        Ean = riga.Ean,
                        Id = Guid.NewGuid().ToString(),
                        Note = riga.Note,
                        Posizione = "",
                        Scaffale = riga.Scaffale,
                        Scorta = riga.Scorta
                    };
                    // Here the recipient is the current employee, so the transfer is saved at once
                    // and the list is rebuilt, with no selection step.
                    _bolla = new Spostamento
                    {
                        Id = Guid.NewGuid().ToString(),
                        Da = new Dipendente { Id = AppManager.GUI_MAGAZZINO, Nome = "Magazzino" },
                        Data = DateTime.Now,
                        EseguitoDa = AppManager.Operatore,
                        Verso = AppManager.CurrentDipendente,
                    };
                    _bolla.Stocks.Add(sposta);

                    await AppManager.Spostamenti.AddSpostamentoAsync(_bolla);
                    CaricaDatiPaged();
                    _bolla = null;

                }
                else
                    await DisplayAlert("Errore", "Quantità non corretta", "OK");


            }




        }

        /// <summary>
        /// Selezionato events are static and outlive this page, so both handlers are detached
        /// whenever it disappears.
        /// </summary>
        protected override void OnDisappearing()
        {
            SelectionDipendentePage.Selezionato -= SelectionDipendentePage_Selezionato;
            SelectDipeStockAttrezziPage.Selezionato -= SelectDipeStockPage_Selezionato;
            base.OnDisappearing();

        }

        private async void SelectionDipendentePage_Selezionato(object sender, object e)
        {
            // Detaches first so that each pending transfer is completed at most once. If the
            // argument is not a Dipendente, it returns and leaves _bolla unsaved.
            SelectionDipendentePage.Selezionato -= SelectionDipendentePage_Selezionato;
            Dipendente dipe = e as Dipendente;
            if (dipe == null)
                return;
            // Completes the pending transfer with the chosen employee as recipient, saves it,
            // rebuilds the rows and clears the pending state.
            _bolla.Verso = dipe;
            await AppManager.Spostamenti.AddSpostamentoAsync(_bolla);
            CaricaDatiPaged();
            _bolla = null;
        }

        private async void Esterni_Clicked(object sender, EventArgs e)
        {
            var bottone = sender as Button;
            Stock riga = bottone.BindingContext as Stock;
            if (riga == null)
                return;

            // Admins first pick which holder's stock record to move, on
            // SelectDipeStockAttrezziPage. The choice arrives in SelectDipeStockPage_Selezionato,
            // subscribed after the push for the same reason as in Quanto_Clicked.
            if (AppManager.IsAdmin)
            {

                SelectDipeStockAttrezziPage.Codice = riga.Codice;
                await Navigation.PushAsync(new SelectDipeStockAttrezziPage());
                SelectDipeStockAttrezziPage.Selezionato -= SelectDipeStockPage_Selezionato;
                SelectDipeStockAttrezziPage.Selezionato += SelectDipeStockPage_Selezionato;
                return;
            }
            else
            {

                // Non-admin users move from their own stored record for this code, so the quantity
                // limit below is what they hold, not the summary row's warehouse figure.
                riga = AppManager.StockAttrezzi.Items.FirstOrDefault(o => o.Codice == riga.Codice && o.Posizione == AppManager.CurrentDipendente.Id);
                if (riga == null)
                    return;


                string action = "Magazzino";

                if (action == "Magazzino")
                {
                    string quanto = await DisplayPromptAsync("Spostamento verso magazzino", "Indicare la quantità", "OK", "Cancel", "Quantità", -1, Keyboard.Numeric, "1");
                    int quantita = 0;
                    int.TryParse(quanto, out quantita);
                    if (quantita > 0 && quantita <= riga.Quanto)
                    {
                        Stock sposta = new Stock
                        {
                            Quanto = quantita,
                            Codice = riga.Codice,
                            Nome = riga.Nome,
                            Descrizione = riga.Descrizione,
                            Id = Guid.NewGuid().ToString(),
                            Note = riga.Note,
                            Posizione = "",
                            Scaffale = riga.Scaffale,

                        };
                        // A return to the warehouse names the warehouse as a Cliente with the
                        // GUI_MAGAZZINO id and is saved immediately. No Id is assigned here,
                        // unlike the pending transfers.
                        Spostamento bolletta = new Spostamento
                        {
                            Da = AppManager.CurrentDipendente,
                            Verso = new Cliente { Id = AppManager.GUI_MAGAZZINO, Nome = "Magazzino" },
                            Data = DateTime.Now,
                            EseguitoDa = AppManager.Operatore
                        };
                        bolletta.Stocks.Add(sposta);

                        await AppManager.Spostamenti.AddSpostamentoAsync(bolletta);
                        CaricaDatiPaged();
                    }
                    else
                        await DisplayAlert("Errore", "Quantità non corretta", "OK");

                }
                else if (action == "Tecnico")
                {
                    string quanto = await DisplayPromptAsync("Spostamento verso tecnico", "Indicare la quantità", "OK", "Cancel", "Quantità", -1, Keyboard.Numeric, "1");
                    int quantita = 0;
                    int.TryParse(quanto, out quantita);
                    if (quantita > 0 && quantita <= riga.Quanto)
                    {
                        Stock sposta = new Stock
                        {
                            Quanto = quantita,
                            Codice = riga.Codice,
                            CodiceCorrelato = riga.CodiceCorrelato,
                            Nome = riga.Nome,
                            Descrizione = riga.Descrizione,
                            Ean = riga.Ean,
                            Id = Guid.NewGuid().ToString(),
                            Note = riga.Note,
                            Posizione = "",
                            Scaffale = riga.Scaffale,
                            Scorta = riga.Scorta
                        };
                        // Technician-to-technician transfer from the current employee, left
                        // pending in _bolla for SelectionDipendentePage_Selezionato. The current
                        // employee is passed in the static Escludi before navigating.
                        _bolla = new Spostamento
                        {
                            Id = Guid.NewGuid().ToString(),
                            Da = AppManager.CurrentDipendente,
                            Data = DateTime.Now,
                            EseguitoDa = AppManager.Operatore
                        };
                        _bolla.Stocks.Add(sposta);
                        SelectionDipendentePage.Escludi = AppManager.CurrentDipendente;
                        await Shell.Current.GoToAsync("SelectionDipendentePage");
                        SelectionDipendentePage.Selezionato -= SelectionDipendentePage_Selezionato;
                        SelectionDipendentePage.Selezionato += SelectionDipendentePage_Selezionato;

                    }
                    else
                        await DisplayAlert("Errore", "Quantità non corretta", "OK");


                }
            }

        }

        private async void SelectDipeStockPage_Selezionato(object sender, object e)
        {
            // One-shot handler: it detaches itself, then waits one second before prompting.
            SelectDipeStockAttrezziPage.Selezionato -= SelectDipeStockPage_Selezionato;
            await System.Threading.Tasks.Task.Delay(1000);
            Stock riga = e as Stock;
            if (riga == null)
                return;

            // The selected record's Posizione holds the holder's employee Id. If no employee
            // matches, nothing is prompted.
            Dipendente dipe = AppManager.Dipendenti.Items.FirstOrDefault(o => o.Id == riga.Posizione);

            if (dipe == null)
                return;

            // Cancelling the sheet returns "Annulla" or null, which matches neither branch, so
            // nothing happens.
            string action = await DisplayActionSheet("Spostamento verso ", "Annulla", null, "Magazzino", "Tecnico");

            // Moves the chosen holder's stock back to the warehouse and saves at once. The
            // quantity is limited by that holder's record.
            if (action == "Magazzino")
            {
                string quanto = await DisplayPromptAsync("Spostamento verso magazzino", "Indicare la quantità", "OK", "Cancel", "Quantità", -1, Keyboard.Numeric, "1");
                int quantita = 0;
                int.TryParse(quanto, out quantita);
                if (quantita > 0 && quantita <= riga.Quanto)
                {
                    Stock sposta = new Stock
                    {
                        Quanto = quantita,
                        Codice = riga.Codice,
                        Nome = riga.Nome,
                        Descrizione = riga.Descrizione,
                        Id = Guid.NewGuid().ToString(),
                        Note = riga.Note,
                        Posizione = "",
                        Scaffale = riga.Scaffale,

                    };
                    Spostamento bolletta = new Spostamento
                    {
                        Da = dipe,
                        Verso = new Cliente { Id = AppManager.GUI_MAGAZZINO, Nome = "Magazzino" },
                        Data = DateTime.Now,
                        EseguitoDa = AppManager.Operatore
                    };
                    bolletta.Stocks.Add(sposta);

                    await AppManager.Spostamenti.AddSpostamentoAsync(bolletta);
                    CaricaDatiPaged();
                }
                else
                    await DisplayAlert("Errore", "Quantità non corretta", "OK");

            }
            else if (action == "Tecnico")
            {
                string quanto = await DisplayPromptAsync("Spostamento verso tecnico", "Indicare la quantità", "OK", "Cancel", "Quantità", -1, Keyboard.Numeric, "1");
                int quantita = 0;
                int.TryParse(quanto, out quantita);
                if (quantita > 0 && quantita <= riga.Quanto)
                {
                    Stock sposta = new Stock
                    {
                        Quanto = quantita,
                        Codice = riga.Codice,
                        Nome = riga.Nome,
                        Descrizione = riga.Descrizione,
                        Id = Guid.NewGuid().ToString(),
                        Note = riga.Note,
                        Posizione = "",
                        Scaffale = riga.Scaffale,

                    };
                    // Moves stock from one holder to another technician. The transfer stays
                    // pending until the recipient is picked, and the source holder is passed in
                    // Escludi.
                    _bolla = new Spostamento
                    {
                        Da = dipe,
                        Data = DateTime.Now,
                        EseguitoDa = AppManager.Operatore
                    };
                    _bolla.Stocks.Add(sposta);
                    SelectionDipendentePage.Escludi = dipe;
                    await Shell.Current.GoToAsync("SelectionDipendentePage");
                    SelectionDipendentePage.Selezionato -= SelectionDipendentePage_Selezionato;
                    SelectionDipendentePage.Selezionato += SelectionDipendentePage_Selezionato;
                }
                else
                    await DisplayAlert("Errore", "Quantità non corretta", "OK");


            }


        }

        /// <summary>
        /// Paging only changes which slice of viewModel.Items is shown; the rows are not rebuilt.
        /// </summary>
        void Prev_Clicked(object sender, EventArgs e)
        {
            viewModel.PrevPage();
        }

        void Next_Clicked(object sender, EventArgs e)
        {
            viewModel.NextPage();
        }

       
    }
}

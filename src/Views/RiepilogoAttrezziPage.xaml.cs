/*
 * Builds a paged summary of tool stock with one row per tool code, splitting the quantity at the
 * warehouse position from the quantity held anywhere else, and records transfers between the
 * warehouse and technicians. CaricaDatiPaged rebuilds the rows from AppManager.StockAttrezzi,
 * optionally filtered by the search bar after a 500 ms debounce, and takes each tool's data from
 * AppManager.Attrezzi. A transfer is a Spostamento holding one Stock line, saved through
 * AppManager.Spostamenti. When a destination technician must still be picked, the pending transfer
 * waits in _bolla until a handler subscribed to a static Selezionato event completes it.
 * Administrators and other users get different actions on the same buttons, and the print action
 * renders the shown page as HTML.
 */
using Newtonsoft.Json;
using DraveRen.Models;
using DraveRen.Services;
using DraveRen.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiepilogoAttrezziPage : ContentPage
    {
        /// <summary>
        /// Not filled by this page; the printed report iterates the shown rows (viewModel.Page).
        /// </summary>
        public ObservableCollection<Stock> Magazzini { get; set; } = new ObservableCollection<Stock>();

        /// <summary>
        /// Holds every summary row in Items and exposes the rows currently shown as Page. Prev,
        /// Next and the print report work on Page.
        /// </summary>
        public PagerViewModel<Stock> viewModel { get; set; } = new PagerViewModel<Stock>();
        /// <summary>
        /// Debounce timer for the search bar. Each keystroke restarts it, so the search runs only
        /// after 500 ms without typing.
        /// </summary>
        Timer _th_cerca = new Timer();
        /// <summary>
        /// Transfer waiting for its destination technician. It is created in Quanto_Clicked or
        /// SelectDipeStockPage_Selezionato, then completed, saved and cleared in
        /// SelectionDipendentePage_Selezionato.
        /// </summary>
        Spostamento _bolla = null;
        public RiepilogoAttrezziPage()
        {
            InitializeComponent();

            // The page is its own binding context, so XAML bindings resolve against viewModel and
            // Magazzini.
            BindingContext = this;

            _th_cerca.Interval = 500;
            _th_cerca.Elapsed += (sender, ee) =>
            {
                // System.Timers.Timer repeats by default, so stopping it here makes each debounce
                // cycle fire the search once.
                _th_cerca.Stop();
                // Elapsed is raised on a thread-pool thread. Reading searchbar1.Text and changing
                // the bound collections must happen on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Cerca(searchbar1.Text);
                });
            };
            // The list is rebuilt whenever the stock store or the tools list finishes loading.
            AppManager.StockAttrezzi.Loaded += Stock_Loaded1;
            AppManager.Attrezzi.Loaded += Stock_Loaded1;
        }

        private void Stock_Loaded1(object sender, EventArgs e)
        {
            CaricaDatiPaged();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Rebuilding on every appearance picks up transfers recorded on other pages.
            CaricaDatiPaged();
        }

        private void searchbar1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Stop then Start restarts the full 500 ms interval. A burst of typing therefore
            // triggers one search, after the last keystroke.
            _th_cerca.Stop();
            _th_cerca.Start();
        }

        /// <summary>
        /// The filter text actually used is searchbar1.Text, read inside CaricaDatiPaged. Any
        /// exception is broadcast through MessagingCenter under the "Error" message, with the
        /// exception as sender.
        /// </summary>
        private async void Cerca(string testo)
        {

            try
            {
                await CaricaDatiPaged();
            }
            catch (Exception ex)
            {
                MessagingCenter.Send(ex, "Error");

            }
        }

        private void Articoli_Loaded(object sender, EventArgs e)
        {
            Carica();
        }
        /// <summary>
        /// If the stock store has not loaded yet, it subscribes Stock_Loaded and starts the load
        /// command; the rebuild then happens when Loaded fires. Otherwise it rebuilds at once.
        /// </summary>
        private void Carica()
        {
            if (!AppManager.StockAttrezzi.IsLoaded)
            {
                AppManager.StockAttrezzi.Loaded += Stock_Loaded;
                AppManager.StockAttrezzi.LoadItemsCommand.Execute(null);
                return;
            }
            CaricaDatiPaged();
        }
        /// <summary>
        /// Clears the pager, filters stock records, groups them by code and adds one synthetic row
        /// per code that has a matching tool. Codes with no matching tool are collected, one per
        /// line, for an alert.
        /// </summary>
        private async System.Threading.Tasks.Task CaricaDatiPaged()
        {
            viewModel.ClearAll();

            StringBuilder sb = new StringBuilder();
            List<Stock> dati;
            // The match ignores case and treats null fields as empty. A record is kept if Codice,
            // Descrizione, Note or Scaffale contains the search text.
            if (!string.IsNullOrEmpty(searchbar1.Text))
            {
                var filtro = searchbar1.Text.ToLower();
                // AsParallel does not keep the source order, but the OrderBy that follows restores
                // a stable code order.
                var filtrati = AppManager.StockAttrezzi.Items.AsParallel().Where(o => (o.Codice ?? "").ToLower().Contains(filtro) || (o.Descrizione ?? "").ToLower().Contains(filtro) || (o.Note ?? "").ToLower().Contains(filtro) || (o.Scaffale ?? "").ToLower().Contains(filtro));
                dati = filtrati.ToList();
            }
            else
                dati = AppManager.StockAttrezzi.Items.ToList();

            // Records with negative Pezzi are dropped before grouping. Sorting before GroupBy
            // gives groups in code order, because LINQ GroupBy keeps the order in which keys first
            // appear.
            var gruppi = dati.Where(o => o.Pezzi >= 0).OrderBy(o=>o.Codice).GroupBy(o => o.Codice);
            foreach (var gruppo in gruppi)
            {
                // Example: a code with 5 at the warehouse position and 2 and 3 at two technicians
                // gives somma 5. The row then shows Quanto 5 and Esterni 10 - 5 = 5.
                var somma = gruppo.Where(o => o.Posizione == AppManager.GUI_MAGAZZINO).Sum(o => o.Quanto);
                var attrezzo = AppManager.Attrezzi.Items.FirstOrDefault(o => o.Codice == gruppo.Key);
                if (attrezzo == null)
                {
                    sb.Append(gruppo.Key + "\r\n");
                }
                else
                {
                    // The row is new, not a stock record: it gets a fresh Id and the warehouse
                    // position, and its descriptive fields come from the tool record.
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
                        Nuovo = false
                    };
                    // Administrators can act on external stock whenever some exists. Other users
                    // can only when the current employee holds a record of this code in dati. That
                    // check is limited by the search filter but, unlike the grouping, counts
                    // records with negative Pezzi.
                    if (AppManager.IsAdmin)
                        riga.EsterniEnable = riga.Esterni > 0;
                    else
                    {
                        riga.EsterniEnable = dati.FirstOrDefault(o => o.Codice == riga.Codice && o.Posizione == AppManager.CurrentDipendente.Id) != null;
                    }
                    viewModel.Items.Add(riga);
                }
            }

            // The shown page is synchronised once, after all rows have been added.
            viewModel.SyncPage();
            // Until the tools list has loaded every code would be missing; Attrezzi.Loaded rebuilds.
            if (sb.Length > 0 && AppManager.Attrezzi.IsLoaded)
                await DisplayAlert("Attrezzi non trovati", sb.ToString(), "OK");
        }

        private void Stock_Loaded(object sender, EventArgs e)
        {
            CaricaDatiPaged();
        }

        /// <summary>
        /// Builds an HTML report with a title, an optional filter line, a grey header row and one
        /// row per shown summary row, then prints it through a WebView that is never placed on
        /// screen.
        /// </summary>
        public async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();

            var ht = $"<!DOCTYPE html><html><head><title>Report situazione attrezzi del {DateTime.Now}</title ></head><body style='font-Size:0.8em;line-height:1em'>";
            sb.Append(ht);
            ht = $"<h2>Report situazione attrezzi del {DateTime.Now}</title ></h2>";
            sb.Append(ht);
            if (!string.IsNullOrEmpty(searchbar1.Text))
            {
                ht = $"<p>Filtro: <b>{searchbar1.Text}</b></p>";
                sb.Append(ht);
            }
            ht = $"<div style='display:flex; flex-direction:row; padding: 0 24px; background:#c6c6c6;'>" +
                $"<p style='flex:1; '>Codice</p>" +
                $"<p style='flex:5; '>Descrizione</p>" +
                $"<p style='flex:1; '>Quantità</p>" +
                $"<p style='flex:1; '>Esterni</p>" +
                $"</div>";
            sb.Append(ht);
            // The row background toggles between two literal strings. The comparison below matches
            // the first value including its trailing semicolon.
            string color = "#fff;";
            // The report lists the rows shown on screen (the current page of the summary).
            foreach (var stock in viewModel.Page)
            {
                ht = $"<div style='display:flex; flex-direction:row; padding: 0 12px; background:" + color + $"'>" +
                    $"<p style='flex:1;'>{stock.Codice}</p>" +
                    $"<p style='flex:5;'>{stock.Descrizione}</p>" +
                    $"<p style='flex:1;'>{stock.Quanto}</p>" +
                    $"<p style='flex:1;'>{stock.Esterni}</p>" +
                    $"</div>";
                sb.Append(ht); if (color == "#fff;")
                    color = "#f0f0f0";
                else
                    color = "#fff;";

            }
            sb.Append("</body></html>");

            WebView wv = new WebView();
            // The print effect is applied to the WebView before its HTML source is set and before
            // PrintAsync runs under the job name "MagazzinoAttrezzi".
            Forms9Patch.WebViewPrintEffect.ApplyTo(wv);
            wv.Source = new HtmlWebViewSource { Html = sb.ToString() };
            await Forms9Patch.PrintService.PrintAsync(wv, "MagazzinoAttrezzi");
        }

        /// <summary>
        /// Non-administrators open the page listing who holds the selected code. Administrators
        /// open the tool editor instead, with the tool reloaded from the data store by Id. If no
        /// tool has the code, nothing happens.
        /// </summary>
        private async void LottiListView_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            Stock item = e.SelectedItem as Stock;

            if (item == null)
                return;
            if (!AppManager.IsAdmin)
            {
                // The code is passed through a static property, set before the page is created.
                SelectDipeStockAttrezziPage.Codice = item.Codice;
                await Navigation.PushAsync(new SelectDipeStockAttrezziPage());
                return;
            }
            var arti = AppManager.Attrezzi.Items.FirstOrDefault(o => o.Codice == item.Codice);
            if (arti == null)
                return;

            NewAttrezzoPage.EditItem = await AppManager.Attrezzi.DataStore.GetItemAsync(arti.Id);
            await Shell.Current.GoToAsync($"NewAttrezzoPage");
        }

        /// <summary>
        /// The tapped row comes from the button's BindingContext. Administrators move stock from
        /// the warehouse to a technician picked next. Other users move it straight into their own
        /// stock. The action depends only on IsAdmin.
        /// </summary>
        private async void Quanto_Clicked(object sender, EventArgs e)
        {
            Button bottone = sender as Button;
            Stock riga = bottone.BindingContext as Stock;
            if (riga == null)
                return;
            string action = "";
            if (AppManager.IsAdmin)
                action = "Tecnico";
            else
                action = "Mio magazzino";
            if (action == "Tecnico")
            {
                var quanto = await DisplayPromptAsync("Spostamento verso tecnico", "Indicare la quantità", "OK", "Cancel", "Quantità", keyboard: Keyboard.Numeric, initialValue: "1");
                int quantita = 0;
                // A cancelled prompt or non-numeric text leaves quantita at 0, so it is rejected. The
                // upper bound is the warehouse quantity on the summary row.
                int.TryParse(quanto, out quantita);
                // Example: with riga.Quanto = 5, input "3" is accepted, while "0", "6" or an empty
                // answer is rejected.
                if (quantita > 0 && quantita <= riga.Quanto)
                {
                    // The moved line carries no position of its own; the Spostamento's Da and
                    // Verso say where it moves from and to.
                    Stock sposta = new Stock
                    {
                        Quanto = quantita,
                        Codice = riga.Codice,
                        Nome = riga.Nome,
                        Descrizione = riga.Descrizione,
                        Id = Guid.NewGuid().ToString(),
                        Note = riga.Note,
                        Posizione = "",
                        Scaffale = riga.Scaffale
                    };
                    _bolla = new Spostamento
                    {
                        Id = Guid.NewGuid().ToString(),
                        Da = new Dipendente { Id = AppManager.GUI_MAGAZZINO, Nome = "Magazzino" },
                        Data = DateTime.Now,
                        EseguitoDa = AppManager.Operatore,
                    };
                    _bolla.Stocks.Add(sposta);
                    // Subscribing after navigation, with a removal first, keeps a single
                    // subscription even if the button is tapped several times.
                    await Shell.Current.GoToAsync($"SelectionDipendentePage");
                    SelectionDipendentePage.Selezionato -= SelectionDipendentePage_Selezionato;
                    SelectionDipendentePage.Selezionato += SelectionDipendentePage_Selezionato;
                }
                else
                {
                    await DisplayAlert("Errore", "Quantità non corretta", "OK");
                }
            }
            else if (action == "Mio magazzino")
            {
                var quanto = await DisplayPromptAsync("Spostamento verso mio magazzino", "Indicare la quantità", "OK", "Cancel", "Quantità", keyboard: Keyboard.Numeric, initialValue: "1");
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
                    _bolla = new Spostamento
                    {
                        Id = Guid.NewGuid().ToString(),
                        Da = new Dipendente { Id = AppManager.GUI_MAGAZZINO, Nome = "Magazzino" },
                        Verso = AppManager.CurrentDipendente,
                        Data = DateTime.Now,
                        EseguitoDa = AppManager.Operatore,
                    };
                    _bolla.Stocks.Add(sposta);
                    // Here the destination is known at once, so the transfer is saved immediately.
                    // The list is then rebuilt and the pending transfer cleared.
                    await AppManager.Spostamenti.AddSpostamentoAsync(_bolla);
                    CaricaDatiPaged();
                    _bolla = null;
                }
                else
                {
                    await DisplayAlert("Errore", "Quantità non corretta", "OK");
                }
            }
        }

        protected override void OnDisappearing()
        {
            // Detaches both static selection handlers. Each handler also detaches itself the first
            // time it runs.
            SelectionDipendentePage.Selezionato -= SelectionDipendentePage_Selezionato;
            SelectDipeStockAttrezziPage.Selezionato -= SelectDipeStockPage_Selezionato;
            base.OnDisappearing();
        }
        /// <summary>
        /// This one-shot handler finishes the transfer held in _bolla. If the selection is not a
        /// Dipendente, it returns and leaves _bolla pending.
        /// </summary>
        private async void SelectionDipendentePage_Selezionato(object sender, object e)
        {
            SelectionDipendentePage.Selezionato -= SelectionDipendentePage_Selezionato;
            Dipendente dipe = e as Dipendente;
            if (dipe == null)
                return;

            // The chosen technician becomes the destination. The source was already set by
            // whichever step created _bolla.
            _bolla.Verso = dipe;
            await AppManager.Spostamenti.AddSpostamentoAsync(_bolla);
            CaricaDatiPaged();
            _bolla = null;
        }

        /// <summary>
        /// Administrators pick a holder of the code on the selection page and continue in
        /// SelectDipeStockPage_Selezionato. Other users return part of their own stock of this code
        /// to the warehouse.
        /// </summary>
        private async void Esterni_Clicked(object sender, EventArgs e)
        {
            Button bottone = sender as Button;
            Stock riga = bottone.BindingContext as Stock;
            if (riga == null)
                return;
            if (AppManager.IsAdmin)
            {
                SelectDipeStockAttrezziPage.Codice = riga.Codice;
                await Navigation.PushAsync(new SelectDipeStockAttrezziPage());

                SelectDipeStockAttrezziPage.Selezionato -= SelectDipeStockPage_Selezionato;
                SelectDipeStockAttrezziPage.Selezionato += SelectDipeStockPage_Selezionato;
            }
            else
            {
                // The summary row is replaced by the user's own stock record. The quantity limit
                // below is therefore what they hold, not the warehouse total.
                riga = AppManager.StockAttrezzi.Items.FirstOrDefault(o => o.Codice == riga.Codice && o.Posizione == AppManager.CurrentDipendente.Id);
                if (riga == null)
                    return;
                string action = "Magazzino";
                if (action == "Magazzino")
                {
                    var quanto = await DisplayPromptAsync("Spostamento verso magazzino", "Indicare la quantità", "OK", "Cancel", "Quantità", keyboard: Keyboard.Numeric, initialValue: "1");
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
                            Scaffale = riga.Scaffale
                        };
                        Spostamento bolletta = new Spostamento
                        {
                            Da = AppManager.CurrentDipendente,
                            Verso = new Cliente { Id = AppManager.GUI_MAGAZZINO, Nome = "Magazzino" },
                            Data = DateTime.Now,
                            EseguitoDa = AppManager.Operatore,
                        };
                        bolletta.Stocks.Add(sposta);
                        await AppManager.Spostamenti.AddSpostamentoAsync(bolletta);
                        CaricaDatiPaged();
                    }
                    else
                    {
                        await DisplayAlert("Errore", "Quantità non corretta", "OK");
                    }
                }
            }
        }

        /// <summary>
        /// The selected Stock's Posizione identifies the employee holding it, who becomes the
        /// transfer's source. Unknown employees and a cancelled action sheet end without changes.
        /// </summary>
        private async void SelectDipeStockPage_Selezionato(object sender, object e)
        {
            SelectDipeStockAttrezziPage.Selezionato -= SelectDipeStockPage_Selezionato;
            await System.Threading.Tasks.Task.Delay(1000);
            Stock riga = e as Stock;
            if (riga == null)
                return;
            Dipendente dipe = AppManager.Dipendenti.Items.FirstOrDefault(o => o.Id == riga.Posizione);
            if (dipe == null)
                return;
            string action = await DisplayActionSheet("Spostamento verso ", "Annulla", null, "Magazzino", "Tecnico");
            if (action == "Magazzino")
            {
                var quanto = await DisplayPromptAsync("Spostamento verso magazzino", "Indicare la quantità", "OK", "Cancel", "Quantità", keyboard: Keyboard.Numeric, initialValue: "1");
                int quantita = 0;
                int.TryParse(quanto, out quantita);
                // The limit is the quantity in the selected holder's record.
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
                        Scaffale = riga.Scaffale
                    };
                    // A return from a technician to the warehouse is saved immediately, without a
                    // destination step.
                    Spostamento bolletta = new Spostamento
                    {
                        Da = dipe,
                        Verso = new Cliente { Id = AppManager.GUI_MAGAZZINO, Nome = "Magazzino" },
                        Data = DateTime.Now,
                        EseguitoDa = AppManager.Operatore,
                    };
                    bolletta.Stocks.Add(sposta);
                    await AppManager.Spostamenti.AddSpostamentoAsync(bolletta);
                    CaricaDatiPaged();
                }
                else
                {
                    await DisplayAlert("Errore", "Quantità non corretta", "OK");
                }
            }
            else if (action == "Tecnico")
            {
                var quanto = await DisplayPromptAsync("Spostamento verso tecnico", "Indicare la quantità", "OK", "Cancel", "Quantità", keyboard: Keyboard.Numeric, initialValue: "1");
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
                        Scaffale = riga.Scaffale
                    };
                    // For a technician-to-technician move the destination is still unknown. The
                    // transfer is kept in _bolla and completed by
                    // SelectionDipendentePage_Selezionato.
                    _bolla = new Spostamento
                    {
                        Da = dipe,
                        Data = DateTime.Now,
                        EseguitoDa = AppManager.Operatore,
                    };
                    _bolla.Stocks.Add(sposta);
                    // The source technician is excluded from the selection list before navigating
                    // there.
                    SelectionDipendentePage.Escludi = dipe;
                    await Shell.Current.GoToAsync($"SelectionDipendentePage");
                    SelectionDipendentePage.Selezionato -= SelectionDipendentePage_Selezionato;
                    SelectionDipendentePage.Selezionato += SelectionDipendentePage_Selezionato;
                }
                else
                {
                    await DisplayAlert("Errore", "Quantità non corretta", "OK");
                }
            }
        }

        /// <summary>
        /// Paging only changes which of the built rows are shown; the rows are not rebuilt.
        /// </summary>
        private void Prev_Clicked(object sender, EventArgs e)
        {
            viewModel.PrevPage();
        }

        private void Next_Clicked(object sender, EventArgs e)
        {
            viewModel.NextPage();
        }
    }
}

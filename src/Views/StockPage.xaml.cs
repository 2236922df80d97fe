/*
 * Lists the stock rows held at one position id. The id is either passed by the caller or, when
 * none is given, taken from an employee picker. The search box and the picker both restart a 500
 * ms timer, after which the list is rebuilt on the main thread, either unfiltered or filtered by
 * text. Printing and CSV export read whatever the list currently shows. Sposta creates a transfer
 * slip from the shown employee: admins choose between the warehouse and a technician, while others
 * always move to the warehouse. For a technician, the slip waits in _bolla until the selection
 * page raises its event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;
using DraveRen.Models;
using DraveRen.Services;
using DraveRen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockPage : ContentPage
    {
        private StockViewModel _viewModel;
        /// <summary>
        /// Invokes Sposta with the row to move as its parameter.
        /// </summary>
        public Command SpostamentoCommand { get; }


        public bool MostraDipendenti { get; set; }
        public List<Dipendente> Dipendenti { get; set; }

        /// <summary>
        /// System.Timers.Timer, so Elapsed runs off the UI thread.
        /// </summary>
        Timer _th = new Timer();
        /// <summary>
        /// The position id whose rows are listed. It is set in the constructor and changed by the
        /// picker.
        /// </summary>
        private String magazzino = null;

        /// <summary>
        /// Slip to a technician, kept between opening the selection page and its callback.
        /// </summary>
        private Bolla _bolla = null;
        public StockPage(string maguid)
        {
            InitializeComponent();

            _th.Interval = 500;
            _th.Elapsed += _th_Elapsed;

            _viewModel = AppManager.Stock;

            // With no stock id given, the picker of employees is shown and the first one's stock
            // is used.
            if (string.IsNullOrEmpty(maguid) && AppManager.Dipendenti.Items.Count > 0)
            {
                MostraDipendenti = true;
                Dipendenti = AppManager.Dipendenti.Items.ToList();
                seledip.ItemsSource = Dipendenti;
                // The index is set before the handler is attached, so the first selection does not
                // trigger a refresh.
                seledip.SelectedIndex = 0;
                seledip.SelectedIndexChanged += Picker_SelectedIndexChanged;
                // The given id is replaced with the first employee's, so the list matches the
                // picker's selection.
                maguid = Dipendenti[0].Id;
            }

            BindingContext = _viewModel;

            magazzino = maguid;

            // The first fill is done directly, without waiting for the timer.
            ItemsListView.ItemsSource = _viewModel.GetMagazzino(maguid);

            SpostamentoCommand = new Command(Sposta);
        }

        private void _th_Elapsed(object sender, ElapsedEventArgs ee)
        {
            _th.Stop();
            // Cerca touches controls, so it is sent to the main thread.
            Device.BeginInvokeOnMainThread(() => Cerca(searchbar1.Text));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Back here the employee selection is over: one left without a choice drops its transfer.
            SelectionDipendentePage.Selezionato -= SelectionDipendentePage_Selezionato;

            Aggiorna();
        }

        private void searchbar1_TextChanged(object sender, TextChangedEventArgs e)
        {
            Aggiorna();
        }

        public void Aggiorna()
        {
            // Restarts the 500 ms countdown, so the search runs once typing pauses.
            _th.Stop();
            _th.Start();
        }

        private void Cerca(string testo)
        {
            try
            {
                // Empty text shows every row of the current position.
                if (string.IsNullOrEmpty(searchbar1.Text))
                    ItemsListView.ItemsSource = _viewModel.GetMagazzino(magazzino);
                else
                    Filter();
            }
            catch (Exception e)
            {
                // Errors are sent through MessagingCenter under the "Error" message instead of
                // being thrown out of the timer callback.
                MessagingCenter.Send(e, "Error");
            }
        }

        private void Filter()
        {
            var par = searchbar1.Text.ToLower();

            // A lazy PLINQ query that is evaluated again each time it is enumerated, whether by
            // the list, printing or export. Without AsOrdered, PLINQ does not keep source order.
            var filt = _viewModel.GetMagazzino(magazzino).AsParallel().Where(o => (o.Codice ?? "").ToLower().Contains(par) || (o.Descrizione ?? "").ToLower().Contains(par) || (o.Note ?? "").ToLower().Contains(par) || (o.Scaffale ?? "").ToLower().Contains(par));

            ItemsListView.ItemsSource = filt;
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var dipendente = seledip.SelectedItem as Dipendente;
            // An empty selection leaves the current position unchanged.
            if (dipendente == null) return;

            magazzino = dipendente.Id;
            Aggiorna();
        }

        public async void Stampa()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"<!DOCTYPE html><html><head><title>Report magazzino {Titolo()} del {DateTime.Now}</title ></head><body style='font-Size:0.8em;line-height:1em'>");
            sb.Append($"<h2>Report magazzino {Titolo()} del {DateTime.Now}</h2>");
            sb.Append("<div style='display:flex; flex-direction:row; padding: 0 24px; background:#c6c6c6;'><p style='flex:1; '>Codice</p><p style='flex:5; '>Descrizione</p><p style='flex:1; '>Quantità</p></div>");
            string color = "#fff;";
            // ItemsSource is either the position's rows or the filtered query, and both enumerate
            // as Stock. The report therefore matches what is on screen, filter included.
            foreach (Stock stock in (IEnumerable<Stock>)ItemsListView.ItemsSource)
            {
                sb.Append($"<div style='display:flex; flex-direction:row; padding: 0 12px; background:{color}'><p style='flex:1;'>{stock.Codice}</p><p style='flex:5;'>{stock.Descrizione}</p><p style='flex:1;'>{stock.Pezzi}</p></div>");
                if (color == "#fff;")
                    color = "#f0f0f0";
                else
                    color = "#fff;";
            }
            sb.Append("</body></html>");

            WebView wv = new WebView();
            Forms9Patch.WebViewPrintEffect.ApplyTo(wv);
            wv.Source = new HtmlWebViewSource { Html = sb.ToString() };
            await Forms9Patch.PrintService.PrintAsync(wv, "Magazzino " + Titolo());
        }

        public async void EsportaCSV()
        {
            StringBuilder sb = new StringBuilder();
            // Semicolon-separated, with one header line and then one line per shown row.
            sb.AppendLine("Codice;Descrizione;Scaffale;Quantità");
            foreach (Stock stock in (IEnumerable<Stock>)ItemsListView.ItemsSource)
                sb.AppendLine($"{stock.Codice};{stock.Descrizione};{stock.Scaffale};{stock.Pezzi}");
            // The platform's IFileExporter is resolved through DependencyService.
            await DependencyService.Get<IFileExporter>().ExportCsvAsync(sb, "Magazzino " + Titolo());
        }

        // The name of the employee whose stock is shown.
        private string Titolo()
        {
            // When the id is not an employee's, for example the warehouse constant, the page Title
            // is used.
            return AppManager.Dipendenti.Items.FirstOrDefault(o => o.Id == magazzino)?.NomeCognome ?? Title;
        }

        private async void Sposta(object obj)
        {
            var stock = obj as Stock;
            if (stock == null) return;

            string action = "";
            // If an admin cancels, the sheet returns "Annulla", which matches neither branch, so
            // nothing happens.
            if (AppManager.IsAdmin)
                action = await DisplayActionSheet("Spostamento verso ", "Annulla", null, new[] { "Magazzino", "Tecnico" });
            else
                action = "Magazzino";

            // The slip leaves from the employee whose stock is shown.
            var da = AppManager.Dipendenti.Items.FirstOrDefault(o => o.Id == magazzino);

            if (action == "Magazzino")
            {
                var quanto = await DisplayPromptAsync("Spostamento verso magazzino", "Indicare la quantità", "OK", "Cancel", "Quantità", -1, Keyboard.Numeric, "1");

                // A non-numeric or cancelled entry leaves quantita at 0, which the range check rejects.
                Int32.TryParse(quanto, out int quantita);

                // The quantity must be between 1 and the row's pieces. With 4 pieces, entering 3
                // is accepted, while 0 or 5 are rejected.
                if (quantita > 0 && quantita <= stock.Pezzi)
                {
                    // The moved copy gets a new Id and an empty position, and the slip carries it
                    // with the chosen quantity.
                    var sposta = new Stock()
                    {
                        Pezzi = quantita,
                        Codice = stock.Codice,
                        Nome = stock.Nome,
                        Descrizione = stock.Descrizione,
                        Id = Guid.NewGuid().ToString(),
                        Note = stock.Note,
                        Posizione = "",
                        Scaffale = stock.Scaffale,
                    };

                    // Verso is a Dipendente, so the slip is not stored as going to a customer.
                    var bolletta = new Bolla()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Da = da,
                        Verso = new Dipendente() { Id = AppManager.GUI_MAGAZZINO, Nome = "Magazzino" },
                        Data = DateTime.Now,
                        EseguitoDa = AppManager.Operatore
                    };
                    bolletta.Stocks.Add(sposta);
                    await AppManager.Bolle.AddBollaAsync(bolletta);
                    // The list refreshes after the usual 500 ms delay.
                    Aggiorna();
                }
                else
                    await DisplayAlert("Errore", "Quantità non corretta", "OK");

            }
            else if (action == "Tecnico")
            {
                var quanto = await DisplayPromptAsync("Spostamento verso tecnico", "Indicare la quantità", "OK", "Cancel", "Quantità", -1, Keyboard.Numeric, "1");

                Int32.TryParse(quanto, out int quantita);

                if (quantita > 0 && quantita <= stock.Pezzi)
                {
                    // This copy also carries CodiceCorrelato, Ean, Prezzo and Scorta, unlike the
                    // warehouse move.
                    var sposta = new Stock()
                    {
                        Pezzi = quantita,
                        Codice = stock.Codice,
                        CodiceCorrelato = stock.CodiceCorrelato,
                        Nome = stock.Nome,
                        Descrizione = stock.Descrizione,
                        Ean = stock.Ean,
                        Id = Guid.NewGuid().ToString(),
                        Note = stock.Note,
                        Posizione = "",
                        Prezzo = stock.Prezzo,
                        Scaffale = stock.Scaffale,
                        Scorta = stock.Scorta,
                    };

                    // The destination is known only after the employee selection page reports back.
                    _bolla = new Bolla()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Da = da,
                        Data = DateTime.Now,
                        EseguitoDa = AppManager.Operatore
                    };
                    _bolla.Stocks.Add(sposta);

                    // The source employee is excluded so a slip cannot target its own source.
                    SelectionDipendentePage.Escludi = da;

                    // The subscription is made only after this navigation completes.
                    await Shell.Current.GoToAsync(nameof(SelectionDipendentePage));

                    // Removing before adding keeps at most one subscription, even when Sposta runs
                    // repeatedly.
                    SelectionDipendentePage.Selezionato -= SelectionDipendentePage_Selezionato;
                    SelectionDipendentePage.Selezionato += SelectionDipendentePage_Selezionato;
                }
                else
                    await DisplayAlert("Errore", "Quantità non corretta", "OK");
            }
        }

        private async void SelectionDipendentePage_Selezionato(object sender, object e)
        {
            // The handler removes itself first, so one selection completes at most one slip.
            SelectionDipendentePage.Selezionato -= SelectionDipendentePage_Selezionato;

            var dipe = e as Dipendente;
            // A selection that is not a Dipendente leaves the pending slip unsaved.
            if (dipe == null) return;

            _bolla.Verso = dipe;

            // The slip is stored only now, once Verso is known.
            await AppManager.Bolle.AddBollaAsync(_bolla);
            Aggiorna();

            _bolla = null;
        }
    }
}

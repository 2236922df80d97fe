/*
 * Lists the stock held by one employee's warehouse, filters it by search text, and records
 * transfers of a chosen quantity either to the central warehouse or to another technician. Search
 * edits, picker changes, page appearance and completed transfers all call Aggiorna, which restarts
 * a 500 ms timer whose firing reloads or filters the list on the main thread. A warehouse transfer
 * is saved immediately. A technician transfer is kept in _bolla while the page navigates to an
 * employee selection page, and is saved only when that page raises Selezionato.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using DraveRen.Models;
using DraveRen.Services;
using DraveRen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockAttrezziPage : ContentPage
    {
        private StockAttrezziViewModel _viewModel;
        public Command SpostamentoCommand { get;  }


        public bool MostraDipendenti { get; set; }
        public List<Dipendente> Dipendenti { get; set; }

        /// <summary>
        /// Debounce timer for refreshes. System.Timers raises Elapsed on a thread-pool thread, so
        /// the handler marshals the UI work to the main thread.
        /// </summary>
        Timer _th = new Timer();
        /// <summary>
        /// Id of the employee whose stock is shown. It is set in the constructor and replaced on
        /// each picker change, and every reload and filter reads it.
        /// </summary>
        private String magazzino = null;

        /// <summary>
        /// Technician transfer waiting for its destination. Sposta fills it and the Selezionato
        /// handler completes, saves and clears it.
        /// </summary>
        private Spostamento _bolla = null;
        public StockAttrezziPage(string maguid)
        {
            InitializeComponent();

            _th.Interval = 500;
            _th.Elapsed += _th_Elapsed;

            _viewModel = AppManager.StockAttrezzi;


            // With no id given and at least one employee loaded, the picker is filled and the
            // first employee's stock is shown by default.
            if (string.IsNullOrEmpty(maguid) && AppManager.Dipendenti.Items.Count > 0)
            {
                MostraDipendenti = true;
                Dipendenti = AppManager.Dipendenti.Items.ToList();
                seledip.ItemsSource = Dipendenti;
                seledip.SelectedIndex = 0;
                // The handler is attached after SelectedIndex is set, so the initial selection
                // does not trigger an extra refresh.
                seledip.SelectedIndexChanged += Picker_SelectedIndexChanged;
                maguid = Dipendenti[0].Id;

            }

            

            BindingContext = _viewModel;

            magazzino = maguid;

            ItemsListView.ItemsSource = _viewModel.GetMagazzino(maguid);

            SpostamentoCommand = new Command(Sposta);

        }

        private void _th_Elapsed(object sender, ElapsedEventArgs ee)
        {
            // Stopping here makes each Start a single shot, even though the timer would otherwise
            // repeat every interval.
            _th.Stop();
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

            // Stop followed by Start restarts the full interval. Typing "abc" quickly runs one
            // search, 500 ms after the last key, instead of three.
            _th.Stop();
            _th.Start();

        }


        private void Cerca(string testo)
        {
            try
            {
                // Reads the search bar's text at the moment the timer fires. Empty text shows the
                // whole stock unfiltered.
                if (string.IsNullOrEmpty(searchbar1.Text))
                    ItemsListView.ItemsSource = _viewModel.GetMagazzino(magazzino);
                else
                {
                    Filter();

                }
            }
            catch (Exception e)
            {
                // Exceptions from loading or filtering are published through MessagingCenter with
                // the "Error" message instead of being thrown on the UI thread.
                MessagingCenter.Send(e, "Error");
            }

        }

        private void Filter()
        {
            // Both sides are lowercased, so the match ignores case: "TRAP" matches a Codice of
            // "trap-01". Null fields count as empty strings.
            var par = searchbar1.Text.ToLower();

            var filt = _viewModel.GetMagazzino(magazzino).AsParallel().Where(o => (o.Codice ?? "").ToLower().Contains(par) || (o.Descrizione ?? "").ToLower().Contains(par) || (o.Note ?? "").ToLower().Contains(par) || (o.Scaffale ?? "").ToLower().Contains(par));


            ItemsListView.ItemsSource = filt;
        }



        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var dipendente = seledip.SelectedItem as Dipendente;
            // A cleared or non-employee selection leaves the current warehouse unchanged.
            if (dipendente == null) return;

            magazzino = dipendente.Id;
            Aggiorna();
        }


        
        private async void Sposta(object obj)
        {
            var stock = obj as Stock;
            if (stock == null) return;

            string action = "";
            // Non-admins skip the action sheet and can only move stock to the warehouse. Tapping
            // "Annulla" returns a value that matches neither branch, so nothing happens.
            if (AppManager.IsAdmin)
                action = await DisplayActionSheet("Spostamento verso ", "Annulla", null, new[] { "Magazzino", "Tecnico" });
            else
                action  = "Magazzino";

            if (action == "Magazzino")
            {
                {
                    var quanto = await DisplayPromptAsync("Spostamento verso magazzino", "Indicare la quantità", "OK", "Cancel", "Quantità",-1, Keyboard.Numeric,"1");

                    // A non-numeric or cancelled entry leaves quantita at 0, which the range check below
                    // rejects.
                    Int32.TryParse(quanto, out int quantita);

                    // The quantity must be between 1 and the stock on hand. With Quanto 5, an
                    // entry of 3 passes, while 0 or 6 shows the error alert.
                    if (quantita > 0 && quantita <= stock.Quanto)
                    {

                        // The moved line gets a fresh Id and an empty Posizione. Other descriptive
                        // fields are copied from the source line.
                        var sposta = new Stock()
                        {
                            Quanto = quantita,
                            Codice = stock.Codice,
                            Nome = stock.Nome,
                            Descrizione = stock.Descrizione,
                            Id = Guid.NewGuid().ToString(),
                            Note = stock.Note,
                            Posizione = "",
                            Scaffale = stock.Scaffale,
                        };

                        // Da is the employee whose Id equals magazzino, or null if none matches.
                        var bolletta = new Spostamento()
                        {
                            Da = AppManager.Dipendenti.Items.FirstOrDefault(o => o.Id == magazzino),
                            Verso = new Cliente(){Id = AppManager.GUI_MAGAZZINO, Nome="Magazzino"},
                            Data = DateTime.Now,
                            EseguitoDa = AppManager.Operatore

                        };
                        bolletta.Stocks.Add(sposta);
                        await AppManager.Spostamenti.AddSpostamentoAsync(bolletta);
                        Aggiorna();
                    }
                    else
                        await DisplayAlert("Errore", "Quantità non corretta", "OK");
                }

            } else if (action == "Tecnico")
            {
                var quanto = await DisplayPromptAsync("Spostamento verso tecnico", "Indicare la quantità", "OK", "Cancel", "Quantità", -1, Keyboard.Numeric, "1");

                Int32.TryParse(quanto, out int quantita);

                if (quantita > 0 && quantita <= stock.Quanto)
                {

                    var sposta = new Stock()
                    {
                        Quanto = quantita,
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
                    
                    
                    // Verso stays unset here. It is filled in only after an employee is picked on
                    // the selection page.
                    _bolla = new Spostamento()
                    {
                        Id=Guid.NewGuid().ToString(),
                        Da = AppManager.Dipendenti.Items.FirstOrDefault(o => o.Id == magazzino),
                        Data = DateTime.Now,
                        EseguitoDa = AppManager.Operatore

                    };
                    _bolla.Stocks.Add(sposta);

                    // The shown technician is excluded so a transfer cannot target its own source.
                    SelectionDipendentePage.Escludi = _bolla.Da;

                    // Subscription happens after navigation. Removing the handler before adding it
                    // keeps at most one handler attached, however often Sposta runs.
                    await Shell.Current.GoToAsync(nameof(SelectionDipendentePage));

                    SelectionDipendentePage.Selezionato -= SelectionDipendentePage_Selezionato;
                    SelectionDipendentePage.Selezionato += SelectionDipendentePage_Selezionato;
                }
                else
                    await DisplayAlert("Errore", "Quantità non corretta", "OK");
            }

        }

        private async void SelectionDipendentePage_Selezionato(object sender, object e)
        {
            // Because Selezionato is static, the handler unsubscribes first so a single selection
            // saves the transfer once and the page is not kept referenced.
            SelectionDipendentePage.Selezionato -= SelectionDipendentePage_Selezionato;

            var dipe = e as Dipendente;
            // A non-employee argument returns without saving, leaving _bolla pending until the
            // next technician transfer replaces it.
            if (dipe == null) return;

            

            _bolla.Verso = dipe;


            await AppManager.Spostamenti.AddSpostamentoAsync(_bolla);
            Aggiorna();

            // Clearing _bolla ensures a saved transfer cannot be completed a second time.
            _bolla = null;

        }
    }
}

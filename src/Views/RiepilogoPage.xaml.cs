using System;
using System.Collections.Generic;
using System.Linq;
using DraveRen.Helpers;
using DraveRen.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Syncfusion.Licensing;
using DraveRen.Services;
using System.Text;
using DraveRen.Views.CellTemplate;
using DraveRen.ViewModels;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiepilogoPage : ContentPage
    {
        private const string PosizioneMagazzino = "37a4555f-b60c-458e-8910-d14dc9b7b6ed";
        private const string PosizioneUsato = "d2f6d310-1930-48b4-8a3a-3990072a05df6";

        public PagerViewModel<Stock> viewModel { get; set; } = new PagerViewModel<Stock>();
        public PagerViewModel<Stock> viewPrint { get; set; } = new PagerViewModel<Stock>();

        System.Timers.Timer _th_cerca = new System.Timers.Timer();

        private Bolla _bolla = null;

        public RiepilogoPage()
        {
            InitializeComponent();
            BindingContext = this;

            _th_cerca.Interval = 500;
            // The timer fires on a background thread, so the search is sent back to the main
            // thread before it reads the search box or touches the list. Stopping here makes it
            // fire once per pause.
            _th_cerca.Elapsed += delegate (object sender, System.Timers.ElapsedEventArgs ee)
            {
                _th_cerca.Stop();
                Device.BeginInvokeOnMainThread(() => Cerca(searchbar1.Text));
            };

            // The page refreshes every time stock finishes loading, including loads started
            // elsewhere.
            AppManager.Stock.Loaded += Stock_Loaded1;

        }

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
            // Restarting on every keystroke means the search runs only after 500 ms without
            // typing.
            _th_cerca.Stop();
            _th_cerca.Start();
        }

        private void Cerca(string testo)
        {
            try
            {
                CaricaDatiPaged();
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

        private void Carica()
        {
            if (!AppManager.Stock.IsLoaded)
            {
                // The handler is attached before starting the load so the list fills once the data
                // arrives.
                AppManager.Stock.Loaded += Stock_Loaded;
                AppManager.Stock.LoadItemsCommand.Execute(null);
            }
            else
            {
                CaricaDatiPaged();
            }

        }

        private void CaricaDatiPaged()
        {
            // Clearing first makes every reload rebuild the list from scratch, whether it comes
            // from a load, an appearance or a search.
            viewModel.ClearAll();
            StringBuilder filecsv = new StringBuilder();
            List<Stock> dati;

            if (!string.IsNullOrEmpty(searchbar1.Text))
            {
                string filtro = searchbar1.Text.ToLower();
                // Matching is a case-insensitive substring search over several text fields. Null
                // fields count as empty so they never throw.
                dati = AppManager.Stock.Items.AsParallel().Where(o =>
                    (o.Codice ?? "").ToLower().Contains(filtro)
                    || (o.CodiceCorrelato ?? "").ToLower().Contains(filtro)
                    || (o.Ean ?? "").ToLower().Contains(filtro)
                    || (o.Descrizione ?? "").ToLower().Contains(filtro)
                    || (o.Scaffale ?? "").ToLower().Contains(filtro)
                    || (o.Note ?? "").ToLower().Contains(filtro)
                    || (o.Fornitore ?? "").ToLower().Contains(filtro)).ToList();
            }
            else
            {
                dati = AppManager.Stock.Items.ToList();
            }

            List<Stock> correlati = new List<Stock>();
            // Rows with negative pieces are dropped before grouping. Grouping by code gives one
            // entry per article, and only the first 450 codes in code order are processed.
            IEnumerable<IGrouping<string, Stock>> gruppi = dati.Where(o => o.Pezzi >= 0).OrderBy(o => o.Codice).GroupBy(o => o.Codice);
            List<Models.Articolo> articoli = AppManager.Articoli.Items.Where(o => o.CodiceCorrelato != null && o.CodiceCorrelato != o.Codice).ToList();
            List<Models.Articolo> presenti = AppManager.Articoli.Items.Where(o => dati.FirstOrDefault(a => a.Codice == o.Codice) != null).ToList();
            int conti = 450;

            foreach (IGrouping<string, Stock> gruppo in gruppi.Take(conti))
            {
                string codice = gruppo.Key;
                Models.Articolo articolo = presenti.FirstOrDefault(o => o.Codice == codice);
                if (articolo == null)
                {
                    // Codes with stock but no matching article are collected here and are not
                    // shown in the list.
                    if (gruppo.ToList().Sum(o => o.Quanto) > 0)
                        filecsv.Append(codice + "\r\n");
                    continue;
                }

                // Skips an article already added, for example as the main article of an earlier
                // related one, so it never appears twice.
                if (viewModel.Items.FirstOrDefault(o => o.Codice == articolo.Codice) != null)
                    continue;

                Stock riga = CreaStock(articolo, gruppo, dati);

                if (articolo.IsCorrelato)
                {
                    correlati.Add(riga);
                    if (viewModel.Items.FirstOrDefault(o => o.Codice == articolo.CodiceCorrelato) == null)
                    {
                        Models.Articolo principale = AppManager.Articoli.Items.FirstOrDefault(o => o.Codice == articolo.CodiceCorrelato);
                        if (principale != null)
                        {
                            IEnumerable<Stock> righe = AppManager.Stock.Items.Where(o => o.Codice == principale.Codice);
                            // The main article is summed over all loaded stock rather than the
                            // filtered rows, so it shows full totals even when only a related
                            // article matched the search.
                            viewModel.Items.Add(CreaStock(principale, righe, righe));
                        }
                    }
                }
                else
                {
                    viewModel.Items.Add(riga);
                    foreach (Models.Articolo correlato in articoli.Where(o => o.CodiceCorrelato == articolo.Codice).ToList())
                    {
                        IEnumerable<Stock> righe = AppManager.Stock.Items.Where(o => o.Codice == correlato.Codice);
                        viewModel.Items.Add(CreaStock(correlato, righe, righe));
                    }
                }
            }

            // Related rows are inserted after the main list is built, so each lands directly below
            // its main article. A related row whose main article is not listed goes to the top.
            // Several related rows under one main end up in reverse order of insertion.
            foreach (Stock stock in correlati)
            {
                Stock principale = viewModel.Items.FirstOrDefault(o => o.Codice == stock.CodiceCorrelato);
                if (principale != null)
                    viewModel.Items.Insert(viewModel.Items.IndexOf(principale) + 1, stock);
                else
                    viewModel.Items.Insert(0, stock);
            }
            viewModel.SyncPage();
        }

        private Stock CreaStock(Models.Articolo articolo, IEnumerable<Stock> righe, IEnumerable<Stock> righeDipendente)
        {
            Stock stock = new Stock
            {
                Codice = articolo.Codice,
                CodiceCorrelato = articolo.CodiceCorrelato,
                Kit = articolo.Kit,
                NumeroPerKit = articolo.NumeroPerKit,
                Nome = articolo.Nome,
                Descrizione = articolo.Descrizione,
                Ean = articolo.Ean,
                Id = Guid.NewGuid().ToString(),
                Note = articolo.Note,
                Posizione = PosizioneMagazzino,
                Pezzi = righe.Where(o => o.Posizione == PosizioneMagazzino).Sum(o => o.Pezzi),
                Prezzo = articolo.Prezzo,
                Scaffale = articolo.Scaffale,
                ScaffaleUsato = articolo.ScaffaleUsato,
                Scorta = articolo.Scorta,
                Usato = righe.Where(o => o.Posizione == PosizioneUsato).Sum(o => o.Pezzi),
                Nuovo = false,
                Idfornitore = articolo.Idfornitore,
                Fornitore = articolo.Fornitore,
                Url1 = articolo.Url1,
                Url2 = articolo.Url2,
                Url3 = articolo.Url3
            };
            // Stock held anywhere other than the warehouse or used positions counts as external.
            // Example: rows of 10 in the warehouse, 3 used and 4 at another position give Pezzi
            // 10, Usato 3, Esterni 4.
            stock.Esterni = righe.Sum(o => o.Pezzi) - stock.Pezzi - stock.Usato;

            // Admins can act on externals only when some exist; anyone else only when a row for
            // this article sits at their own position, even if that row holds zero pieces.
            if (AppManager.IsAdmin)
                stock.EsterniEnable = stock.Esterni > 0;
            else
                stock.EsterniEnable = righeDipendente.FirstOrDefault(o => o.Codice == stock.Codice && o.Posizione == AppManager.CurrentDipendente.Id) != null;

            return stock;
        }

        private void Stock_Loaded(object sender, EventArgs e)
        {
            CaricaDatiPaged();
        }
    }
}

/*
 * Builds a warehouse summary with one row per article code, using the stock rows in
 * AppManager.Stock and the article data in AppManager.Articoli, and filters it by the search bar
 * text. CaricaDatiPaged rebuilds the whole list from scratch. It runs when the page appears, when
 * either store finishes loading, half a second after the last keystroke, from the correlate
 * command and after a shelf change. Correlated articles are placed directly under their principal
 * article. The export writes every row as CSV, while printing sends only the current page as HTML.
 * The shelf buttons on a row open a chooser; confirming it writes the chosen shelf to every stored
 * row of that code and then rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraveRen.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using DraveRen.Services;
using System.Text;
using DraveRen.ViewModels;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiepilogoPage : ContentPage
    {
        /// <summary>
        /// Items holds every summary row and Page holds only the rows of the current page; printing
        /// uses Page and the CSV export uses Items.
        /// </summary>
        public PagerViewModel<Stock> viewModel { get; set; } = new PagerViewModel<Stock>();
        public PagerViewModel<Stock> viewPrint { get; set; } = new PagerViewModel<Stock>();

        /// <summary>
        /// Debounces the search: each keystroke restarts it, so the list is rebuilt only after 500
        /// ms with no typing.
        /// </summary>
        System.Timers.Timer _th_cerca = new System.Timers.Timer();

        private Bolla _bolla = null;

        public RiepilogoPage()
        {
            InitializeComponent();
            BindingContext = this;

            _th_cerca.Interval = 500;
            _th_cerca.Elapsed += delegate (object sender, System.Timers.ElapsedEventArgs ee)
            {
                // System.Timers raises Elapsed off the UI thread, so the timer stops itself to
                // fire once and then hands Cerca to the main thread, because the rebuild reads
                // searchbar1 and changes bound collections.
                _th_cerca.Stop();
                Device.BeginInvokeOnMainThread(() => Cerca(searchbar1.Text));
            };

            // Both stores share one handler, so a reload of either the stock or the articles
            // rebuilds the summary.
            AppManager.Stock.Loaded += Stock_Loaded1;
            AppManager.Articoli.Loaded += Stock_Loaded1;

        }

        /// <summary>
        /// The arguments are not used: the page shows the same summary as RiepilogoPage().
        /// </summary>
        public RiepilogoPage(string session, string _condizioneiniziale, int _posizion = 1)
            : this()
        {
        }

        /// <summary>
        /// The summary rows (all pages), bound by the empty-list frame and the footer.
        /// </summary>
        public ObservableCollection<Stock> Stock => viewModel.Items;

        /// <summary>
        /// Adds up Pezzi over all rows, correlated rows included; for example, rows with 3 and 5
        /// pieces give "Pezzi: 8".
        /// </summary>
        public string CapacitaScaffali => $"Pezzi: {viewModel.Items.Sum(o => o.Pezzi)}";

        /// <summary>
        /// Counts distinct non-empty supplier names; for example, "A", "A", "", null and "B" give
        /// "Fornitori: 2".
        /// </summary>
        public string FornitoreDistinti => $"Fornitori: {viewModel.Items.Select(o => o.Fornitore).Where(o => !string.IsNullOrEmpty(o)).Distinct().Count()}";

        public Command RefreshCommand => new Command(() =>
        {
            // The list is rebuilt by Stock_Loaded1 when the load ends.
            AppManager.Stock.LoadItemsCommand.Execute(null);
            // Clears IsBusy as soon as the load has started, without waiting for it to finish.
            IsBusy = false;
        });

        public Command CSVCommand => new Command(async () => await EsportaCSV());

        public Command CorrelaRecords => new Command(CaricaDatiPaged);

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
            // Stop followed by Start restarts the 500 ms countdown from zero.
            _th_cerca.Stop();
            _th_cerca.Start();
        }

        private void Cerca(string testo)
        {
            // The rebuild reads the search bar itself, so the text argument only triggers it. Any
            // exception is sent through MessagingCenter under "Error", with the exception as the
            // sender.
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
            // Starts a load and lets Stock_Loaded rebuild when the store is not loaded yet;
            // otherwise it rebuilds at once.
            if (!AppManager.Stock.IsLoaded)
            {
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
            // Starts from an empty list; the duplicate checks below rely on Items holding only the
            // rows added in this pass.
            viewModel.ClearAll();
            StringBuilder filecsv = new StringBuilder();
            List<Stock> dati;

            // Compares in lower case as a substring across seven fields, treating null fields as
            // empty; the parallel query loses the original order, but the OrderBy below sorts it
            // again.
            if (!string.IsNullOrEmpty(searchbar1.Text))
            {
                string filtro = searchbar1.Text.ToLower();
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
            // Leaves out rows with negative Pezzi. Sorting before grouping makes the groups come
            // in ascending code order.
            IEnumerable<IGrouping<string, Stock>> gruppi = dati.Where(o => o.Pezzi >= 0).OrderBy(o => o.Codice).GroupBy(o => o.Codice);
            // Lists the articles that point to another code, which are the candidates to show
            // under a principal.
            List<Models.Articolo> articoli = AppManager.Articoli.Items.Where(o => o.CodiceCorrelato != null && o.CodiceCorrelato != o.Codice).ToList();
            // Keeps only the articles that have at least one row in the filtered data.
            List<Models.Articolo> presenti = AppManager.Articoli.Items.Where(o => dati.FirstOrDefault(a => a.Codice == o.Codice) != null).ToList();
            // Caps the pass at the first 450 codes in sorted order; with 600 matching codes, codes
            // 451 to 600 do not appear.
            int conti = 450;

            foreach (IGrouping<string, Stock> gruppo in gruppi.Take(conti))
            {
                string codice = gruppo.Key;
                Models.Articolo articolo = presenti.FirstOrDefault(o => o.Codice == codice);
                // A code with no matching article gets no row; it is only noted in filecsv when
                // its Quanto sum is positive.
                if (articolo == null)
                {
                    if (gruppo.ToList().Sum(o => o.Quanto) > 0)
                        filecsv.Append(codice + "\r\n");
                    continue;
                }

                // Skips a code that was already added earlier in this pass as a principal or as a
                // correlated article.
                if (viewModel.Items.FirstOrDefault(o => o.Codice == articolo.Codice) != null)
                    continue;

                Stock riga = CreaStock(articolo, gruppo, dati);

                // Holds the correlated row back so it can be placed under its principal at the
                // end. The principal, if missing, is built from all its stock rows, ignoring the
                // filter, so it shows even when the search does not match it.
                if (articolo.IsCorrelato)
                {
                    correlati.Add(riga);
                    if (viewModel.Items.FirstOrDefault(o => o.Codice == articolo.CodiceCorrelato) == null)
                    {
                        Models.Articolo principale = AppManager.Articoli.Items.FirstOrDefault(o => o.Codice == articolo.CodiceCorrelato);
                        if (principale != null)
                        {
                            IEnumerable<Stock> righe = AppManager.Stock.Items.Where(o => o.Codice == principale.Codice);
                            viewModel.Items.Add(CreaStock(principale, righe, righe));
                        }
                    }
                }
                else
                {
                    // Adds a principal and, directly after it, each article correlated to it,
                    // built from all of that article's stock rows.
                    viewModel.Items.Add(riga);
                    foreach (Models.Articolo correlato in articoli.Where(o => o.CodiceCorrelato == articolo.Codice).ToList())
                    {
                        IEnumerable<Stock> righe = AppManager.Stock.Items.Where(o => o.Codice == correlato.Codice);
                        viewModel.Items.Add(CreaStock(correlato, righe, righe));
                    }
                }
            }

            // Inserts each held-back row just after its principal, or at the top when the
            // principal is absent. Because each insert goes at the index after the principal, C
            // and then D correlated to A give A, D, C.
            foreach (Stock stock in correlati)
            {
                Stock principale = viewModel.Items.FirstOrDefault(o => o.Codice == stock.CodiceCorrelato);
                if (principale != null)
                    viewModel.Items.Insert(viewModel.Items.IndexOf(principale) + 1, stock);
                else
                    viewModel.Items.Insert(0, stock);
            }
            // Refreshes the visible page and raises the bound properties, because they are
            // computed from Items.
            viewModel.SyncPage();
            OnPropertyChanged(nameof(Stock));
            OnPropertyChanged(nameof(CapacitaScaffali));
            OnPropertyChanged(nameof(FornitoreDistinti));
        }

        /// <summary>
        /// Merges the article's fields with quantities summed from its stock rows. Pezzi sums the
        /// rows at GUI_MAGAZZINO and Usato those at GUI_USATO. Esterni is whatever is left: rows of
        /// 10 in the warehouse, 2 used and 3 elsewhere give 10, 2 and 3. The shelves come from the
        /// first row that has one, and ScaffaleUsato falls back to the article's.
        /// </summary>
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
                Posizione = AppManager.GUI_MAGAZZINO,
                Pezzi = righe.Where(o => o.Posizione == AppManager.GUI_MAGAZZINO).Sum(o => o.Pezzi),
                Prezzo = articolo.Prezzo,
                Scaffale = articolo.Scaffale,
                ScaffaleUsato = righe.Select(o => o.ScaffaleUsato).FirstOrDefault(o => !string.IsNullOrEmpty(o)) ?? articolo.ScaffaleUsato,
                ScaffaleEsterni = righe.Select(o => o.ScaffaleEsterni).FirstOrDefault(o => !string.IsNullOrEmpty(o)),
                Scorta = articolo.Scorta,
                Usato = righe.Where(o => o.Posizione == AppManager.GUI_USATO).Sum(o => o.Pezzi),
                Nuovo = false,
                Idfornitore = articolo.Idfornitore,
                Fornitore = articolo.Fornitore,
                Url1 = articolo.Url1,
                Url2 = articolo.Url2,
                Url3 = articolo.Url3
            };
            stock.Esterni = righe.Sum(o => o.Pezzi) - stock.Pezzi - stock.Usato;

            // Admins get the Esterni button when there are outside pieces; other users get it only
            // when a row of this code sits at their own employee id.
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

        public async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Any sender other than the esporta item prints.
            if (sender == esporta)
                await EsportaCSV();
            else
                await Stampa();
        }

        /// <summary>
        /// Exports every summary row (all pages) as CSV through the platform's file exporter.
        /// </summary>
        private async Task EsportaCSV()
        {
            StringBuilder sb = new StringBuilder();
            // The header has the same 11 columns, in the same order, as each row below; numbers
            // are written unquoted.
            sb.Append("Codice;Descrizione;Kit;Prezzo;Quantità;Scaffale;Scorta;Esterni;Usato;Scaf. Usato;Fornitore\r\n");
            foreach (Stock stock in viewModel.Items)
                sb.Append($"{Csv(stock.Codice)};{Csv(stock.Descrizione)};{Csv(stock.IsKit)};{stock.Prezzo};{stock.Pezzi};{Csv(stock.Scaffale)};{stock.Scorta};{stock.Esterni};{stock.Usato};{Csv(stock.ScaffaleUsato)};{Csv(stock.Fornitore)}\r\n");
            await DependencyService.Get<IFileExporter>().ExportCsvAsync(sb, "Riepilogo");
        }

        // Quotes a text field so a ';' or a quote inside it does not break the row.
        private static string Csv(string testo) => "\"" + (testo ?? "").Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// Prints the rows shown on screen (the current page) as HTML, like RiepilogoAttrezziPage.
        /// </summary>
        private async Task Stampa()
        {
            StringBuilder sb = new StringBuilder();

            var ht = $"<!DOCTYPE html><html><head><title>Riepilogo magazzino del {DateTime.Now}</title ></head><body style='font-Size:0.8em;line-height:1em'>";
            sb.Append(ht);
            ht = $"<h2>Riepilogo magazzino del {DateTime.Now}</h2>";
            sb.Append(ht);
            // Shows the search text in the printout when a filter is active.
            if (!string.IsNullOrEmpty(searchbar1.Text))
            {
                ht = $"<p>Filtro: <b>{searchbar1.Text}</b></p>";
                sb.Append(ht);
            }
            ht = $"<div style='display:flex; flex-direction:row; padding: 0 24px; background:#c6c6c6;'>" +
                $"<p style='flex:1; '>Codice</p>" +
                $"<p style='flex:5; '>Descrizione</p>" +
                $"<p style='flex:1; '>Quantità</p>" +
                $"<p style='flex:1; '>Scaffale</p>" +
                $"<p style='flex:1; '>Esterni</p>" +
                $"<p style='flex:1; '>Usato</p>" +
                $"</div>";
            sb.Append(ht);
            // Alternates the row background; the comparison uses the same "#fff;" string as the
            // assignment, so the two colors take turns.
            string color = "#fff;";
            foreach (var stock in viewModel.Page)
            {
                ht = $"<div style='display:flex; flex-direction:row; padding: 0 12px; background:" + color + $"'>" +
                    $"<p style='flex:1;'>{stock.Codice}</p>" +
                    $"<p style='flex:5;'>{stock.Descrizione}</p>" +
                    $"<p style='flex:1;'>{stock.Pezzi}</p>" +
                    $"<p style='flex:1;'>{stock.Scaffale}</p>" +
                    $"<p style='flex:1;'>{stock.Esterni}</p>" +
                    $"<p style='flex:1;'>{stock.Usato}</p>" +
                    $"</div>";
                sb.Append(ht);
                if (color == "#fff;")
                    color = "#f0f0f0";
                else
                    color = "#fff;";
            }
            sb.Append("</body></html>");

            // The HTML is loaded into a WebView that is never shown; the print effect is applied
            // before the source is set and the print job starts.
            WebView wv = new WebView();
            Forms9Patch.WebViewPrintEffect.ApplyTo(wv);
            wv.Source = new HtmlWebViewSource { Html = sb.ToString() };
            await Forms9Patch.PrintService.PrintAsync(wv, "Riepilogo");
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Pages move within viewModel; the list itself is not rebuilt.
            viewModel.PrevPage();
        }

        private void Button_Clicked_1(object sender, EventArgs e)
        {
            viewModel.NextPage();
        }

        private async void LottiListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Stock item = e.SelectedItem as Stock;

            if (item == null)
                return;
            // Non-admins open the list of holders for the code; admins open the article for
            // editing.
            if (!AppManager.IsAdmin)
            {
                // Passes the code through a static property set before the page is pushed.
                SelectDipeStockPage.Codice = item.Codice;
                await Navigation.PushAsync(new SelectDipeStockPage());
                return;
            }
            // The cached article only supplies the Id; the copy to edit is loaded fresh from the
            // data store and handed over through the static EditItem before navigation.
            var arti = AppManager.Articoli.Items.FirstOrDefault(o => o.Codice == item.Codice);
            if (arti == null)
                return;

            NewArticoloPage.EditItem = await AppManager.Articoli.DataStore.GetItemAsync(arti.Id);
            await Shell.Current.GoToAsync(nameof(NewArticoloPage));
        }

        /// <summary>
        /// Writes the row's shelves on every stored stock row of the same code, then rebuilds the
        /// list.
        /// </summary>
        private async void MovimentaScaffale(Stock stock)
        {
            // Saves the row's two shelves on each stored row of the code, one at a time, and then
            // rebuilds, so the new rows read the saved shelves.
            foreach (Stock riga in await AppManager.Stock.GetStocks(stock.Codice))
            {
                riga.ScaffaleUsato = stock.ScaffaleUsato;
                riga.ScaffaleEsterni = stock.ScaffaleEsterni;
                await AppManager.Stock.OperationEdit(riga);
            }
            CaricaDatiPaged();
        }

        private void Esterni_Clicked(object sender, EventArgs e)
        {
            var bottone = sender as Button;
            var bindingContext = bottone?.BindingContext as Stock;
            var cb = new ChangeBox(bindingContext)
            {
                AbortAction = () =>
                {
                    Navigation.PopModalAsync();
                },
                ConfirmAction = (scaf) =>
                {
                    // Only the "ESTERNI" group is used; when it holds several shelves, the last
                    // one is kept.
                    foreach (var grp in scaf)
                    {
                        switch (grp.Description)
                        {
                            case "ESTERNI":
                                foreach (var scaffale in grp.Items)
                                {
                                    bindingContext.ScaffaleEsterni = scaffale.Codice;
                                }
                                break;
                        }
                    }
                    // Closes the chooser before the shelves are saved and the list rebuilt.
                    Navigation.PopModalAsync();
                    MovimentaScaffale(bindingContext);
                }
            };
            Navigation.PushModalAsync(cb, true);
        }

        private void Usato_Clicked(object sender, EventArgs e)
        {
            var bottone = sender as Button;
            var bindingContext = bottone?.BindingContext as Stock;
            var cb = new ChangeBox(bindingContext)
            {
                AbortAction = () =>
                {
                    Navigation.PopModalAsync();
                },
                ConfirmAction = (scaf) =>
                {
                    // Only the "USATO" group is used; when it holds several shelves, the last one
                    // is kept.
                    foreach (var grp in scaf)
                    {
                        switch (grp.Description)
                        {
                            case "USATO":
                                foreach (var scaffale in grp.Items)
                                {
                                    bindingContext.ScaffaleUsato = scaffale.Codice;
                                }
                                break;
                        }
                    }
                    Navigation.PopModalAsync();
                    MovimentaScaffale(bindingContext);
                }
            };
            Navigation.PushModalAsync(cb, true);
        }

        private void Quanto_Clicked(object sender, EventArgs e)
        {
            var bottone = sender as Button;
            int? qta = bottone?.BindingContext as int?;
        }

        private async void Button_Clicked_2(object sender, EventArgs e)
        {
            // Reads the tapped button's row, so the link opened is that row's.
            var item = (sender as Button)?.BindingContext as Stock;
            if (item == null)
                return;
            // Opens the link in the external browser only when the row reports one.
            if (item.HasLink == true)
                await Browser.OpenAsync(item.Link, new BrowserLaunchOptions()
                { 
                    LaunchMode = BrowserLaunchMode.External,
                    TitleMode = BrowserTitleMode.Hide, 
                    PreferredControlColor = Color.DarkBlue
                });
        }
    }
}

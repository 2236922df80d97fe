/*
 * Builds a per-article summary of stock. The rows of AppManager.Stock, optionally filtered by the
 * search text, are grouped by code into one synthetic Stock per article, holding warehouse, used
 * and external counts. These rows are shown through a paging view model. The list is rebuilt on
 * appearance, when stock or articles report loaded, and 500 ms after typing stops. The toolbar
 * prints the visible page as HTML. Selecting a row opens either the technician list or the article
 * editor, and the shelf button rewrites the shelf fields on every stored row of a code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DraveRen.Models;
using DraveRen.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiepilogoMobilePage : ContentPage
    {
        /// <summary>
        /// Holds the summary rows: Items collects them all and Page is the slice shown and printed.
        /// </summary>
        public ViewModels.PagerViewModel<Stock> viewModel { get; set; } = new ViewModels.PagerViewModel<Stock>();

        /// <summary>
        /// Debounce timer for the search box. It stops itself in Elapsed, so each restart fires
        /// only once.
        /// </summary>
        System.Timers.Timer _th_cerca = new System.Timers.Timer();

        public RiepilogoMobilePage()
        {
            InitializeComponent();
            BindingContext = this;
            _th_cerca.Interval = 500;
            // System.Timers.Timer raises Elapsed off the UI thread, so the rebuild is sent to the
            // main thread.
            _th_cerca.Elapsed += (sender, ee) =>
            {
                _th_cerca.Stop();
                Device.BeginInvokeOnMainThread(() => CaricaDatiPaged());
            };

            // The list is rebuilt whenever stock or articles finish loading, as well as on each
            // appearance.
            AppManager.Stock.Loaded += Stock_Loaded;
            AppManager.Articoli.Loaded += Stock_Loaded;
        }

        private void Stock_Loaded(object sender, EventArgs e)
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
            // Stopping and starting restarts the countdown. If "abc" is typed quickly, only one
            // rebuild runs, 500 ms after the "c".
            _th_cerca.Stop();
            _th_cerca.Start();
        }

        void CaricaDatiPaged()
        {
            // Every rebuild appends all rows, so the previous ones are removed first.
            viewModel.ClearAll();

            List<Stock> dati;

            if (!string.IsNullOrEmpty(searchbar1.Text))
            {
                // Matching ignores case because both sides are lowered. A null field counts as
                // empty, so it never matches a non-empty filter.
                string filtro = searchbar1.Text.ToLower();
                dati = AppManager.Stock.Items.Where(o => (o.Codice ?? "").ToLower().Contains(filtro) || (o.Descrizione ?? "").ToLower().Contains(filtro) || (o.Note ?? "").ToLower().Contains(filtro) || (o.Scaffale ?? "").ToLower().Contains(filtro)).ToList();
            }
            else
                dati = AppManager.Stock.Items.ToList();

            // One summary row per code, as RiepilogoPage.CreaStock: warehouse pieces, used pieces,
            // and the rest held by the technicians.
            foreach (var gruppo in dati.Where(o => o.Pezzi > 0).OrderBy(o => o.Codice).GroupBy(o => o.Codice))
            {
                // A code with no loaded article is skipped, even if it has stock.
                Articolo articolo = AppManager.Articoli.Items.FirstOrDefault(o => o.Codice == gruppo.Key);
                if (articolo == null)
                    continue;

                Stock stock = new Stock
                {
                    Codice = articolo.Codice,
                    CodiceCorrelato = articolo.CodiceCorrelato,
                    Nome = articolo.Nome,
                    Descrizione = articolo.Descrizione,
                    Id = Guid.NewGuid().ToString(),
                    Note = articolo.Note,
                    Posizione = AppManager.GUI_MAGAZZINO,
                    Pezzi = gruppo.Where(o => o.Posizione == AppManager.GUI_MAGAZZINO).Sum(o => o.Pezzi),
                    Usato = gruppo.Where(o => o.Posizione == AppManager.GUI_USATO).Sum(o => o.Pezzi),
                    Scaffale = articolo.Scaffale,
                    ScaffaleUsato = gruppo.Select(o => o.ScaffaleUsato).FirstOrDefault(o => !string.IsNullOrEmpty(o)) ?? articolo.ScaffaleUsato,
                    ScaffaleEsterni = gruppo.Select(o => o.ScaffaleEsterni).FirstOrDefault(o => !string.IsNullOrEmpty(o)),
                    Scorta = articolo.Scorta,
                    Nuovo = false,
                };
                // Externals are the remainder. With 5 pieces in the warehouse, 2 used, 3 with one
                // technician and 1 with another, the total is 11 and Esterni = 11 - 5 - 2 = 4.
                stock.Esterni = gruppo.Sum(o => o.Pezzi) - stock.Pezzi - stock.Usato;

                // Admins get the externals action whenever pieces are out. Other users get it only
                // when the search-filtered rows include one of this code at their own position,
                // which includes rows with zero pieces.
                if (AppManager.IsAdmin)
                    stock.EsterniEnable = stock.Esterni > 0;
                else
                    stock.EsterniEnable = dati.FirstOrDefault(o => o.Codice == stock.Codice && o.Posizione == AppManager.CurrentDipendente.Id) != null;
                viewModel.Items.Add(stock);
            }

            // Called once, after all rows are added.
            viewModel.SyncPage();
        }

        public async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();

            // The current date and time go into both the title and the heading.
            string ht = $"<!DOCTYPE html><html><head><title>Riepilogo magazzino del {DateTime.Now}</title ></head><body style='font-Size:0.8em;line-height:1em'>";
            sb.Append(ht);
            ht = $"<h2>Riepilogo magazzino del {DateTime.Now}</h2>";
            sb.Append(ht);

            if (!string.IsNullOrEmpty(searchbar1.Text))
            {
                ht = $"<p>Filtro: <b>{searchbar1.Text}</b></p>";
                sb.Append(ht);
            }

            ht = $"<div style='display:flex; flex-direction:row; padding: 0 24px; background:#c6c6c6;'><p style='flex:1; '>Codice</p><p style='flex:5; '>Descrizione</p><p style='flex:1; '>Quantità</p><p style='flex:1; '>Esterni</p><p style='flex:1; '>Usato</p></div>";
            sb.Append(ht);

            string color = "#fff;";
            // Only the visible page is printed, not every summary row.
            foreach (var stock in viewModel.Page)
            {
                ht = $"<div style='display:flex; flex-direction:row; padding: 0 12px; background:" + color + $"'><p style='flex:1;'>{stock.Codice}</p><p style='flex:5;'>{stock.Descrizione}</p><p style='flex:1;'>{stock.Pezzi}</p><p style='flex:1;'>{stock.Esterni}</p><p style='flex:1;'>{stock.Usato}</p></div>";
                sb.Append(ht);
                // Row backgrounds alternate. The test compares against the exact "#fff;" literal,
                // semicolon included.
                if (color == "#fff;")
                    color = "#f0f0f0";
                else
                    color = "#fff;";
            }

            sb.Append("</body></html>");

            // The WebView is never put on screen; it only carries the HTML to the print service,
            // which shows an alert on failure.
            WebView ww = new WebView();
            Forms9Patch.WebViewPrintEffect.ApplyTo(ww);
            ww.Source = new HtmlWebViewSource { Html = sb.ToString() };
            await Forms9Patch.PrintService.PrintAsync(ww, "Riepilogo", Forms9Patch.FailAction.ShowAlert);
        }

        private async void LottiListView_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is Stock stock)) return;

            // Non-admins see which technicians hold the article; admins open the article for
            // editing.
            if (!AppManager.IsAdmin)
            {
                // Static handoff: the code is set before the page is created and pushed.
                SelectDipeStockPage.Codice = stock.Codice;
                await Navigation.PushAsync(new SelectDipeStockPage());
                return;
            }

            Articolo arti = AppManager.Articoli.Items.FirstOrDefault(o => o.Codice == stock.Codice);
            if (arti == null)
                return;

            // The article is read from the data store by Id and handed over through the static
            // EditItem before the route is opened.
            NewArticoloPage.EditItem = await AppManager.Articoli.DataStore.GetItemAsync(arti.Id);
            await Shell.Current.GoToAsync("NewArticoloPage");
        }

        /// <summary>
        /// Opens the shelf picker and writes both shelves on every stored stock row of the code.
        /// </summary>
        private void Scaffale_Clicked(object sender, EventArgs e)
        {
            // The button's BindingContext is the summary row of its cell.
            Stock stock = (sender as Button)?.BindingContext as Stock;
            if (stock == null)
                return;
            var cb = new ChangeBox(stock)
            {
                AbortAction = () => Navigation.PopModalAsync(),
                ConfirmAction = async (scaf) =>
                {
                    // Each shelf is the code of the last item in the group described "ESTERNI" or
                    // "USATO" in the picker's result.
                    string esterni = scaf.First(o => o.Description == "ESTERNI").Items.Last().Codice;
                    string usato = scaf.First(o => o.Description == "USATO").Items.Last().Codice;
                    // The modal is closed before the writes start.
                    await Navigation.PopModalAsync();
                    // Every stored row of the code is updated, whatever its position, each through
                    // its own edit.
                    foreach (Stock riga in await AppManager.Stock.GetStocks(stock.Codice))
                    {
                        riga.ScaffaleEsterni = esterni;
                        riga.ScaffaleUsato = usato;
                        await AppManager.Stock.OperationEdit(riga);
                    }
                    // The rebuild picks up the new shelves.
                    CaricaDatiPaged();
                }
            };
            Navigation.PushModalAsync(cb, true);
        }

        void Prev_Clicked(object sender, EventArgs e)
        {
            // Paging is delegated to the view model.
            viewModel.PrevPage();
        }

        void Next_Clicked(object sender, EventArgs e)
        {
            viewModel.NextPage();
        }
    }
}

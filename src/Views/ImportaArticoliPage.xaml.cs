/*
 * Shows a list of articles and stock orders handed over through static fields before the page is
 * built. The toolbar action saves each article, then the stock entries that share its code, and
 * then closes the page. If there were stock entries, it opens the unloading page filtered on the
 * first entry's order id.
 */
using DraveRen.Models;
using DraveRen.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportaArticoliPage : ContentPage
    {
        private List<Articolo> _articoli { get; set; }
        private List<Ordine> _stocks { get; set; }

        /// <summary>
        /// Callers fill these before creating the page; the constructor takes them and resets them
        /// to null so a later instance starts empty.
        /// </summary>
        internal static List<Articolo> Articoli;
        internal static List<Models.Ordine> Stocks;
        //---------------------------------------------------
        public ImportaArticoliPage()
        {
            InitializeComponent();

            if (Articoli != null)
            {
                _articoli = Articoli;
                Articoli = null;
            }
            else
                _articoli = new List<Articolo>();

            if (Stocks != null)
            {
                _stocks = Stocks;
                Stocks = null;
            }
            else
                _stocks = new List<Ordine>();

            ItemsListView.ItemsSource = _articoli;
        }

        //--------------------------------------------------------------
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            foreach (var arti in _articoli)
            {
                // The related code is set from the article's own code and then copied onto its
                // stock entries below.
                arti.CodiceCorrelato = arti.Codice;
                await AppManager.Articoli.OperationAdd(arti);
                // eventuale salvataggio di stock
                foreach (var stock in _stocks.Where(o => o.Codice == arti.Codice))
                {
                    stock.CodiceCorrelato = arti.CodiceCorrelato;
                    stock.Scaffale = arti.Scaffale;
                    stock.ScaffaleUsato = arti.ScaffaleUsato;
                    stock.Ean = arti.Ean;
                    await AppManager.Ordini.OperationAdd(stock);
                }
            }
            
            await Navigation.PopAsync();

            if (_stocks.Count > 0)
            {
                // Where is lazy, so Dati reads AppManager.Ordini.Items only when enumerated, after
                // the saves above.
                ScaricaOrdinePage.Dati = AppManager.Ordini.Items.Where(o => o.IdOrdine == _stocks[0].IdOrdine);
                await Shell.Current.GoToAsync("ScaricaOrdinePage");
            }
        }
    }
}

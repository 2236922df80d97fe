/*
 * Receives a delivered order into the main warehouse. The order's lines arrive through the static
 * Dati, are copied and listed. On save, each line with a positive received quantity is added to
 * the warehouse row of its code, or becomes a new warehouse row built from the loaded article, or
 * from the line itself when no article matches. The line is then deleted from the orders, and the
 * page pops.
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
    public partial class ScaricaOrdinePage : ContentPage
    {
        /// <summary>
        /// Snapshot of the handed-over lines, so later changes to the source do not alter the list.
        /// </summary>
        private List<Ordine> _ordini { get; set; }

        /// <summary>
        /// Handoff slot filled before navigating here: the lines of the order to receive. It is
        /// often a lazy query over AppManager.Ordini.Items, so the constructor copies it.
        /// </summary>
        public static IEnumerable<Ordine> Dati;
        //---------------------------------------------------
        public ScaricaOrdinePage()
        {
            InitializeComponent();

            if (Dati != null)
            {
                // Copying before clearing Dati fixes the lines at this moment, so the list does
                // not change with later edits to the orders.
                _ordini = Dati.ToList();
                Dati = null;
            }
            else
                _ordini = new List<Ordine>();

            ItemsListView.ItemsSource = _ordini;
        }

        //--------------------------------------------------------------
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Ordinare is the received quantity typed in the row; a line left at 0 stays in the order.
            foreach (var ordine in _ordini.Where(o => o.Ordinare > 0))
            {
                // Looks up the existing row of this code at the main warehouse.
                var stock = await AppManager.Stock.GetStock(ordine.Codice, AppManager.GUI_MAGAZZINO);
                if (stock != null)
                {
                    stock.Pezzi += ordine.Ordinare;
                    await AppManager.Stock.OperationEdit(stock);
                }
                else
                {
                    // An Ordine can stand in for an Articolo here, so a code unknown to the
                    // articles still yields a row built from the order line.
                    Articolo arti = AppManager.Articoli.Items.FirstOrDefault(o => o.Codice == ordine.Codice) ?? ordine;
                    await AppManager.Stock.OperationAdd(new Stock
                    {
                        Codice = arti.Codice,
                        CodiceCorrelato = arti.CodiceCorrelato,
                        Nome = arti.Nome,
                        Descrizione = arti.Descrizione,
                        Ean = arti.Ean,
                        Id = Guid.NewGuid().ToString(),
                        Note = arti.Note,
                        Posizione = AppManager.GUI_MAGAZZINO,
                        Quanto = ordine.Ordinare,
                        Prezzo = arti.Prezzo,
                        Scaffale = arti.Scaffale,
                        ScaffaleUsato = arti.ScaffaleUsato,
                        Scorta = arti.Scorta,
                        Idfornitore = arti.Idfornitore,
                        Fornitore = arti.Fornitore,
                        Alert_15 = arti.Alert_15
                    });
                }
                // The line is deleted only after its stock has been written, and lines left at 0
                // never get here.
                await AppManager.Ordini.OperationDelete(ordine);
            }

            await Navigation.PopAsync();
        }
    }
}

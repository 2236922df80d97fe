/*
 * Creates or edits a stock row in AppManager.Stock. The caller hands over an existing row through
 * the static EditItem; without one, a new row at the main warehouse is made. The position picker
 * lists the warehouse, the used warehouse and the employees, with the row's current position
 * preselected. On save, the code must match a loaded article, the quantity must parse and a
 * position must be chosen. The article's details are then copied onto the row, which is added if
 * new or edited otherwise, and the page pops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraveRen.Models;
using DraveRen.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewStockPage : ContentPage
    {
        public static Stock EditItem;
        public Stock Item { get; set; }
        /// <summary>
        /// Picker source: a copy of the employee list plus two synthetic entries whose Ids are the
        /// warehouse and used-warehouse constants.
        /// </summary>
        List<Dipendente> dipe = null;

        public NewStockPage()
        {
            InitializeComponent();
            if (EditItem != null)
            {
                Item = EditItem;
                EditItem = null;
                // Only an edited row fills the quantity box, so a new row cannot be saved until a
                // number is typed.
                quanto.Text = Item.Pezzi.ToString();
            }
            else
                Item = new Stock { Id = Guid.NewGuid().ToString(), Nuovo = true, Posizione = AppManager.GUI_MAGAZZINO };

            // The positions are the warehouse, the used warehouse and the technicians, as in
            // NewBollaPage.
            dipe = AppManager.Dipendenti.Items.ToList();
            // Both entries are inserted at index 0, so "Magazzino" ends up first and "Usato"
            // second. The inserts touch only the copied list.
            dipe.Insert(0, new Dipendente { Id = AppManager.GUI_USATO, Nome = "Usato" });
            dipe.Insert(0, new Dipendente { Id = AppManager.GUI_MAGAZZINO, Nome = "Magazzino" });
            posizione.ItemsSource = dipe;
            posizione.ItemDisplayBinding = new Binding("NomeCognome");
            // When no entry's Id equals the row's position, Find returns null and the picker stays
            // empty, so saving asks for a position.
            posizione.SelectedItem = dipe.Find(o => o.Id == Item.Posizione);

            BindingContext = this;
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            string msg = "";
            Articolo arti = AppManager.Articoli.Items.FirstOrDefault(o => o.Codice == Item.Codice);
            if (arti == null)
                msg = "Inserire il codice di un articolo esistente";
            // Each failing check overwrites msg, so only the last failure is shown. For example,
            // an unknown code with no position chosen reports "Scegliere la posizione".
            if (!int.TryParse(quanto.Text, out int pezzi))
                msg = "Quantità non corretta";
            if (posizione.SelectedItem == null)
                msg = "Scegliere la posizione";
            if (msg != "")
            {
                await DisplayAlert(" Inserimento dati", msg, "Ok");
                return;
            }

            // The row takes the article's details; Kit is set before Pezzi, which depends on it.
            Item.Nome = arti.Nome;
            Item.Descrizione = arti.Descrizione;
            Item.CodiceCorrelato = arti.CodiceCorrelato;
            Item.Ean = arti.Ean;
            Item.Prezzo = arti.Prezzo;
            Item.Scorta = arti.Scorta;
            Item.Fornitore = arti.Fornitore;
            Item.Idfornitore = arti.Idfornitore;
            Item.Kit = arti.Kit;
            Item.NumeroPerKit = arti.NumeroPerKit;
            Item.UpdateUrl(arti.Url1, arti.Url2, arti.Url3);
            // The cast holds because the picker's items are the dipe list.
            Item.Posizione = ((Dipendente)posizione.SelectedItem).Id;
            Item.Pezzi = pezzi;

            if (Item.Nuovo)
            {
                // Nuovo is cleared before the add, so the stored row is not marked new.
                Item.Nuovo = false;
                await AppManager.Stock.OperationAdd(Item);
            }
            else
                await AppManager.Stock.OperationEdit(Item);
            await Navigation.PopAsync();
        }
    }
}

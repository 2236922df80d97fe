/*
 * An entry and edit page for one article. The constructor takes the article staged in the static
 * EditItem, or creates a new one. It then fills the warehouse and used quantity fields from stock
 * availability and selects the article's supplier. Saving validates the article, stores it through
 * the articles view model, and copies its data and typed quantities onto every stock row with the
 * same code. It also adds a row for a position that had none, but only when that position's
 * quantity is above zero. Other actions copy article data across the whole stock list, print a
 * label, pick a related code through SelectionPage, or rename the code on the article and its
 * stock rows.
 */
using DraveRen.Models;
using DraveRen.Services;
using DraveRen.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewArticoloPage : ContentPage
    {
        /// <summary>
        /// Static hand-off: a caller sets it before creating the page to open that article for
        /// editing. The constructor consumes and clears it, so a page created without setting it
        /// starts a new article.
        /// </summary>
        public static Articolo EditItem;
        public Articolo Item { get; set; }
        public ArticoliViewModel _viewModel { get; set; }
        public List<Stock> Stocks = new List<Stock>();
        public NewArticoloPage()
        {
            InitializeComponent();
            // Otherwise a new article gets a fresh Guid id and Nuovo = true, which makes the save
            // call OperationAdd instead of OperationEdit.
            if (EditItem != null)
            {
                Item = EditItem;
                EditItem = null;
            }
            else
                Item = new Articolo { Id = Guid.NewGuid().ToString(), Nuovo = true };

            // If stock is not loaded yet, the quantity fields wait for the Loaded event. Otherwise
            // the handler is called directly and fills them at once.
            if (!AppManager.Stock.IsLoaded)
            {
                AppManager.Stock.Loaded += Stock_Loaded;
                AppManager.Stock.LoadItemsCommand.Execute(null);
            }
            else
                Stock_Loaded(this, null);

            if (!AppManager.Dipendenti.IsLoaded)
            {
                AppManager.Dipendenti.LoadItemsCommand.Execute(null);
            }
            _viewModel = AppManager.Articoli;
            // Assigned before BindingContext is set, so the bindings read the filled list when the
            // context is applied.
            Fornitori = AppManager.Fornitori.Items.ToList();
            codicecorr.Text = Item.CodiceCorrelato;
            BindingContext = this;

            // The picker index is taken from AppManager.Fornitori.Items, the same sequence copied
            // into Fornitori. If no supplier matches the article's Idfornitore, as with a new
            // article, the first supplier is selected.
            if (AppManager.Fornitori.Items.Count > 0)
            {
                Fornitore fornitore = AppManager.Fornitori.Items.FirstOrDefault(o => o.Id == Item.Idfornitore);
                if (fornitore != null)
                    fornitori.SelectedIndex = AppManager.Fornitori.Items.IndexOf(fornitore);
                else
                    fornitori.SelectedIndex = 0;
            }

            // Non-admins lose every toolbar item, so they cannot save, print or run the bulk
            // update from this page.
            if (!AppManager.IsAdmin)
                ToolbarItems.Clear();
        }

        private async void Stock_Loaded(object sender, EventArgs e)
        {
            // The quantities are filled once; a later load leaves what the user typed.
            AppManager.Stock.Loaded -= Stock_Loaded;
            // A new article with no code yet has no stock to look up, so the quantity fields are
            // left untouched.
            if (string.IsNullOrEmpty(Item?.Codice))
                return;

            var disponibilita = await AppManager.Stock.GetDisponibilita(Item.Codice);

            // Only the first row for each position counts. For example, a warehouse row with 5
            // pieces and no used row shows 5 and 0.
            var riga = disponibilita.FirstOrDefault(o => o.Posizione== AppManager.GUI_MAGAZZINO);

            if (riga != null)
                mago.Text = riga.Pezzi.ToString();
            else
                mago.Text = "0";

            riga = disponibilita.FirstOrDefault(o => o.Posizione == AppManager.GUI_USATO);

            if (riga != null)
                usato.Text = riga.Pezzi.ToString();
            else
                usato.Text = "0";

        }

        public List<Fornitore> Fornitori { get; set; }


        /// <summary>
        /// A single handler serves all toolbar items and tells them apart by their Text, including
        /// the leading spaces.
        /// </summary>
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            ToolbarItem tb = sender as ToolbarItem;

            // For each cached stock row, this finds the article with the same code and copies its
            // descriptive fields onto the row, saving rows one at a time. Rows with no matching
            // article are skipped, and Kit, NumeroPerKit and the URLs are not copied here, unlike
            // in the save.
            if (tb.Text == "aggiorna intero magazzino blast")
            {
                var lista = AppManager.Stock.Items.ToList();

                for (int i = 0; i < lista.Count; i++)
                {
                    var riga = lista[i];
                    var art = AppManager.Articoli.Items.FirstOrDefault(o => o.Codice == riga.Codice);

                    if (art == null)
                        continue;

                    riga.Descrizione = art.Descrizione;
                    riga.CodiceCorrelato = art.CodiceCorrelato;
                    riga.Ean = art.Ean;
                    riga.Fornitore = art.Fornitore;
                    riga.Idfornitore = art.Idfornitore;
                    riga.Nome = art.Nome;
                    riga.Note = art.Note;
                    riga.Prezzo = art.Prezzo;
                    riga.Scaffale = art.Scaffale;
                    riga.ScaffaleUsato = art.ScaffaleUsato;
                    riga.Scorta = art.Scorta;
                    riga.Alert_15 = art.Alert_15;
                    await AppManager.Stock.OperationEdit(riga);
                    System.Diagnostics.Debug.WriteLine(i);
                }
                return;
            }

            if (tb.Text == " Salva")
            {
                string msg = "";
                // The messages overwrite each other, so when both apply the related-code error is
                // the one shown.
                if (string.IsNullOrEmpty(Item.Descrizione) || string.IsNullOrEmpty(Item.Codice))
                    msg = "Inserire il codice e la descrizione";
                // The related code defaults to the article's own (trimmed) code, so an empty
                // related field links the article to itself.
                Item.CodiceCorrelato = Item.Codice?.Trim();

                // A typed related code must equal an existing article's code exactly, with no
                // trimming, or the save is refused.
                if (!string.IsNullOrEmpty(codicecorr.Text))
                {
                    Articolo art = AppManager.Articoli.Items.FirstOrDefault(o => o.Codice == codicecorr.Text);

                    if (art != null)
                        Item.CodiceCorrelato = codicecorr.Text;
                    else
                        msg = "Codice correlato non trovato";
                }

                // Any message stops the save before anything is written.
                if (msg!= "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                    return;
                }

                Fornitore fornitore = fornitori.SelectedItem as Fornitore;

                // With no supplier selected, the article keeps the supplier it already had.
                if (fornitore != null)
                {
                    Item.Idfornitore = fornitore.Id;
                    Item.Fornitore = fornitore.Nome;
                }

                // Codice is non-empty here because of the check above. The trimmed code is what
                // the stock rows are matched by below.
                Item.Codice = Item.Codice.Trim();

                // Nuovo is cleared before the add, so the stored article is not flagged as new and
                // a later save of the same Item edits instead.
                if (Item.Nuovo)
                {
                    Item.Nuovo = false;
                    await _viewModel.OperationAdd(Item);
                }
                else
                    await _viewModel.OperationEdit(Item);

                // Empty or non-numeric text parses to 0. That sets existing rows to 0 and creates
                // no new row.
                int.TryParse(mago.Text, out int quantitaMagazzino);
                int.TryParse(usato.Text, out int quantitaUsato);

                // Rows are matched in the cached AppManager.Stock.Items list, not reloaded.
                var tutti = AppManager.Stock.Items.Where(o => o.Codice == Item.Codice).ToList();
                bool usa = false;
                bool maga = false;

                for (int i = 0; i < tutti.Count; i++)
                {
                    var riga = tutti[i];
                    riga.Descrizione = Item.Descrizione;
                    riga.CodiceCorrelato = Item.CodiceCorrelato;
                    riga.Ean = Item.Ean;
                    riga.Fornitore = Item.Fornitore;
                    riga.Idfornitore = Item.Idfornitore;
                    riga.Nome = Item.Nome;
                    riga.Note = Item.Note;
                    riga.Prezzo = Item.Prezzo;
                    riga.Scaffale = Item.Scaffale;
                    riga.ScaffaleUsato = Item.ScaffaleUsato;
                    riga.Scorta = Item.Scorta;
                    riga.Alert_15 = Item.Alert_15;
                    riga.Kit = Item.Kit;
                    riga.NumeroPerKit = Item.NumeroPerKit;
                    riga.UpdateUrl(Item.Url1, Item.Url2, Item.Url3);

                    //nel kit lasciamo inalterato la quantità, si inserisce nel numero per kit
                    if (riga.Posizione == AppManager.GUI_MAGAZZINO)
                    {
                        // For example, typing 7: a non-kit row ends with Pezzi 0 and Quanto 7,
                        // while a kit row gets Pezzi 7.
                        if (!riga.Kit)
                        {
                            riga.Pezzi = 0;
                            riga.Quanto = quantitaMagazzino;
                        }
                        else
                            riga.Pezzi = quantitaMagazzino;
                        maga = true;
                    }

                    // Same handling as the warehouse row, using the used quantity.
                    if (riga.Posizione == AppManager.GUI_USATO)
                    {
                        if (!riga.Kit)
                        {
                            riga.Pezzi = 0;
                            riga.Quanto = quantitaUsato;
                        }
                        else
                            riga.Pezzi = quantitaUsato;

                        usa = true;
                    }

                    // Every row with this code is saved, including rows at other positions, which
                    // receive only the article data.
                    await AppManager.Stock.OperationEdit(riga);
                }

                // A position with no existing row gets a new one only for a positive quantity. For
                // example, typing 3 for used with no used row creates one with Quanto 3.
                if (!maga && quantitaMagazzino > 0)
                {
                    Stock stock = new Stock
                    {
                        Codice = Item.Codice,
                        CodiceCorrelato = Item.CodiceCorrelato,
                        Nome = Item.Nome,
                        Descrizione = Item.Descrizione,
                        Ean = Item.Ean,
                        Id = Guid.NewGuid().ToString(),
                        Note = Item.Note,
                        Posizione = AppManager.GUI_MAGAZZINO,
                        Kit = Item.Kit,
                        NumeroPerKit = Item.NumeroPerKit,
                        Quanto = quantitaMagazzino,
                        Prezzo = Item.Prezzo,
                        Scaffale = Item.Scaffale,
                        ScaffaleUsato = Item.ScaffaleUsato,
                        Scorta = Item.Scorta,
                        Nuovo = false,
                        Idfornitore = Item.Idfornitore,
                        Fornitore = Item.Fornitore,
                        Alert_15 = Item.Alert_15,
                        Url1 = Item.Url1,
                        Url2 = Item.Url2,
                        Url3 = Item.Url3
                    };

                    // Only kit rows also get Pezzi. Non-kit rows carry the amount in Quanto alone,
                    // matching how existing rows are updated above.
                    if (Item.Kit)
                        stock.Pezzi = quantitaMagazzino;

                    await AppManager.Stock.OperationAdd(stock);
                }

                // Mirrors the warehouse block for the GUI_USATO position.
                if (!usa && quantitaUsato > 0)
                {
                    Stock stock = new Stock
                    {
                        Codice = Item.Codice,
                        CodiceCorrelato = Item.CodiceCorrelato,
                        Nome = Item.Nome,
                        Descrizione = Item.Descrizione,
                        Ean = Item.Ean,
                        Id = Guid.NewGuid().ToString(),
                        Note = Item.Note,
                        Posizione = AppManager.GUI_USATO,
                        Kit = Item.Kit,
                        NumeroPerKit = Item.NumeroPerKit,
                        Quanto = quantitaUsato,
                        Prezzo = Item.Prezzo,
                        Scaffale = Item.Scaffale,
                        ScaffaleUsato = Item.ScaffaleUsato,
                        Scorta = Item.Scorta,
                        Nuovo = false,
                        Idfornitore = Item.Idfornitore,
                        Fornitore = Item.Fornitore,
                        Alert_15 = Item.Alert_15,
                        Url1 = Item.Url1,
                        Url2 = Item.Url2,
                        Url3 = Item.Url3
                    };

                    if (Item.Kit)
                        stock.Pezzi = quantitaUsato;

                    await AppManager.Stock.OperationAdd(stock);
                }

                // The page closes only after all article and stock writes have been awaited.
                await Navigation.PopAsync();

                return;
            }

            if (tb.Text == " Etichetta")
            {
                // Without an EAN the label action does nothing.
                if (string.IsNullOrEmpty(Item.Ean))
                    return;

                // The platform's label printer is resolved through DependencyService and given the
                // article and this page.
                await DependencyService.Get<IPrintEtichetta>().Stampa(Item, this, 1);
            }

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The lot list is loaded only for existing articles, and again each time the page
            // appears, such as when returning from SelectionPage.
            if (!Item.Nuovo)
                LottiListView.ItemsSource = await AppManager.Stock.GetDisponibilita(Item.Codice);
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // The handler is attached after navigation, so the selection made on that page fills
            // the related-code field. Removing before adding keeps a single subscription.
            await Shell.Current.GoToAsync(nameof(SelectionPage));
            SelectionPage.Selezionato -= SelectionPage_Selezionato;
            SelectionPage.Selezionato += SelectionPage_Selezionato;
        }

        /// <summary>
        /// Detaching first makes the handler run at most once for each button press.
        /// </summary>
        private void SelectionPage_Selezionato(object sender, object e)
        {
            SelectionPage.Selezionato -= SelectionPage_Selezionato;
            Articolo art = e as Articolo;

            if (art != null)
            {
                codicecorr.Text = art.Codice;
            }
        }

        private async void Button_Clicked_1(object sender, EventArgs e)
        {
            //cambiare codice

            var  conferma= await DisplayAlert("Cambio codice", "Sostituire il codice attuale con un altro codice per tutti gli articoli in magazzino?", "Si", "No");

            if (conferma)
            {
                // An empty reply or Cancel leaves everything unchanged.
                string rep = await DisplayPromptAsync("Nuovo Codice", "Fornire il nuovo codice", "OK", "Cancel", null, -1, null, "");

                if (!string.IsNullOrEmpty(rep))
                {
                    var codicevecchio = Item.Codice;

                    // A self-linked article stays self-linked under the new code, while a link to
                    // another article is kept as it is.
                    if (Item.Codice== Item.CodiceCorrelato)
                        Item.CodiceCorrelato = rep;

                    Item.Codice = rep;
                    await _viewModel.OperationEdit(Item);

                    // Stock rows are fetched by the old code, since the article already carries
                    // the new one. Each row then gets the new code and the article's related code.
                    var tutti = await AppManager.Stock.GetStocks(codicevecchio);

                    foreach (var item in tutti)
                    {
                        item.Codice = Item.Codice;
                        item.CodiceCorrelato = Item.CodiceCorrelato;
                        await AppManager.Stock.OperationEdit(item);
                    }
                }
            }

        }
    }
}

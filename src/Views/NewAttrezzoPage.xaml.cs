/*
 * Edits or creates a tool (Attrezzo) and keeps its stock rows in step with it. The constructor
 * takes a tool handed over through the static EditItem, or builds a new one, and starts loading
 * the stock and employee lists. Stock_Loaded fills the main-warehouse quantity field. On save, the
 * tool is added or edited first. Its fields are then copied onto every stock row with the same
 * code, and the typed quantity goes to the warehouse row, which is created when missing.
 */
using System;
using System.Linq;
using DraveRen.Models;
using DraveRen.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewAttrezzoPage : ContentPage
    {
        /// <summary>
        /// The constructor reads this and resets it to null, so it affects only the next page
        /// built.
        /// </summary>
        public static Models.Attrezzo EditItem;
        public Attrezzo Item { get; set; }
        public ViewModels.AttrezziViewModel _viewModel { get; set; }

        public NewAttrezzoPage()
        {
            InitializeComponent();
            if (EditItem != null)
            {
                Item = EditItem;
                EditItem = null;
            }
            else
                Item = new Models.Attrezzo { Id = Guid.NewGuid().ToString(), Nuovo = true };
            _viewModel = AppManager.Attrezzi;

            if (!AppManager.StockAttrezzi.IsLoaded)
            {
                // The handler fills the quantity field of a tool opened for editing once the stock
                // list has loaded; if it is already loaded, it runs at once instead. A new tool's
                // field keeps what the user types.
                if (!Item.Nuovo)
                    AppManager.StockAttrezzi.Loaded += this.Stock_Loaded;
                // The handler is subscribed before the load starts, so it is already in place when
                // Loaded is raised.
                AppManager.StockAttrezzi.LoadItemsCommand.Execute(null);
            }
            else
                this.Stock_Loaded(this, null);
            if (!AppManager.Dipendenti.IsLoaded)
                AppManager.Dipendenti.LoadItemsCommand.Execute(null);
            // Removing every toolbar item hides the save button, so ToolbarItem_Clicked cannot run
            // for non-admins.
            if (!AppManager.IsAdmin)
                this.ToolbarItems.Clear();

            // The page is its own binding context, so the XAML binds through Item and _viewModel.
            BindingContext = this;
        }

        private async void Stock_Loaded(object sender, EventArgs e)
        {
            // The field is filled once; a later load leaves what the user typed.
            AppManager.StockAttrezzi.Loaded -= this.Stock_Loaded;
            // A new tool has no code yet, so the field stays as it is.
            if (string.IsNullOrEmpty(Item?.Codice))
                return;
            
            var items = await AppManager.StockAttrezzi.GetDisponibilita(Item.Codice);
            // GetDisponibilita gives each row the holder's name and no Posizione.
            var magazzino = items.FirstOrDefault(o => o.Nome == "Magazzino principale");
            // If no row has that name, the field shows 0.
            if (magazzino != null)
                mago.Text = magazzino.Quanto.ToString();
            else
                mago.Text = "0";
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            var tb = sender as ToolbarItem;
            // Toolbar items are matched by their text, including the leading space; any other item
            // does nothing.
            if (tb.Text == " Salva")
            {
                string msg = "";
                // Both code and description are required, because stock rows are matched by code
                // below.
                if (string.IsNullOrEmpty(Item.Descrizione) || string.IsNullOrEmpty(Item.Codice))
                    msg = "Inserire il codice e la descrizione";
                if (msg != "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                    return;
                }
                if (Item.Nuovo)
                {
                    // Nuovo is cleared before adding, so the stored tool is already marked as
                    // existing.
                    Item.Nuovo = false;
                    await this._viewModel.OperationAdd(Item);
                }
                else
                {
                    await this._viewModel.OperationEdit(Item);
                }

                // Text that does not parse leaves quanto at 0. For example, "abc" sets an existing
                // warehouse row to 0 and creates no new one.
                int.TryParse(mago.Text, out int quanto);
                // Matching runs on the stock rows already held in memory, not on a fresh query.
                var tutti = AppManager.StockAttrezzi.Items.Where(o => o.Codice == Item.Codice).ToList();
                var magoBool = false;

                for (int i = 0; i < tutti.Count; i++)
                {
                    var scorta = tutti[i];
                    scorta.Descrizione = Item.Descrizione;
                    scorta.CodiceCorrelato = Item.CodiceCorrelato;
                    scorta.Ean = Item.Ean;
                    scorta.Fornitore = Item.Fornitore;
                    scorta.Idfornitore = Item.Idfornitore;
                    scorta.Nome = Item.Nome;
                    scorta.Note = Item.Note;
                    scorta.Prezzo = Item.Prezzo;
                    scorta.Scaffale = Item.Scaffale;
                    scorta.ScaffaleUsato = Item.ScaffaleUsato;
                    scorta.Scorta = Item.Scorta;
                    scorta.Alert_15 = Item.Alert_15;

                    // Only the warehouse row takes the typed quantity; rows at other positions
                    // keep their own.
                    if (scorta.Posizione == AppManager.GUI_MAGAZZINO)
                    {
                        scorta.Quanto = quanto;
                        magoBool = true;
                    }

                    await AppManager.StockAttrezzi.OperationEdit(scorta);
                }

                // For example, typing 5 with no warehouse row creates one with Quanto 5, while
                // typing 0 creates nothing.
                if (!magoBool && quanto > 0)
                {
                    var stock = new Stock()
                    {
                        Codice = Item.Codice,
                        CodiceCorrelato = Item.CodiceCorrelato,
                        Nome = Item.Nome,
                        Descrizione = Item.Descrizione,
                        Ean = Item.Ean,
                        Id = Guid.NewGuid().ToString(),
                        Note = Item.Note,
                        Posizione = AppManager.GUI_MAGAZZINO,
                        Quanto = quanto,
                        Prezzo = Item.Prezzo,
                        Scaffale = Item.Scaffale,
                        ScaffaleUsato = Item.ScaffaleUsato,
                        Scorta = Item.Scorta,
                        Nuovo = false,
                        Idfornitore = Item.Idfornitore,
                        Fornitore = Item.Fornitore,
                        Alert_15 = Item.Alert_15
                    };
                    await AppManager.StockAttrezzi.OperationAdd(stock);
                }
                // The page closes only after every stock write has been awaited.
                await Navigation.PopAsync();
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Only an existing tool lists its lots; a new tool's list stays empty.
            if (!Item.Nuovo)
                LottiListView.ItemsSource = await AppManager.StockAttrezzi.GetDisponibilita(Item.Codice);
        }
    }
}

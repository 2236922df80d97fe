/*
 * Builds the warehouse tabbed page and sends its toolbar buttons either to the shared AppManager
 * view models or to the child pages. The constructor starts loading stock, employees and articles
 * if they are not yet loaded. It then adds a summary tab, using the mobile variant on Android.
 * Admins also get a stock tab titled "Esterni" and a "Carico/Scarico" tab, while technicians get
 * one stock tab titled with their own name. ToolbarItem_Clicked picks its action from the sender
 * and the current tab, and the child-page fields set in the constructor decide where print and
 * export go. Any button that is not add, refresh, print or export imports a fixed-width order text
 * file into new order lines and opens ScaricaOrdinePage with them.
 */
namespace DraveRen.Views
{
    using CsvHelper;

    using DraveRen.Models;
    using DraveRen.Services;
    using DraveRen.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MagazziniPage : TabbedPage
    {
        /// <summary>
        /// The constructor sets exactly one of esterni and esterni_android, depending on the
        /// platform, and the print and export branches test them for null to reach the one in use.
        /// </summary>
        private StockPage esterni = null;
        private StockMobilePage esterni_android = null;
        /// <summary>
        /// The summary tab follows the same pattern: riep is set on non-Android platforms and
        /// riepmob on Android, never both.
        /// </summary>
        private RiepilogoPage riep = null;
        private RiepilogoMobilePage riepmob = null;
        public MagazziniPage()
        {
            InitializeComponent();

            if (!AppManager.Stock.IsLoaded)
            {
                AppManager.Stock.LoadItemsCommand.Execute(null);
            }
            if (!AppManager.Dipendenti.IsLoaded)
            {
                AppManager.Dipendenti.LoadItemsCommand.Execute(null);
            }
            if (AppManager.IsAdmin && AppManager.IsAdmin)
            {
                if (!AppManager.Articoli.IsLoaded)
                {
                    AppManager.Articoli.LoadItemsCommand.Execute(null);
                }
            }
            // The Riepilogo rows need the articles for technicians too.
            else if (!AppManager.Articoli.IsLoaded)
                AppManager.Articoli.LoadItemsCommand.Execute(null);

            // On Android the print button is removed from the toolbar, and the mobile variants of
            // the summary and stock pages are used.
            if (Device.RuntimePlatform == "Android")
            {
                ToolbarItems.Remove(print);
                riepmob = new RiepilogoMobilePage();
                riepmob.Title = "Riepilogo";
                Children.Add(riepmob);
            }
            else
            {
                riep = new RiepilogoPage();
                riep.Title = "Riepilogo";
                Children.Add(riep);
            }
            if (AppManager.IsAdmin)
            {
                if (Device.RuntimePlatform == "Android")
                {
                    // The admin stock tab is built with a null employee id, while technicians get
                    // a tab built with their own id.
                    esterni_android = new StockMobilePage(null);
                    esterni_android.Title = "Esterni";
                    Children.Add(esterni_android);
                }
                else
                {
                    esterni = new StockPage(null);
                    esterni.Title = "Esterni";
                    Children.Add(esterni);
                }
                // Only admins get this tab, and its exact title "Carico/Scarico" is what the
                // refresh branch matches on.
                BollePage bp = new BollePage();
                bp.Title = "Carico/Scarico";
                Children.Add(bp);
            }
            else
            {
                if (Device.RuntimePlatform == "Android")
                {
                    esterni_android = new StockMobilePage(AppManager.CurrentDipendente.Id);
                    esterni_android.Title = AppManager.CurrentDipendente.NomeCognome;
                    Children.Add(esterni_android);
                    // Technicians have no Nuovo button on this page.
                    ToolbarItems.Remove(nuovo);
                }
                else
                {
                    esterni = new StockPage(AppManager.CurrentDipendente.Id);
                    esterni.Title = AppManager.CurrentDipendente.NomeCognome;
                     Children.Add(esterni);
                    ToolbarItems.Remove(nuovo);

                }
            }

            


        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Tabs are told apart by their Title, so renaming a tab title changes which branch
            // these checks take; Stampa and Esporta tell the stock tab by its page type.
            var scheda = CurrentPage;
            // For non-admins Nuovo adds a delivery note through Bolle. For admins it adds a stock
            // item when the tab title is one of those listed or "Usato", and a delivery note
            // otherwise. Each branch returns so the later sender checks are skipped.
            if (sender == nuovo)
            {
                if (!AppManager.IsAdmin)
                {
                    AppManager.Bolle.AddItemCommand.Execute(null);
                }
                else 
                {
 
                    if (scheda.Title == "Magazzio" || scheda.Title == "Riepilogo")
                        AppManager.Stock.AddItemCommand.Execute(null);
                    else
                    if (scheda.Title == "Usato")
                        AppManager.Stock.AddItemCommand.Execute(null);
                    else
                        AppManager.Bolle.AddItemCommand.Execute(null);
                }
                return;
            }
            // Refresh reloads delivery notes only on the "Carico/Scarico" tab, and reloads stock
            // on every other tab.
            if(sender == aggiorna)
            {
                if (scheda.Title == "Carico/Scarico")
                {
                    AppManager.Bolle.LoadItemsCommand.Execute(null);
                }
                else
                {
                    AppManager.Stock.LoadItemsCommand.Execute(null);
                }
                return;
            }
            // On a StockPage tab, print calls Stampa on whichever stock page was built. On any
            // other tab it forwards a click to the summary page's own handler, passing that page
            // itself as the sender.
            if (sender == print)
            {
                if (scheda is StockPage)
                {
                    if (esterni != null)
                         esterni.Stampa();
                    else
                    if (esterni_android != null)
                        esterni_android.Stampa();
                }
                else
                {
                    if (riep != null)
                        riep.ToolbarItem_Clicked(riep, new EventArgs());
                    else
                    if (riepmob != null)
                        riepmob.ToolbarItem_Clicked(riepmob, new EventArgs());
                }
                return;
            }
            if (sender == esporta)
            {

                // On a tab other than the stock one, export is forwarded only to the desktop
                // summary page; on Android nothing happens.
                if (scheda is StockPage)
                {
                    if (esterni != null)
                        esterni.EsportaCSV();
                    else
                    if (esterni_android != null)
                        esterni_android.EsportaCSV();
                }
                else
                if (riep != null)
                    riep.ToolbarItem_Clicked(riep.esporta, new EventArgs());

            }
            else
            {
                var customFileType = new FilePickerFileType(
                                                new Dictionary<DevicePlatform, IEnumerable<string>>
                                                {
                                                    { DevicePlatform.iOS, new[] { "txt" } },
                                                    { DevicePlatform.Android, new[] { "txt" } },
                                                    { DevicePlatform.UWP, new[] { ".txt", ".txt"} },
                                                });

                var file = await FilePicker.PickAsync(new PickOptions
                {
                    FileTypes = customFileType,
                    PickerTitle = "File ordine da importare"
                });
 
                // If the picker is cancelled, the result is null and nothing else happens.
                if (file == null)
                    return;

                // The supplier is the first one whose upper-cased name contains a fixed string, or
                // else the first supplier in the list. With no suppliers both values stay empty.
                // They are stamped only on articles that the import creates.
                string idForni = "";
                string Forni = "";
                if(AppManager.Fornitori.Items.Count > 0)
                {
                    Fornitore forni = AppManager.Fornitori.Items.FirstOrDefault(o => o.Nome.ToUpper().Contains("IMMERGAS"));
                    if (forni == null)
                    {
                        idForni = AppManager.Fornitori.Items[0].Id;
                        Forni = AppManager.Fornitori.Items[0].Nome;
                    }
                    else
                    {
                        idForni = forni.Id;
                        Forni = forni.Nome;
                    }
                }
                IsBusy=true;
                bool almenouno = false;
                DateTime oggi = DateTime.Now;
                // One id and one timestamp are shared by every order line from this file, so the
                // lines can be selected back by IdOrdine once the import ends.
                string id = Guid.NewGuid().ToString();
                Stream stream = await file.OpenReadAsync();
                using (StreamReader reader = new StreamReader(stream))
                {
                    if (reader != null)
                    {
                        while (!reader.EndOfStream)
                        {
                            string linea = await reader.ReadLineAsync();
                            // Only "RCFO" records are read. Fields are fixed-width: code at 82 (15
                            // chars), description at 97 (50), quantity at 153 (8). A shorter line
                            // (trailing spaces trimmed) is padded back to 161.
                            if (linea.StartsWith("RCFO"))
                            {
                                linea = linea.PadRight(161);
                                string code = linea.Substring(82,15)?.Trim() ?? "";
                                // Articles are matched on their exact trimmed code. If none
                                // matches, a new article is built from the description field and
                                // the chosen supplier, and it is saved before any order line
                                // refers to it.
                                Articolo arti = AppManager.Articoli.Items.FirstOrDefault(o => o.Codice == code);
                                if (arti == null)
                                {
                                    arti = new Articolo
                                    {
                                        Id = Guid.NewGuid().ToString(),
                                        Descrizione = linea.Substring(97, 50)?.Trim() ?? "",
                                        Fornitore = Forni,
                                        Idfornitore = idForni,
                                        Codice = code
                                    };
                                    await AppManager.Articoli.OperationAdd(arti);
                                }
                                if (arti != null)
                                {
                                    // The quantity field is trimmed and parsed as an integer. For
                                    // example "      12" becomes 12 and adds a line, while a
                                    // blank, non-numeric or zero value leaves quanto at 0 and the
                                    // record is skipped. An article created just above still stays
                                    // saved in that case.
                                    string quantostr = linea.Substring(153, 8)?.Trim() ?? "0";
                                    int quanto = 0;
                                    int.TryParse(quantostr, out quanto);
                                    if (quanto > 0)
                                    {
                                        // The order line copies the article's fields and is placed
                                        // at AppManager.GUI_MAGAZZINO, with Nuovo set and both
                                        // Quanto and Ordinare equal to the file quantity.
                                        Ordine stock = new Ordine
                                        {
                                            Codice = arti.Codice,
                                            Nome = arti.Nome,
                                            Descrizione = arti.Descrizione,
                                            Ean = arti.Ean,
                                            Id = Guid.NewGuid().ToString(),
                                            Note = arti.Note,
                                            Posizione = AppManager.GUI_MAGAZZINO,
                                            Quanto = quanto,
                                            Prezzo = arti.Prezzo,
                                            Scaffale = arti.Scaffale,
                                            ScaffaleUsato = arti.ScaffaleUsato,
                                            Scorta = arti.Scorta,
                                            Nuovo = true,
                                            Idfornitore = arti.Idfornitore,
                                            Fornitore = arti.Fornitore,
                                            IdOrdine=id,
                                            Data = oggi,
                                            Ordinare=quanto

                                        };
                                        almenouno=true;
                                        await AppManager.Ordini.OperationAdd(stock);
                                    }
                                }
                            }
                            
                        }
                        
                    }
                }
                IsBusy = false;
                if (almenouno)
                {
                    // Dati receives a deferred LINQ query, so it is evaluated against Ordini.Items
                    // whenever ScaricaOrdinePage enumerates it.
                    ScaricaOrdinePage.Dati = AppManager.Ordini.Items.Where(o => o.IdOrdine == id);
                    await Shell.Current.GoToAsync(nameof(ScaricaOrdinePage));
                    // After navigation, the current tab is refreshed only if it is a StockPage
                    // titled "Magazzino".
                    var schedaStock = CurrentPage as StockPage;
                    if(schedaStock!=null && schedaStock.Title == "Magazzino")
                        schedaStock.Aggiorna();
                }
                else
                    await Shell.Current.DisplayAlert("Importa Ordine", "L'ordine non contiene dati importabili", "OK");

            }
        }
    }
}

/*
 * Imports a supplier order from a picked text file into the shared order view model, and deletes
 * the order entries of a chosen delivery note. The constructor takes the shared model and starts
 * loading articles, and OnAppearing binds the model to the page. The import reads the file line by
 * line and matches each code against the loaded articles. It adds one order entry for each line
 * with a positive quantity, giving all of them one order id and one timestamp. It then opens
 * either the article import page, passing new articles through static properties, or the unload
 * page filtered to this order.
 */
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

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdiniPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor. Imports add entries to it and the delete button removes
        /// them.
        /// </summary>
        OrdiniViewModel _viewModel;

        public OrdiniPage()
        {
            InitializeComponent();

            // Taken from AppManager, so entries added here show wherever AppManager.Ordini is
            // used.
            _viewModel = AppManager.Ordini;            
            // The import looks codes up in the articles, which nothing else loads.
            if (!AppManager.Articoli.IsLoaded)
                AppManager.Articoli.LoadItemsCommand.Execute(null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Assigning BindingContext again would rebind every binding, so it is set only when it
            // differs.
            if (BindingContext != _viewModel)
                BindingContext = _viewModel;
        }
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {

            // Only text files are offered. The UWP entries carry the leading dot and the others do
            // not.
            var customFileType = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                    {
                        { DevicePlatform.iOS, new[] {"txt" } },
                        { DevicePlatform.Android, new[] {"txt" } },
                        { DevicePlatform.UWP, new[] {".txt", ".txt" } },
                    });

            var file = await FilePicker.PickAsync(new PickOptions()
            {
                FileTypes = customFileType,
                PickerTitle = "File ordine da importare"
            });
            // The picker returns null when the user cancels, and then nothing is imported.
            if (file == null)
            {
                return;
            }
            // The supplier stamped on articles created from RCFO lines. Both strings stay empty
            // when no suppliers are loaded.
            string idForni = "";
            string Forni = "";
            if(AppManager.Fornitori.Items.Count > 0)
            {
                // The match uppercases the name and searches for a fixed text. If no supplier
                // matches, the first supplier in the list is used.
                var forni = AppManager.Fornitori.Items.FirstOrDefault(o => o.Nome.ToUpper().Contains("IMMERGAS"));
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

            IsBusy = true;
            bool almenouno = false;
            DateTime oggi = DateTime.Now;
            // One id shared by every entry from this file. The unload page later uses it to select
            // them.
            string id = Guid.NewGuid().ToString();
            using (var stream = await file.OpenReadAsync())
            using (var reader = new StreamReader(stream))
            {
                if (reader != null)
                    {
                    // Nuovi holds codes not found among the loaded articles. Their entries go into
                    // NuoviStocks and are not added to the view model here, but handed to the
                    // article import page.
                    List<Articolo> Nuovi = new List<Articolo>();
                    List<Ordine> NuoviStocks = new List<Ordine>();
                    while (!reader.EndOfStream)
                    {
                            var linea = await reader.ReadLineAsync();
                            // Two line formats are accepted. An "RCFO" record has fixed columns:
                            // code at 82–96, description at 97–146 and quantity at 153–160. A
                            // shorter line (trailing spaces trimmed) is padded back to 161.
                            if (linea.StartsWith("RCFO"))
                            {                            
                                linea = linea.PadRight(161);
                                // Characters 82–96. Padding to 161 keeps all three Substring calls
                                // in range.
                                string code = linea.Substring(82, 15)?.Trim() ?? "";
                                // A code already met earlier in this file reuses that new item.
                                var arti = AppManager.Articoli.Items.FirstOrDefault(o => o.Codice == code) ?? Nuovi.FirstOrDefault(o => o.Codice == code);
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
                                    Nuovi.Add(arti);
                                }
                                // Characters 153–160, for example "00000012" gives 12. When
                                // TryParse fails, quanto stays 0 and the line is skipped. An
                                // article created above still stays in Nuovi even without an
                                // entry.
                                string quantostr = linea.Substring(153, 8)?.Trim() ?? "0";
                                int quanto = 0;
                                int.TryParse(quantostr, out quanto);

                                if(quanto > 0)
                                {
                                    var stock = new Ordine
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
                                        IdOrdine = id,
                                        Data = oggi
                                    };
                                    almenouno = true;
                                    // Entries for existing articles are added to the view model at
                                    // once. Entries for new articles wait until the articles
                                    // themselves are saved.
                                    if (Nuovi.Contains(arti))
                                        NuoviStocks.Add(stock);
                                    else
                                        await _viewModel.OperationAdd(stock);
                                }
                            }
                            else if(linea.Length == 35)
                            {
                                // In a 35-character line the code is characters 0–19 and the
                                // quantity is 20–34. An unknown code is skipped here; no article
                                // is created for it.
                                string code = linea.Substring(0, 20)?.Trim() ?? "";
                                var arti = AppManager.Articoli.Items.FirstOrDefault(o => o.Codice == code);
                                if (arti != null)
                                {
                                    string quantostr = linea.Substring(20, 15)?.Trim() ?? "0";
                                    int quanto = 0;
                                    int.TryParse(quantostr, out quanto);

                                    if (quanto > 0)
                                    {
                                        var stock = new Ordine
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
                                            IdOrdine = id,
                                            Data = oggi
                                        };
                                        almenouno = true;
                                        await _viewModel.OperationAdd(stock);
                                    }
                                }
                            }
                    }
                    // Reset only after the whole file has been read.
                    IsBusy = false;
                    if (almenouno)
                    {
                        // When new articles exist, only the import page opens. Entries already
                        // added for known articles stay in the view model.
                        if(Nuovi.Count > 0)
                        {
                            ImportaArticoliPage.Articoli = Nuovi;
                            ImportaArticoliPage.Stocks = NuoviStocks;
                            await Shell.Current.GoToAsync(nameof(ImportaArticoliPage));
                        }
                        else
                        {
                            // Where is deferred, so the filter on this import's id runs when the
                            // unload page enumerates it.
                            ScaricaOrdinePage.Dati = _viewModel.Items.Where(o => o.IdOrdine == id);
                            await Shell.Current.GoToAsync(nameof(ScaricaOrdinePage));
                        }
                        
                    }
                    else
                        await Shell.Current.DisplayAlert("Importa Ordine", "L'ordine non contiene dati importabili", "OK");
                }
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            var but = sender as Button;
            // The button's BindingContext is the delivery-note row. Any other context leaves
            // nothing to delete.
            var bolla = but.BindingContext as Bolla;
            if (bolla == null)
                return;
            var ok = await DisplayAlert("Eliminazione", $"Eliminare l'oggetto selezionato?", "Elimina", "Annulla");
            if (ok)
            {
                foreach (var sto in bolla.Stocks)
                {
                    // Only Ordine members of Stocks are deleted; other stock types are passed
                    // over.
                    if (!(sto is Ordine ordi)) continue;
                    await _viewModel.OperationDelete(ordi);
                }
            }
        }
    }
}

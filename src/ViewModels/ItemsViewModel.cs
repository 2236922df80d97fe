/*
 * Builds the registry menu and acts on the chosen entry. Most entries open their own Shell page.
 * Two admin-only entries read a semicolon-separated CSV that the user picks and write articles and
 * stock through the lists held by AppManager. ExecuteLoadItemsCommand fills Items, and
 * OnItemSelected dispatches on the chosen Item's Id. The article import loads the article,
 * supplier and stock lists first when they are empty, then adds or edits each row's article and
 * its warehouse stock. The price-list update asks for column positions through
 * ShowColumnMappingDialog, then edits prices and descriptions of existing articles and their stock
 * records.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.IO;
using Console = System.Console;
using DraveRen.Models;
using DraveRen.Services;
using Xamarin.Essentials;
using DraveRen.Views;
using CsvHelper;
using System.Globalization;
using CsvHelper.Configuration;
using System.Text;
using System.Reflection;


namespace DraveRen.ViewModels
{
    /// <summary>
    /// Menu of registry sections held as Item entries; the Id strings set in
    /// ExecuteLoadItemsCommand are the keys that OnItemSelected compares against.
    /// </summary>
    public class ItemsViewModel : BaseViewModel<Item>
    {
        /// <summary>
        /// Builds a modal page with three column pickers and waits until Confirm or Cancel
        /// completes the task; Cancel, or closing the page otherwise, yields null, which the
        /// caller treats as an abort.
        /// </summary>
        private async Task<ColumnMapping> ShowColumnMappingDialog(string[] headers)
        {
            var mappingPage = new ContentPage();
            var stack = new StackLayout { Padding = 20 };

            // Intestazione
            stack.Children.Add(new Label
            {
                Text = "Seleziona le colonne corrispondenti:",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold
            });

            // Picker per Codice
            stack.Children.Add(new Label { Text = "Codice:", Margin = new Thickness(0, 20, 0, 5) });
            // All three pickers show the same header list, so each SelectedIndex is a zero-based
            // column position that matches the split of the data rows in the update branch;
            // nothing stops the same column from being chosen for more than one field.
            var codicePicker = new Picker { ItemsSource = headers.ToList(), Title = "Seleziona colonna codice" };
            stack.Children.Add(codicePicker);

            // Picker per Descrizione
            stack.Children.Add(new Label { Text = "Descrizione:", Margin = new Thickness(0, 10, 0, 5) });
            var descrizionePicker = new Picker { ItemsSource = headers.ToList(), Title = "Seleziona colonna descrizione" };
            stack.Children.Add(descrizionePicker);

            // Picker per Prezzo
            stack.Children.Add(new Label { Text = "Prezzo:", Margin = new Thickness(0, 10, 0, 5) });
            var prezzoPicker = new Picker { ItemsSource = headers.ToList(), Title = "Seleziona colonna prezzo" };
            stack.Children.Add(prezzoPicker);

            // Pulsanti
            var confirmBtn = new Button { Text = "Conferma", Margin = new Thickness(0, 20, 0, 0) };
            var cancelBtn = new Button { Text = "Annulla" };
            stack.Children.Add(confirmBtn);
            stack.Children.Add(cancelBtn);

            mappingPage.Content = stack;

            // Gestione eventi
            ColumnMapping result = null;
            // TrySetResult lets whichever of Confirm, Cancel or Disappearing fires first decide
            // the outcome; any later call, such as Disappearing firing after a pop, changes
            // nothing.
            var tcs = new TaskCompletionSource<ColumnMapping>();

            confirmBtn.Clicked += (s, e) =>
            {
                // If any picker is still unset (SelectedIndex -1), the alert is shown and the page
                // stays open, so the task stays pending.
                if (codicePicker.SelectedIndex >= 0 &&
                    descrizionePicker.SelectedIndex >= 0 &&
                    prezzoPicker.SelectedIndex >= 0)
                {
                    result = new ColumnMapping
                    {
                        CodiceIndex = codicePicker.SelectedIndex,
                        DescrizioneIndex = descrizionePicker.SelectedIndex,
                        PrezzoIndex = prezzoPicker.SelectedIndex
                    };
                    // result is assigned before the pop, so if Disappearing runs first it still
                    // completes the task with the mapping rather than null.
                    App.Current.MainPage.Navigation.PopModalAsync();
                    tcs.TrySetResult(result);
                }
                else
                {
                    Shell.Current.DisplayAlert("Errore", "Seleziona tutte le colonne", "OK");
                }
            };

            cancelBtn.Clicked += (s, e) =>
            {
                App.Current.MainPage.Navigation.PopModalAsync();
                tcs.TrySetResult(null);
            };
            mappingPage.Disappearing += (s, e) => tcs.TrySetResult(result);

            // Mostra pagina
            await App.Current.MainPage.Navigation.PushModalAsync(mappingPage);
            // Awaiting the task rather than the push keeps the caller suspended until the user
            // leaves the page.
            return await tcs.Task;
        }


        /// <summary>
        /// Asks for one CSV header per field through a sequence of action sheets and returns a
        /// dictionary from property name to header name, the shape that DynamicArticoloMap's
        /// constructor takes; a field answered with "Salta" gets no entry.
        /// </summary>
        private async Task<Dictionary<string, string>> GetColumnMappingAsync(string[] csvHeaders)
        {
            var mapping = new Dictionary<string, string>();
            // Ean is asked as well, so the dictionary holds up to four entries, e.g. {"Codice":
            // "COD", "Prezzo": "PREZZO"} when Descrizione and Ean are skipped.
            string[] properties = { "Codice", "Descrizione", "Prezzo","Ean"};

            foreach (var prop in properties)
            {
                var result = await App.Current.MainPage.DisplayActionSheet(
                    $"Colonna per {prop}:",
                    "Salta",
                    null,
                    csvHeaders);

                if (result != "Salta")
                    mapping[prop] = result;
            }

            return mapping;
        }


        /// <summary>
        /// CsvHelper map for Articolo built at run time from property-name to header-name pairs;
        /// properties without a pair are not mapped.
        /// </summary>
        public class DynamicArticoloMap : ClassMap<Articolo>
        {
            public DynamicArticoloMap(Dictionary<string, string> columnMappings)
            {
                var type = typeof(Articolo);

                // Mappatura delle proprietà per le quali è stata fornita una corrispondenza
                foreach (var mapping in columnMappings)
                {
                    // The key is looked up as a public Articolo property by exact name; a key that
                    // matches no property is ignored rather than raising an error.
                    var modelProperty = type.GetProperty(mapping.Key);
                    if (modelProperty != null)
                    {
                        // Usa base.Map invece di Map
                        base.Map(type, modelProperty)
                            .Name(mapping.Value); // Associa al campo CSV specifico
                    }
                }
            }
        }



        public ItemsViewModel()
        {
            Title = "Anagrafiche";            
        }

        /// <summary>
        /// Rebuilds the menu from scratch on each call, so repeated loads don't duplicate entries.
        /// A non-admin gets two entries (Articoli, Attrezzi) and an admin gets seven, with Articoli
        /// always first and Attrezzi always last.
        /// </summary>
        protected internal override async Task ExecuteLoadItemsCommand()
        {
            IsBusy = true;

            try
            {
                Items.Clear();

                Items.Add(new Item { Id = "anag_art", Nome = "Articoli", Descrizione = "Anagrafica degli articoli." });

                if (AppManager.IsAdmin)
                {
                    Items.Add(new Item { Id = "import_art", Nome = "Importa Articoli", Descrizione = "Importazione da csv degli articoli." });
                    Items.Add(new Item { Id = "update_art", Nome = "Aggiornamento Listino", Descrizione = "Aggiornamento dei prezzi da csv." });                    
                    Items.Add(new Item { Id = "anag_dip", Nome = "Tecnici", Descrizione = "Anagrafica dei dipendenti." });
                    Items.Add(new Item { Id = "anag_forni", Nome = "Fornitori", Descrizione = "Anagrafica dei fornitori." });
                    Items.Add(new Item { Id = "anag_mezzi", Nome = "Mezzi", Descrizione = "Anagrafica dei mezzi." });
                }
                Items.Add(new Item { Id = "anag_att", Nome = "Attrezzi", Descrizione = "Anagrafica degli attrezzi." });
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Compares the Id with each known key in turn; Ids matched by no branch fall through to
        /// ItemDetailPage with the Id as the ItemId query parameter.
        /// </summary>
        protected override async void OnItemSelected(Item item)
        {
            if (item == null)
                return;
            // One CSV file filter per platform, shared by every file picker below.
            var customFileType = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
            {
                    { DevicePlatform.iOS, new[] { "csv" } }, // UTType values
                    { DevicePlatform.Android, new[] { "csv" } }, // MIME type
                    { DevicePlatform.UWP, new[] { ".csv", ".csv" } }
            });

            if (item.Id == "import_dip")
            {
                var file = await FilePicker.PickAsync(new PickOptions
                {
                    FileTypes = customFileType,
                    PickerTitle = "File dipendenti da importare",
                });
                if (file == null) return;
                var stream = await file.OpenReadAsync();
                using (var reader = new StreamReader(stream))
                {
                    if (reader != null)
                    {
                        using (var csvReader = new CsvHelper.CsvReader(reader, CultureInfo.CurrentCulture, false))
                        {
                            while (csvReader.Read())
                            {
                            }
                        }
                    }
                }
            }
            else if (item.Id == "import_art")
            {
                // The loads are awaited, so the lookups below run against the loaded lists.
                if (AppManager.Articoli.Items.Count == 0)
                {
                    await AppManager.Articoli.ExecuteLoadItemsCommand();
                }

                if (AppManager.Fornitori.Items.Count == 0)
                {
                    await AppManager.Fornitori.ExecuteLoadItemsCommand();
                }
                if (AppManager.Stock.Items.Count == 0)
                {
                    await AppManager.Stock.ExecuteLoadItemsCommand();
                }

                var file = await FilePicker.PickAsync(new PickOptions
                {
                    FileTypes = customFileType,
                    PickerTitle = "File articoli da importare",
                });


                // Cancelling the picker returns before IsBusy is raised, so the busy flag is only
                // set while a file is being processed.
                if (file == null) return;
                IsBusy = true;
                List<Articolo> NewArticoli = new List<Articolo>();
                try
                {
                    var stream = await file.OpenReadAsync();
                    using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
                    {
                        if (reader != null)
                        {
                            // MissingFieldFound = null lets rows lacking a mapped field be read
                            // instead of throwing; fields are split on ';' and the stream is
                            // decoded as Windows-1252.
                            var config = new CsvConfiguration(System.Globalization.CultureInfo.CurrentUICulture)
                            {
                                MissingFieldFound = null,
                                Delimiter = ";", // Set the CSV delimiter
                                Encoding = Encoding.GetEncoding(1252)
                            };
                            int fatti = 0;
                            using (var csvReader = new CsvHelper.CsvReader(reader, config))
                            {
                                // Registra la mappa personalizzata
                                csvReader.Context.RegisterClassMap<ArticoloMap>();

                                // GetRecords yields records lazily as the loop advances. A bad row
                                // therefore throws in the middle of the import, and rows before it
                                // have already been saved.
                                var artis = csvReader.GetRecords<Articolo>();
                                int forni = 0;
                                foreach (var articolo in artis)
                                {
                                    fatti++;
                                    Debug.WriteLine(fatti);
                                    // Rows with zero quantity are dropped entirely: they neither
                                    // create nor edit an article.
                                    if (articolo.Quanto == 0) continue;
                                    // A row without a code throws here; the catch below shows the
                                    // message and the remaining rows are not processed.
                                    articolo.Codice = articolo.Codice.Trim();
                                    // Matching uses ordinal, case-sensitive equality of the
                                    // trimmed file code with each stored Codice.
                                    Articolo anagrafica = AppManager.Articoli.Items.FirstOrDefault(o => o.Codice == articolo.Codice);
                                    if (anagrafica == null)
                                    {
                                        articolo.Id = Guid.NewGuid().ToString();
                                        anagrafica = articolo;
                                        // New items always take the supplier at index 0, since forni
                                        // is never changed; with no suppliers they get none.
                                        anagrafica.Idfornitore = AppManager.Fornitori.Items.ElementAtOrDefault(forni)?.Id;
                                        anagrafica.Fornitore = AppManager.Fornitori.Items.ElementAtOrDefault(forni)?.Nome;
                                        // A new article is its own correlated code, and the file
                                        // row object itself becomes the stored article.
                                        anagrafica.CodiceCorrelato = anagrafica.Codice;
                                        await AppManager.Articoli.OperationAdd(anagrafica);
                                    }
                                    else
                                    {
                                        // For an existing article only non-empty strings and a
                                        // positive price overwrite stored values, while Scorta and
                                        // Quanto are always replaced, even with a zero Scorta from
                                        // the file.
                                        if (!string.IsNullOrEmpty(articolo.Descrizione)) anagrafica.Descrizione = articolo.Descrizione;

                                        if (!string.IsNullOrEmpty(articolo.Ean)) anagrafica.Ean = articolo.Ean;
                                        if (!string.IsNullOrEmpty(articolo.Note)) anagrafica.Note = articolo.Note;
                                        if (!string.IsNullOrEmpty(articolo.Scaffale)) anagrafica.Scaffale = articolo.Scaffale;
                                        if (!string.IsNullOrEmpty(articolo.ScaffaleUsato)) anagrafica.ScaffaleUsato = articolo.ScaffaleUsato;
                                        if (articolo.Prezzo > 0.0m) anagrafica.Prezzo = articolo.Prezzo;
                                        anagrafica.Scorta = articolo.Scorta;
                                        anagrafica.Quanto = articolo.Quanto;
                                        articolo.Id = anagrafica.Id;
                                        await AppManager.Articoli.OperationEdit(anagrafica);
                                    }


                                    // Only positive quantities reach the stock; the zero case was
                                    // already skipped above, so this filters out negative values.
                                    if (anagrafica.Quanto > 0)
                                    {
                                        //cerchiamo nello store addetto
                                        var stock = AppManager.Stock.Items.FirstOrDefault(o => o.Codice == anagrafica.Codice && o.Posizione == AppManager.GUI_MAGAZZINO);
                                        // Only the record at the GUI_MAGAZZINO position is looked
                                        // for. When none exists, a new one is built from the
                                        // article with Nuovo = true, and that flag is what tells
                                        // add from edit below.
                                        if (stock == null) stock = new Stock
                                        {
                                            Codice = anagrafica.Codice,
                                            CodiceCorrelato = anagrafica.CodiceCorrelato,
                                            Nome = anagrafica.Nome,
                                            Descrizione = anagrafica.Descrizione,
                                            Ean = anagrafica.Ean,
                                            Id = Guid.NewGuid().ToString(),
                                            Note = anagrafica.Note,
                                            Posizione = AppManager.GUI_MAGAZZINO,
                                            Quanto = anagrafica.Quanto,
                                            Prezzo = anagrafica.Prezzo,
                                            Scaffale = anagrafica.Scaffale,
                                            ScaffaleUsato = anagrafica.ScaffaleUsato,
                                            Scorta = anagrafica.Scorta,
                                            Nuovo = true,
                                            Idfornitore = anagrafica.Idfornitore,
                                            Fornitore = anagrafica.Fornitore,
                                            Alert_15 = anagrafica.Alert_15
                                        };
                                        // Nuovo is cleared before OperationAdd, so the record is
                                        // stored as not new.
                                        if (stock.Nuovo)
                                        {
                                            stock.Nuovo = false;
                                            await AppManager.Stock.OperationAdd(stock);
                                        }
                                        else
                                        {
                                            // An existing stock quantity is replaced by the
                                            // imported quantity, not added to it, e.g. 5 in stock
                                            // and 3 in the file leaves 3.
                                            stock.Quanto = anagrafica.Quanto;
                                            await AppManager.Stock.OperationEdit(stock);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Showing the error and returning skips the completion message; the finally
                    // block still resets IsBusy.
                    await Shell.Current.DisplayAlert("Errore", ex.Message, "OK");
                    return;
                }
                finally
                {
                    IsBusy = false;
                }
                // A non-empty list is handed to ImportaArticoliPage through its static properties,
                // with Stocks cleared, before navigating; otherwise only the completion alert is
                // shown.
                if (NewArticoli.Count > 0)
                {
                    ImportaArticoliPage.Articoli = NewArticoli;
                    ImportaArticoliPage.Stocks = null;
                    await Shell.Current.GoToAsync(nameof(ImportaArticoliPage));
                }
                else await Shell.Current.DisplayAlert("Importa dati", "Importazione completata", "OK");
            }
            else if (item.Id == "update_art")
            {
                // Carica i dati esistenti se necessario
                if (AppManager.Articoli.Items.Count == 0)
                {
                    await AppManager.Articoli.ExecuteLoadItemsCommand();
                }

                if (AppManager.Fornitori.Items.Count == 0)
                {
                    await AppManager.Fornitori.ExecuteLoadItemsCommand();
                }

                if (AppManager.Stock.Items.Count == 0)
                {
                    await AppManager.Stock.ExecuteLoadItemsCommand();
                }

                var file = await FilePicker.PickAsync(new PickOptions
                {
                    FileTypes = customFileType,
                    PickerTitle = "File listino",
                });

                if (file == null) return;
                // From here every exit from the try, including the early returns for an empty file
                // or a cancelled mapping, passes through the finally that resets IsBusy.
                IsBusy = true;

                try
                {
                    var stream = await file.OpenReadAsync();
                    using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
                    {
                        // Leggi l'intestazione
                        string headerLine = await reader.ReadLineAsync();
                        // Only the first line is taken as the header; an empty first line ends the
                        // run with an alert.
                        if (string.IsNullOrEmpty(headerLine))
                        {
                            await Shell.Current.DisplayAlert("Errore", "File vuoto", "OK");
                            return;
                        }

                        // Ottieni l'intestazione dal file CSV
                        var headers = headerLine.Split(';');

                        // Mostra la finestra di dialogo per il mapping delle colonne
                        var columnMapping = await ShowColumnMappingDialog(headers);
                        // A cancelled mapping returns without any message, and no row has been
                        // read yet.
                        if (columnMapping == null) return;
                        int fatti = 0;
                        // Elabora il file riga per riga
                        string line;
                        // Reading continues on the same reader after the header, so the header
                        // line is never treated as data.
                        while ((line = await reader.ReadLineAsync()) != null)
                        {
                            if (string.IsNullOrWhiteSpace(line)) continue;

                            var values = line.Split(';');
                            // Rows too short for the highest mapped index are skipped, e.g. with
                            // indexes 0, 2 and 5 a row needs at least six values, so a row of five
                            // is ignored.
                            if (values.Length <= Math.Max(columnMapping.CodiceIndex, Math.Max(columnMapping.DescrizioneIndex, columnMapping.PrezzoIndex))) continue;

                            // Estrai i valori usando l'indice della colonna
                            var codice = values[columnMapping.CodiceIndex].Trim().Replace("  ", " ").Replace("\"", "");
                            // The description only has quotes stripped. The code is also trimmed
                            // and has each pair of spaces collapsed once, so four spaces become
                            // two, and it must then equal a stored Codice exactly.
                            var descrizione = values[columnMapping.DescrizioneIndex].Trim().Replace("\"", "");
                            // With a comma the dots are thousands separators and are dropped ("1.234,50");
                            // else dots become commas, so "12.50" reads as 12,50. The price is read with a
                            // comma as decimal separator whatever the device's culture, and rows whose price
                            // still fails to parse are skipped without counting.
                            var prezzoStr = values[columnMapping.PrezzoIndex].Trim().Replace("\"", "");
                            prezzoStr = prezzoStr.Contains(",") ? prezzoStr.Replace(".", "") : prezzoStr.Replace(".", ",");

                            // Converti il prezzo
                            if (!decimal.TryParse(prezzoStr, NumberStyles.Number, new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "." }, out decimal prezzo)) continue;

                            // fatti counts every row with a parsable price, whether or not an
                            // article matches it.
                            fatti++;
                            Debug.WriteLine(fatti);

                            // Cerca l'articolo esistente
                            var articolo = AppManager.Articoli.Items.FirstOrDefault(o => o.Codice == codice);
                            // Codes that match no article are ignored, so this branch never
                            // creates articles.
                            if (articolo != null)
                            {
                                // needsUpdate keeps unchanged articles from being saved; only a
                                // different price or a filled-in missing description leads to any
                                // edit.
                                bool needsUpdate = false;

                                // Aggiorna il prezzo se diverso
                                if (articolo.Prezzo != prezzo)
                                {
                                    articolo.Prezzo = prezzo;
                                    needsUpdate = true;
                                }

                                // Aggiorna la descrizione se mancante
                                if (string.IsNullOrEmpty(articolo.Descrizione) && articolo.Descrizione != descrizione)
                                {
                                    // A stored description is never overwritten, e.g. a stored ""
                                    // with "Vite M6" in the file becomes "Vite M6", while a stored
                                    // "Vite" stays "Vite".
                                    articolo.Descrizione = descrizione;
                                    needsUpdate = true;
                                }

                                if (needsUpdate)
                                {
                                    await AppManager.Articoli.OperationEdit(articolo);

                                    // Aggiorna lo stock corrispondente
                                    var stocks = AppManager.Stock.Items.Where(o => o.Codice == codice);
                                    // Every stock record with this code, at any Posizione, gets
                                    // the article's current description and price; ToList takes a
                                    // snapshot so the loop doesn't enumerate Items while the edits
                                    // run.
                                    foreach (var stock in stocks.ToList()) // ToList per evitare problemi di modifica durante l'iterazione
                                    {
                                        stock.Descrizione = articolo.Descrizione;
                                        stock.Prezzo = articolo.Prezzo;
                                        await AppManager.Stock.OperationEdit(stock);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Gestisci l'errore
                    await Shell.Current.DisplayAlert("Errore", ex.Message, "OK");
                    // The completion alert below is reached only when the whole file was read
                    // without an exception.
                    return;
                }
                finally
                {
                    IsBusy = false;
                }

                // Mostra messaggio di completamento
                await Shell.Current.DisplayAlert("Aggiornamento catalogo", "Aggiornamento completato", "OK");
            }
            else if (item.Id == "anag_mezzi")
            {
                await Shell.Current.GoToAsync(nameof(MezziPage));

            } else if (item.Id == "anag_dip")
            {
                await Shell.Current.GoToAsync(nameof(DipendentiPage));

            }
            else if (item.Id == "anag_art")
            {
                await Shell.Current.GoToAsync(nameof(ArticoliPage));
            }
            else if (item.Id == "anag_att")
            {
                await Shell.Current.GoToAsync(nameof(AttrezziPage));
            }
            else if (item.Id == "anag_forni")
            {
                await Shell.Current.GoToAsync(nameof(FornitoriPage));
            }
            else
                await Shell.Current.GoToAsync($"{nameof(ItemDetailPage)}?ItemId={item.Id}");
        }
    }
}

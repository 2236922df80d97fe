/*
 * Tests the stock summary that opens as the first tab of MagazziniPage. It uses RiepilogoPage or
 * RiepilogoMobilePage depending on the platform passed to Harness.Start. Seed writes two
 * employees, two articles and five stock rows. Open seeds, restarts as the given user, waits for
 * the stock to settle and returns the page together with its live Items collection. Row, Tool and
 * Buttons find a summary row, a toolbar item by its exact text, and a row's "..." buttons. The
 * facts check totals, filtering, navigation, shelf edits, new rows, reload, printing and export,
 * in both the UI and the magazzino table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DraveRen.Models;
using DraveRen.Services;
using DraveRen.Views;
using Xamarin.Forms;
using Xunit;

namespace DraveRen.Tests
{
    public class RiepilogoTests
    {
        const string Mag = AppManager.GUI_MAGAZZINO, Usato = AppManager.GUI_USATO;

        // Articles A1, A2; A1: 10 in the warehouse, 3 used, 4 with Mario, 2 with Luigi; A2: 5 in the warehouse.
        static void Seed()
        {
            Harness.Start("admin", Harness.AdminPassword);
            Harness.Ui.Run(async () =>
            {
                await AppManager.Dipendenti.OperationAdd(new Dipendente { Id = "mario", Nome = "Mario", Utente = "mario", Password = "pw" });
                await AppManager.Dipendenti.OperationAdd(new Dipendente { Id = "luigi", Nome = "Luigi", Utente = "luigi", Password = "pw" });
                foreach (var c in new[] { "A1", "A2" })
                    await AppManager.Articoli.OperationAdd(new Articolo { Id = c, Codice = c, Descrizione = "Articolo " + c });
                // A1: 10 in the warehouse, 3 used, and 4 plus 2 held by the two technicians; A2: 5
                // in the warehouse.
                foreach (var (c, pos, q) in new[] { ("A1", Mag, 10), ("A1", Usato, 3), ("A1", "mario", 4), ("A1", "luigi", 2), ("A2", Mag, 5) })
                    await AppManager.Stock.OperationAdd(new Stock { Id = Guid.NewGuid().ToString(), Codice = c, Descrizione = "Articolo " + c, Posizione = pos, Quanto = q });
            });
        }

        // Seeds, starts as the user given and opens Magazzini; waits for the two Riepilogo rows.
        static (MagazziniPage, Page, IList<Stock>) Open(string login = "admin", string platform = "UWP")
        {
            Seed();
            // Restarts on the seeded data; technicians log in with "pw", and the platform picks
            // the layout.
            Harness.Start(login, login == "admin" ? Harness.AdminPassword : "pw", platform, keepData: true);
            // Home's tabs load the stock; a load still running when the test edits would bring back old rows.
            Harness.Ui.WaitFor(() => AppManager.Stock.IsLoaded);
            System.Threading.Thread.Sleep(1000);
            // Waits until the stock view model is no longer busy before going on.
            Harness.Ui.WaitFor(() => !AppManager.Stock.IsBusy);
            Harness.GoTo("//MagazziniPage");
            var mp = Harness.Shown<MagazziniPage>();
            // The first child of MagazziniPage is the summary; its class depends on the platform.
            var riep = Harness.Ui.Invoke(() => mp.Children[0]);
            // This is the live Items collection, so later reads see reloads and edits.
            var rows = Harness.Ui.Invoke(() => riep is RiepilogoPage r ? r.viewModel.Items : ((RiepilogoMobilePage)riep).viewModel.Items);
            Harness.Ui.WaitFor(() => rows.Count == 2 && AppManager.Stock.IsLoaded && AppManager.Articoli.IsLoaded);
            return (mp, riep, rows);
        }

        /// <summary>
        /// Returns null for a missing code, which is why the waits below use ?. on it.
        /// </summary>
        static Stock Row(IList<Stock> rows, string codice) => Harness.Ui.Invoke(() => rows.FirstOrDefault(o => o.Codice == codice));

        /// <summary>
        /// Matches the text exactly, including the leading space in names such as " Nuovo".
        /// </summary>
        static ToolbarItem Tool(Page page, string text) => Harness.Ui.Invoke(() => page.ToolbarItems.First(o => o.Text == text));

        // The "..." buttons of a row's cell, as the list shows it.
        static List<Button> Buttons(Page riep, Stock row) => Harness.All<Button>(Harness.Ui.Invoke(() =>
        {
            var list = riep.FindByName<ListView>("LottiListView");
            // Finds the realized cell at the row's index in ItemsSource, so only buttons of that
            // row are kept.
            return (Element)((ITemplatedItemsView<Cell>)list).TemplatedItems[list.ItemsSource.Cast<Stock>().ToList().IndexOf(row)];
        })).Where(o => o.Text == "...").ToList();

        [Theory, InlineData("UWP"), InlineData("Android")]
        public void RowsSumWarehouseExternalAndUsedPerCode(string platform)
        {
            var (_, _, rows) = Open("admin", platform);
            var a1 = Row(rows, "A1");
            // Pezzi is the warehouse's 10, Esterni is Mario's 4 plus Luigi's 2, and Usato is 3.
            Assert.Equal((10, 6, 3), (a1.Pezzi, a1.Esterni, a1.Usato));
            Assert.Equal(5, Row(rows, "A2").Pezzi);
        }

        [Theory, InlineData("UWP"), InlineData("Android")]
        public void SearchBarFiltersTheRows(string platform)
        {
            var (_, riep, rows) = Open("mario", platform);
            // Typing lower-case "a2" leaves only A2, so the filter ignores case.
            Harness.Ui.Invoke(() => riep.FindByName<SearchBar>("searchbar1").Text = "a2");
            Harness.Ui.WaitFor(() => rows.Count == 1 && rows[0].Codice == "A2");
        }

        [Theory, InlineData("UWP"), InlineData("Android")]
        public void AdminRowOpensTheArticle(string platform)
        {
            var (_, riep, rows) = Open("admin", platform);
            Harness.Ui.Invoke(() => riep.FindByName<ListView>("LottiListView").SelectedItem = rows.First(o => o.Codice == "A1"));
            var page = Harness.Shown<NewArticoloPage>();
            Assert.Equal("A1", Harness.Ui.Invoke(() => page.Item.Codice));
        }

        [Theory, InlineData("UWP"), InlineData("Android")]
        public void TechnicianRowListsTheTechniciansHoldingIt(string platform)
        {
            var (_, riep, rows) = Open("mario", platform);
            // For a technician the external count is enabled, and selecting the row lists who
            // holds the article.
            Assert.True(Row(rows, "A1").EsterniEnable);
            Harness.Ui.Invoke(() => riep.FindByName<ListView>("LottiListView").SelectedItem = rows.First(o => o.Codice == "A1"));
            var page = Harness.Shown<SelectDipeStockPage>();
            var held = Harness.Ui.Invoke(() => page.FindByName<CollectionView>("ItemsListView").ItemsSource.Cast<Stock>().Select(o => o.PosizioneConverter + " " + o.Pezzi).OrderBy(o => o).ToList());
            Assert.Equal(new[] { "Luigi 2", "Mario 4" }, held);
        }

        [Fact]
        public void ShelfButtonsSaveTheShelvesOnTheStockRows()
        {
            var (_, riep, rows) = Open();
            // Each tuple gives a button and an entry index; clicking buttons[button + 1] means (1,
            // 1, "U1") uses the third "..." button and the second entry of the box.
            foreach (var (button, entry, shelf) in new[] { (1, 1, "U1"), (0, 0, "E1") }) // Usato, then Esterni
            {
                Harness.Click(Buttons(riep, Row(rows, "A1"))[button + 1]);
                var box = Harness.Shown<ChangeBox>();
                Harness.Ui.Invoke(() => Harness.All<Entry>(box)[entry].Text = shelf);
                Harness.Click(Harness.All<Button>(box).First(o => o.Text == "Conferma"));
                // After the first pass only Usato is set; after the second pass both shelves are
                // set.
                Harness.Ui.WaitFor(() => Row(rows, "A1")?.ScaffaleEsterni == (shelf == "E1" ? "E1" : null) && Row(rows, "A1").ScaffaleUsato == "U1");
            }
            var json = Harness.Query("SELECT Json FROM magazzino WHERE Codice='A1'").Cast<string>().ToList();
            // All four A1 rows carry both shelves.
            Assert.Equal(4, json.Count(o => o.Contains("\"ScaffaleUsato\":\"U1\"") && o.Contains("\"ScaffaleEsterni\":\"E1\"")));
        }

        [Fact]
        public void MobileShelfButtonSavesBothShelves()
        {
            var (_, riep, rows) = Open("admin", "Android");
            // On Android the second "..." button opens one box that edits both shelves together.
            Harness.Click(Buttons(riep, Row(rows, "A1"))[1]);
            var box = Harness.Shown<ChangeBox>();
            Harness.Ui.Invoke(() => { Harness.All<Entry>(box)[0].Text = "E2"; Harness.All<Entry>(box)[1].Text = "U2"; return true; });
            Harness.Click(Harness.All<Button>(box).First(o => o.Text == "Conferma"));
            Harness.Ui.WaitFor(() => Row(rows, "A1")?.ScaffaleEsterni == "E2" && Row(rows, "A1").ScaffaleUsato == "U2");
            Assert.Equal(4, Harness.Query("SELECT Json FROM magazzino WHERE Codice='A1'").Cast<string>().Count(o => o.Contains("\"ScaffaleEsterni\":\"E2\"")));
        }

        [Fact]
        public void NuovoOnRiepilogoSavesAStockRow()
        {
            var (mp, _, rows) = Open();
            Harness.Tap(Tool(mp, " Nuovo"));
            var page = Harness.Shown<NewStockPage>();
            Harness.Ui.Invoke(() =>
            {
                page.FindByName<Entry>("codice").Text = "A2";
                page.FindByName<Picker>("posizione").SelectedIndex = 1; // Usato
                page.FindByName<Entry>("quanto").Text = "7";
                return true;
            });
            Harness.Tap(Tool(page, " Salva"));
            Harness.Shown<MagazziniPage>();
            // Exactly one A2 row at the used position holds Quanto 7, and the summary then shows
            // Usato 7.
            Assert.Contains("\"Quanto\":7", (string)Harness.Query($"SELECT Json FROM magazzino WHERE Codice='A2' AND Posizione='{Usato}'").Single());
            Harness.Ui.WaitFor(() => Row(rows, "A2")?.Usato == 7);
        }

        [Fact]
        public void NewStockPageRefusesAnUnknownCode()
        {
            var (mp, _, _) = Open();
            Harness.Tap(Tool(mp, " Nuovo"));
            var page = Harness.Shown<NewStockPage>();
            Harness.Ui.Invoke(() => { page.FindByName<Entry>("codice").Text = "ZZ"; page.FindByName<Entry>("quanto").Text = "1"; return true; });
            Harness.Tap(Tool(page, " Salva"));
            Harness.SawDialog("Inserire il codice di un articolo esistente");
            // The refused save wrote no row.
            Assert.Empty(Harness.Query("SELECT Json FROM magazzino WHERE Codice='ZZ'"));
        }

        [Fact]
        public void AggiornaReloadsTheStock()
        {
            var (mp, _, rows) = Open();
            // Changes A2 from 5 to 8 behind the app's back; the new value shows only after
            // Aggiorna reloads the stock.
            Harness.Query("UPDATE magazzino SET Json = REPLACE(Json, '\"Quanto\":5', '\"Quanto\":8') WHERE Codice='A2'");
            Harness.Tap(Tool(mp, " Aggiorna"));
            Harness.Ui.WaitFor(() => Row(rows, "A2")?.Pezzi == 8);
        }

        [Fact]
        public void StampaAndEsportaOnRiepilogoWriteTheirFiles()
        {
            var (mp, _, _) = Open();
            // The count is taken before the tap, so the wait sees a new print.
            int printed = Forms9Patch.PrintService.Printed.Count;
            Harness.Tap(Tool(mp, " Stampa"));
            Harness.Ui.WaitFor(() => Forms9Patch.PrintService.Printed.Count > printed);
            Assert.Contains("Articolo A1", File.ReadAllText(Forms9Patch.PrintService.Printed.Last()));
            var csv = Path.Combine(Harness.Out, "Riepilogo.csv");
            // Deleting the file first means its appearance proves a new export.
            File.Delete(csv);
            Harness.Tap(Tool(mp, " Esporta"));
            Harness.Ui.WaitFor(() => File.Exists(csv));
            // The A1 line carries its code and description, then 10, 6 and 3 among its fields,
            // matching the summary totals.
            Assert.Matches("\"A1\";\"Articolo A1\";\"\";[^;]*;10;\"\";0;6;3;", File.ReadAllText(csv));
        }
    }
}

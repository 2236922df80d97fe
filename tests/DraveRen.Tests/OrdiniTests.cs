/*
 * Tests importing a fixed-width order file, saving the unknown articles it names, receiving goods
 * into the warehouse and deleting an order. Import seeds two articles and K1's stock, writes the
 * given lines (or a default set) to a per-process temp file, queues that file for the picker and
 * taps import on OrdiniPage. ImportAndSaveNew continues by filling the new article's barcode and
 * shelf and saving, which lands on ScaricaOrdinePage. Ordered and Warehouse read the ordinati and
 * magazzino tables directly, so each assertion checks what was stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DraveRen.Models;
using DraveRen.Services;
using DraveRen.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace DraveRen.Tests
{
    public class OrdiniTests
    {
        const string Mag = AppManager.GUI_MAGAZZINO;

        /// <summary>
        /// Field layout: "RCFO" padded to 82 characters, the code padded to 15, the description
        /// padded to 56, and the quantity right-aligned in 8, for 161 characters in all. Rcfo("N1",
        /// "Articolo nuovo", 3) ends with seven spaces and then "3".
        /// </summary>
        static string Rcfo(string code, string desc, int q) =>
            "RCFO".PadRight(82) + code.PadRight(15) + desc.PadRight(50).PadRight(56) + q.ToString().PadLeft(8);

        // Articles K1, K2; K1: 10 in the warehouse, 2 with Mario. Opens Ordini and picks the given lines as a file.
        static void Import(params string[] lines)
        {
            Harness.Start("admin", Harness.AdminPassword);
            Harness.Ui.Run(async () =>
            {
                foreach (var c in new[] { "K1", "K2" })
                    await AppManager.Articoli.OperationAdd(new Articolo { Id = c, Codice = c, Descrizione = "Articolo " + c });
                foreach (var (pos, q) in new[] { (Mag, 10), ("mario", 2) })
                    await AppManager.Stock.OperationAdd(new Stock { Id = Guid.NewGuid().ToString(), Codice = "K1", Posizione = pos, Quanto = q });
            });
            Harness.GoTo("//OrdiniPage");
            var page = Harness.Shown<OrdiniPage>();
            Harness.Ui.WaitFor(() => AppManager.Articoli.IsLoaded && AppManager.Ordini.IsLoaded);
            // The same file name is used each time, so each call overwrites the previous file.
            var file = Path.Combine(Path.GetTempPath(), "ordine-" + Environment.ProcessId + ".txt");
            // The default file has a 35-character K1 line with quantity 4, an RCFO line for the
            // unknown N1, a K2 line with quantity 0 and a short text line. The import stores only
            // K1 and offers only N1.
            File.WriteAllLines(file, lines.Length > 0 ? lines : new[] {
                "K1".PadRight(20) + "4".PadLeft(15), Rcfo("N1", "Articolo nuovo", 3), Rcfo("K2", "Articolo K2", 0), "fine ordine" });
            Xamarin.Essentials.FilePicker.Queued.Enqueue(file);
            Harness.Tap(page.ToolbarItems[0]);
        }

        // Imports the standard file and saves the new article N1 with the barcode and shelf typed.
        static ScaricaOrdinePage ImportAndSaveNew()
        {
            Import();
            var ia = Harness.Shown<ImportaArticoliPage>();
            // In the new article's row, entry [0] takes the barcode and entry [2] takes the shelf,
            // as the Ean "8001" and Scaffale "B2" checks confirm.
            var entries = Harness.All<Entry>(Row(ia.FindByName<CollectionView>("ItemsListView"), 0));
            Harness.Ui.Invoke(() => { entries[0].Text = "8001"; entries[2].Text = "B2"; return true; });
            Harness.Tap(ia.ToolbarItems[0]);
            return Harness.Shown<ScaricaOrdinePage>();
        }

        // The row template of a list, realized on its i-th item, as the list would show it.
        static View Row(CollectionView list, int i) => Harness.Ui.Invoke(() =>
        {
            // Builds a new instance of the template bound to the item, not the cell on screen;
            // text typed into its entries reaches the bound item.
            var row = (View)list.ItemTemplate.CreateContent();
            row.BindingContext = ((System.Collections.IList)list.ItemsSource)[i];
            return row;
        });

        static List<string> Codes(CollectionView list) =>
            Harness.Ui.Invoke(() => ((IEnumerable<object>)list.ItemsSource).Cast<Articolo>().Select(o => o.Codice).ToList());

        /// <summary>
        /// Sorted by code, so the comparisons do not depend on insertion order.
        /// </summary>
        static List<string> Ordered() => Harness.Query("SELECT Codice FROM ordinati ORDER BY Codice").Cast<string>().ToList();

        /// <summary>
        /// Parses the JSON of the single main-warehouse row for the code; Single throws if there is
        /// no row or more than one.
        /// </summary>
        static int Warehouse(string code) =>
            (int)JObject.Parse((string)Harness.Query($"SELECT Json FROM magazzino WHERE Codice='{code}' AND Posizione='{Mag}'").Single())["Quanto"];

        [Fact]
        public void ImportStoresKnownPositiveLinesAndOffersNewCodes()
        {
            Import();
            var ia = Harness.Shown<ImportaArticoliPage>();
            Assert.Equal(new[] { "N1" }, Codes(ia.FindByName<CollectionView>("ItemsListView")));
            Assert.Equal(new[] { "K1" }, Ordered());
        }

        [Fact]
        public void ACodeOnTwoLinesIsOneNewArticleAndATrimmedLineIsRead()
        {
            // K2's quantity is written left-aligned and the line's trailing spaces are trimmed.
            Import(Rcfo("N1", "Articolo nuovo", 3), Rcfo("N1", "Articolo nuovo", 2), Rcfo("K2", "Articolo K2", 0).Substring(0, 153) + "5");
            var ia = Harness.Shown<ImportaArticoliPage>();
            Assert.Equal(new[] { "N1" }, Codes(ia.FindByName<CollectionView>("ItemsListView")));
            Assert.Equal(new[] { "K2" }, Ordered());
        }

        [Fact]
        public void AFileWithNothingImportableIsRefused()
        {
            // A zero quantity and a short line leave nothing to import, so the dialog appears and
            // nothing is stored.
            Import(Rcfo("K2", "Articolo K2", 0), "riga corta");
            Harness.SawDialog("L'ordine non contiene dati importabili");
            Assert.Empty(Ordered());
        }

        [Fact]
        public void SavingNewArticlesStoresThemAndOpensTheWholeOrder()
        {
            var so = ImportAndSaveNew();
            Assert.Equal(new[] { "K1", "N1" }, Codes(so.FindByName<CollectionView>("ItemsListView")));
            Assert.Equal(new[] { "K1", "N1" }, Ordered());
            // Both lines belong to one order id.
            Assert.Single(Harness.Query("SELECT DISTINCT IdOrdine FROM ordinati"));
            var n1 = JObject.Parse((string)Harness.Query("SELECT Json FROM articoli WHERE Codice='N1'").Single());
            Assert.Equal(("8001", "B2"), ((string)n1["Ean"], (string)n1["Scaffale"]));
        }

        [Fact]
        public void ReceivingAddsToTheWarehouseAndRemovesTheReceivedLines()
        {
            var so = ImportAndSaveNew();
            var list = so.FindByName<CollectionView>("ItemsListView");
            // Row 0 is K1, and its single entry takes the received quantity.
            var k1 = Harness.All<Entry>(Row(list, 0)).Single();
            Harness.Ui.Invoke(() => k1.Text = "4");
            Harness.Tap(so.ToolbarItems[0]);
            Harness.Shown<OrdiniPage>();
            Harness.Ui.WaitFor(() => Ordered().SequenceEqual(new[] { "N1" }));
            // 10 already in the warehouse plus 4 received gives 14, and K1 leaves the order.
            Assert.Equal(14, Warehouse("K1"));

            // The order's remaining line, opened by tapping the order.
            Harness.Ui.Invoke(() => { AppManager.Ordini.OrdineTapped.Execute(AppManager.Ordini.Ordini[0]); return true; });
            so = Harness.Shown<ScaricaOrdinePage>();
            list = so.FindByName<CollectionView>("ItemsListView");
            Assert.Equal(new[] { "N1" }, Codes(list));
            var n1 = Harness.All<Entry>(Row(list, 0)).Single();
            Harness.Ui.Invoke(() => n1.Text = "3");
            Harness.Tap(so.ToolbarItems[0]);
            Harness.Ui.WaitFor(() => Ordered().Count == 0);
            // N1 had no stock, so receiving 3 creates a warehouse row with 3.
            Assert.Equal(3, Warehouse("N1"));
            // K1 still has two rows, the warehouse and Mario, so receiving updated the existing
            // row instead of adding one. COUNT comes back as a long, hence 2L.
            Assert.Equal(new object[] { 2L }, Harness.Query("SELECT COUNT(*) FROM magazzino WHERE Codice='K1'"));
        }

        [Fact]
        public void DeletingAnOrderAsksFirst()
        {
            var so = ImportAndSaveNew();
            // Returns to OrdiniPage without receiving anything, so the order stays.
            Harness.Ui.Run(() => so.Navigation.PopAsync());
            var page = Harness.Shown<OrdiniPage>();
            var delete = Harness.All<Button>(Row(page.FindByName<CollectionView>("Lista"), 0)).Single();
            // The first click has no answer queued, so the dialog shows and both lines stay; the
            // second click, after "Elimina" is queued, deletes them.
            Harness.Click(delete);
            Harness.SawDialog("Eliminare l'oggetto selezionato?");
            Assert.Equal(new[] { "K1", "N1" }, Ordered());
            Harness.Answer("Elimina");
            Harness.Click(delete);
            Harness.Ui.WaitFor(() => Ordered().Count == 0);
        }
    }
}

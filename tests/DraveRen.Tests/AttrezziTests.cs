/*
 * Tests the tools warehouse screens. Open seeds two technicians, one tool and its stock at three
 * positions in an admin run, then restarts with the kept data under the chosen login and platform
 * and shows the tabbed MagazzinoAttrezziPage. Tests then work on the summary tab (first child),
 * the per-technician stock tab (second) and the moves tab (third). They check results by summing
 * the Quanto of attrezzatura rows at a position and by counting spostamenti rows. With platform
 * "Android" the moves tab opens NewSpostamentoMobilePage, and with "UWP" it opens
 * NewSpostamentoPage.
 */
using System.IO;
using System.Linq;
using DraveRen.Models;
using DraveRen.Services;
using DraveRen.Views;
using Xamarin.Forms;
using Xunit;

namespace DraveRen.Tests
{
    public class AttrezziTests
    {
        /// <summary>
        /// The warehouse position name, used in Posizione for tool stock held at the warehouse.
        /// </summary>
        const string Mag = AppManager.GUI_MAGAZZINO;

        // Tool T1 (Trapano): 5 at the warehouse, 2 with Mario (t1), 3 with Luigi (t2); then a new start.
        static MagazzinoAttrezziPage Open(string login, string platform = "UWP")
        {
            Harness.Start("admin", Harness.AdminPassword);
            // The seeding calls are awaited one after another. Each stock row's id is "s" plus its
            // position, giving one row per position and 10 pieces in all: 5 at the warehouse, 2
            // with Mario and 3 with Luigi.
            Harness.Ui.Run(async () =>
            {
                await AppManager.Dipendenti.OperationAdd(new Dipendente { Id = "t1", Nome = "Mario", Utente = "mario", Password = "pw" });
                await AppManager.Dipendenti.OperationAdd(new Dipendente { Id = "t2", Nome = "Luigi", Utente = "luigi", Password = "pw" });
                await AppManager.Attrezzi.OperationAdd(new Attrezzo { Id = "a1", Codice = "T1", Descrizione = "Trapano" });
                foreach (var (pos, q) in new[] { (Mag, 5), ("t1", 2), ("t2", 3) })
                    await AppManager.StockAttrezzi.OperationAdd(new Stock { Id = "s" + pos, Codice = "T1", Descrizione = "Trapano", Posizione = pos, Quanto = q });
            });
            // The second start keeps the data, so the page loads the seeded rows from the database
            // instead of using the ones just added.
            Harness.Start(login, login == "admin" ? Harness.AdminPassword : "pw", platform, keepData: true);
            Harness.Ui.WaitFor(() => AppManager.CurrentDipendente != null);
            if (login != "admin") Harness.Shown<MagazziniPage>(); // where Home sends a technician first
            Harness.GoTo("//MagazzinoAttrezziPage");
            var page = Harness.Shown<MagazzinoAttrezziPage>();
            Harness.Ui.WaitFor(() => AppManager.Attrezzi.IsLoaded && AppManager.StockAttrezzi.IsLoaded);
            return page;
        }

        /// <summary>
        /// Rows at a position are summed, so a position with several rows is counted in full and a
        /// position with none gives 0.
        /// </summary>
        static int Qty(string pos) => Harness.Query($"SELECT Json FROM attrezzatura WHERE Posizione='{pos}'")
            .Select(j => Newtonsoft.Json.JsonConvert.DeserializeObject<Stock>((string)j).Quanto).Sum();

        // The first row's cell, built as the list builds it.
        static View Cell(ListView list) => Harness.Ui.Invoke(() => ((ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[0]).View);

        static (ContentPage riep, ListView list, Stock row, ViewModels.PagerViewModel<Stock> vm) Summary(MagazzinoAttrezziPage page)
        {
            var riep = Harness.Ui.Invoke(() => (ContentPage)page.Children[0]);
            var list = riep.FindByName<ListView>("LottiListView");
            // The summary's view model is read by reflection from a public instance property named
            // viewModel.
            var vm = (ViewModels.PagerViewModel<Stock>)riep.GetType().GetProperty("viewModel").GetValue(riep);
            // The single summary row is T1 with 5 pieces at the warehouse; waiting for it means
            // the summary has been built.
            Harness.Ui.WaitFor(() => vm.Page.Count == 1 && vm.Page[0].Quanto == 5);
            return (riep, list, Harness.Ui.Invoke(() => vm.Page[0]), vm);
        }

        // On the stock tab, picks Mario (t1) and starts moving one of his tools to a technician.
        static SelectionDipendentePage MoveOneOfMarios(MagazzinoAttrezziPage page)
        {
            // Setting CurrentPage to the second child brings up the per-technician stock tab.
            var esterni = Harness.Ui.Invoke(() => (StockAttrezziPage)(page.CurrentPage = page.Children[1]));
            var lista = esterni.FindByName<CollectionView>("ItemsListView");
            // Choosing Mario in the seledip picker narrows the list to his stock, so Single below
            // finds his one row.
            Harness.Ui.Invoke(() => esterni.FindByName<Picker>("seledip").SelectedItem = AppManager.Dipendenti.Items.First(d => d.Id == "t1"));
            Harness.Ui.WaitFor(() => lista.ItemsSource?.Cast<Stock>().FirstOrDefault()?.Posizione == "t1");
            // The destination kind and the quantity 1 are set up before the move starts.
            Harness.Answer("Tecnico", "1");
            Harness.Ui.Invoke(() => { esterni.SpostamentoCommand.Execute(lista.ItemsSource.Cast<Stock>().Single()); return true; });
            return Harness.Shown<SelectionDipendentePage>();
        }

        static void Pick(Dipendente who)
        {
            var scelta = Harness.Shown<SelectionDipendentePage>();
            Harness.Ui.Invoke(() => { scelta.SelectCommand.Execute(who); return true; });
        }

        [Fact]
        public void AdminSummaryMovesToATechnicianPrintsAndOpensTheTool()
        {
            var (riep, list, row, vm) = Summary(Open("admin"));
            // Esterni counts the pieces held outside the warehouse: 2 with Mario plus 3 with
            // Luigi.
            Assert.Equal(5, row.Esterni);
            Assert.Equal("1/1", Harness.Ui.Invoke(() => vm.Posizione));
            Harness.Answer("abc");
            // The first button in the row's cell starts a move from the warehouse. "abc" is
            // refused as a quantity before any technician is chosen.
            Harness.Click(Harness.All<Button>(Cell(list)).First());
            Harness.SawDialog("Quantità non corretta");
            Harness.Answer("2");
            Harness.Click(Harness.All<Button>(Cell(list)).First());
            Pick(AppManager.Dipendenti.Items.First(d => d.Id == "t2"));
            // Moving 2 from the warehouse to Luigi gives him 3 + 2 = 5 and leaves 5 - 2 = 3, with
            // one move recorded.
            Harness.Ui.WaitFor(() => Qty("t2") == 5 && Qty(Mag) == 3);
            Assert.Single(Harness.Query("SELECT Id FROM spostamenti"));
            Harness.Tap(riep.ToolbarItems[0]);
            // The first toolbar item prints the summary, and the latest printed file must name the
            // tool.
            Assert.Contains("Trapano", File.ReadAllText(Forms9Patch.PrintService.Printed.Last()));
            // Selecting a summary row opens the tool's own form.
            Harness.Ui.Invoke(() => list.SelectedItem = list.ItemsSource.Cast<Stock>().First());
            Assert.Equal("T1", Harness.Shown<NewAttrezzoPage>().Item.Codice);
        }

        [Fact]
        public void TheSummaryChecksTheStockAgainstTheLoadedTools()
        {
            Open("admin");
            Harness.Start("admin", Harness.AdminPassword, keepData: true);
            // While Harness.Lock("attrezzi") is held, the page opens and the tool stock finishes
            // loading. Once it is released, the summary must still show its row and no Attrezzi
            // non trovati dialog may have appeared.
            using (Harness.Lock("attrezzi"))
            {
                Harness.GoTo("//MagazzinoAttrezziPage");
                Harness.Shown<MagazzinoAttrezziPage>();
                Harness.Ui.WaitFor(() => AppManager.StockAttrezzi.IsLoaded);
            }
            Summary(Harness.Shown<MagazzinoAttrezziPage>());
            lock (Platform.Dialogs.Shown) Assert.DoesNotContain(Platform.Dialogs.Shown, d => d.Contains("Attrezzi non trovati"));
        }

        [Fact]
        public void AMoveKeepsItsLinesWhenALaterMoveAddsToTheRowItMade()
        {
            var page = Open("admin");
            Harness.Ui.Run(() => AppManager.Dipendenti.OperationAdd(new Dipendente { Id = "t3", Nome = "Anna", Utente = "anna", Password = "pw" }));
            var (riep, list, row, vm) = Summary(page);
            // Two moves to Anna, of 2 and then 1, leave her with 2 and then 3 pieces. The second
            // move adds to the row the first one made, yet each move must keep its own quantity,
            // giving 1 and 2.
            foreach (var (quanto, totale) in new[] { ("2", 2), ("1", 3) })
            {
                Harness.Answer(quanto);
                Harness.Click(Harness.All<Button>(Cell(list)).First());
                Pick(AppManager.Dipendenti.Items.First(d => d.Id == "t3"));
                Harness.Ui.WaitFor(() => Qty("t3") == totale);
            }
            Assert.Equal(new[] { 1, 2 }, Harness.Ui.Invoke(() => AppManager.Spostamenti.Items.Select(m => m.Stocks.Single().Quanto).OrderBy(q => q).ToArray()));
        }

        [Fact]
        public void TechnicianSummaryTakesToolsAndGivesThemBack()
        {
            var (riep, list, row, vm) = Summary(Open("mario", "Android"));
            Harness.Answer("1");
            Harness.Click(Harness.All<Button>(Cell(list))[0]);
            // As a technician, the first button takes 1 from the warehouse: Mario goes from 2 to 3
            // and the warehouse from 5 to 4.
            Harness.Ui.WaitFor(() => Qty("t1") == 3 && Qty(Mag) == 4 && vm.Page[0].Quanto == 4);
            Harness.Answer("3");
            // The second button gives back 3: Mario goes to 0 and the warehouse to 4 + 3 = 7, and
            // the two moves are both recorded.
            Harness.Click(Harness.All<Button>(Cell(list))[1]);
            Harness.Ui.WaitFor(() => Qty("t1") == 0 && Qty(Mag) == 7);
            Assert.Equal(2, Harness.Query("SELECT Id FROM spostamenti").Count);
            // A search with no match empties the page, and clearing it brings the row back.
            Harness.Ui.Invoke(() => riep.FindByName<SearchBar>("searchbar1").Text = "zzz");
            Harness.Ui.WaitFor(() => vm.Page.Count == 0);
            Harness.Ui.Invoke(() => riep.FindByName<SearchBar>("searchbar1").Text = "");
            Harness.Ui.WaitFor(() => vm.Page.Count == 1);
            // A technician selecting a summary row is taken to the page listing who holds the
            // tool.
            Harness.Ui.Invoke(() => list.SelectedItem = vm.Page[0]);
            Harness.Shown<SelectDipeStockAttrezziPage>();
        }

        [Fact]
        public void AdminTakesATechniciansToolsBackAndAggiornaReloads()
        {
            var page = Open("admin", "Android");
            var (riep, list, row, vm) = Summary(page);
            // The second button opens the list of technicians holding the tool. Taking Luigi's 3
            // back gives the warehouse 5 + 3 = 8 and leaves only Mario's 2 outside.
            Harness.Click(Harness.All<Button>(Cell(list))[1]);
            var holders = Harness.Shown<SelectDipeStockAttrezziPage>();
            Harness.Answer("Magazzino", "3");
            Harness.Ui.Invoke(() => { holders.SelectCommand.Execute(AppManager.StockAttrezzi.Items.First(o => o.Posizione == "t2")); return true; });
            Harness.Ui.WaitFor(() => Qty("t2") == 0 && Qty(Mag) == 8 && vm.Page[0].Esterni == 2);
            int printed = Forms9Patch.PrintService.Printed.Count;
            Harness.Tap(riep.ToolbarItems[0]);
            Harness.Ui.WaitFor(() => Forms9Patch.PrintService.Printed.Count > printed);
            Assert.Contains("Trapano", File.ReadAllText(Forms9Patch.PrintService.Printed.Last()));
            // Mario's row is deleted straight from the table. Only after Aggiorna reloads does
            // Esterni drop to 0.
            Harness.Query("DELETE FROM attrezzatura WHERE Posizione='t1'");
            Harness.Tap(page.ToolbarItems.First(t => t.Text == " Aggiorna"));
            Harness.Ui.WaitFor(() => vm.Page[0].Esterni == 0);
        }

        [Fact]
        public void AdminPicksATechnicianAndMovesTheirToolsToAnother()
        {
            var page = Open("admin");
            var scelta = MoveOneOfMarios(page);
            // The technician the tools come from is left out of the destination list.
            Assert.DoesNotContain(Harness.Ui.Invoke(() => scelta.FindByName<CollectionView>("ItemsListView").ItemsSource.Cast<Dipendente>().ToList()), d => d.Id == "t1");
            Pick(AppManager.Dipendenti.Items.First(d => d.Id == "t2"));
            // One piece goes from Mario (2 to 1) to Luigi (3 to 4), and the recorded move carries
            // Mario's id.
            Harness.Ui.WaitFor(() => Qty("t1") == 1 && Qty("t2") == 4);
            Assert.Contains("\"Id\":\"t1\"", (string)Harness.Query("SELECT Json FROM spostamenti").Single());
        }

        [Fact]
        public void ATransferLeftOnTheSelectionIsNotRecordedByALaterOne()
        {
            var page = Open("admin");
            var scelta = MoveOneOfMarios(page);
            // Backing out without a choice leaves the started transfer pending. The later move
            // must record only itself and leave Mario's 2 untouched.
            Harness.Ui.Run(() => scelta.Navigation.PopAsync()); // back, nobody chosen
            Harness.Shown<StockAttrezziPage>();
            Harness.Ui.Invoke(() => page.CurrentPage = page.Children[0]);
            var (riep, list, row, vm) = Summary(page);
            Harness.Answer("2");
            Harness.Click(Harness.All<Button>(Cell(list)).First());
            Pick(AppManager.Dipendenti.Items.First(d => d.Id == "t2"));
            Harness.Ui.WaitFor(() => Harness.Query("SELECT Id FROM spostamenti").Count == 1 && Qty("t2") == 5 && Qty(Mag) == 3);
            Assert.Equal(2, Qty("t1"));
        }

        [Fact]
        public void TechnicianSeesTheirToolsAndReturnsThem()
        {
            var page = Open("luigi");
            var esterni = Harness.Ui.Invoke(() => (StockAttrezziPage)(page.CurrentPage = page.Children[1]));
            // For a technician, the stock tab is titled with his name and lists only his tools.
            Assert.Equal("Luigi", esterni.Title);
            var lista = esterni.FindByName<CollectionView>("ItemsListView");
            Harness.Ui.WaitFor(() => lista.ItemsSource?.Cast<Stock>().FirstOrDefault()?.Quanto == 3);
            Harness.Answer("3");
            Harness.Ui.Invoke(() => { esterni.SpostamentoCommand.Execute(lista.ItemsSource.Cast<Stock>().Single()); return true; });
            // Giving back all 3 empties Luigi's list and brings the warehouse to 5 + 3 = 8.
            Harness.Ui.WaitFor(() => Qty("t2") == 0 && Qty(Mag) == 8 && !lista.ItemsSource.Cast<Stock>().Any());
        }

        /// <summary>
        /// Takes the new move form through its checks: saving with no lines, a quantity of 9 (more
        /// than the 5 at the warehouse, refused as soon as it is typed), and a destination at index
        /// 0 that equals the source. It then adds the line, picks the technician and saves, and
        /// returns the only move listed.
        /// </summary>
        static Spostamento NewMove<TForm>(MagazzinoAttrezziPage page, string verso, string quanto) where TForm : ContentPage
        {
            var movimenti = Harness.Ui.Invoke(() => (SpostamentiPage)(page.CurrentPage = page.Children[2]));
            Harness.Tap(page.ToolbarItems.First(t => t.Text == "Nuovo"));
            var form = Harness.Shown<TForm>();
            Harness.Tap(form.ToolbarItems[0]);
            Harness.SawDialog("Inserire i pezzi da trasferire");
            Harness.Ui.Invoke(() => form.FindByName<Entry>("codice").Text = "T1");
            Harness.Ui.Invoke(() => form.FindByName<Entry>("quanto").Text = "9");
            Harness.SawDialog("Quantità non ammessa");
            Harness.Ui.Invoke(() => form.FindByName<Entry>("quanto").Text = quanto);
            Harness.Click(form.FindByName<Button>("aggiungi"));
            Harness.Ui.Invoke(() => form.FindByName<Picker>("verso_picker").SelectedIndex = 0);
            Harness.Tap(form.ToolbarItems[0]);
            Harness.SawDialog("Sorgente e Destinatario coincidono");
            var picker = form.FindByName<Picker>("verso_picker");
            Harness.Ui.Invoke(() => picker.SelectedItem = picker.ItemsSource.Cast<Dipendente>().First(d => d.Id == verso));
            Harness.Tap(form.ToolbarItems[0]);
            Harness.Shown<SpostamentiPage>();
            return Harness.Ui.Invoke(() => ((System.Collections.Generic.IEnumerable<Spostamento>)movimenti.FindByName<CollectionView>("Lista").ItemsSource).Single());
        }

        [Fact]
        public void AdminRecordsAMoveOnTheFormThenOpensAndPrintsIt()
        {
            var move = NewMove<NewSpostamentoPage>(Open("admin"), "t1", "2");
            // Moving 2 to Mario leaves 5 - 2 = 3 at the warehouse and gives him 2 + 2 = 4.
            Assert.True(Qty(Mag) == 3 && Qty("t1") == 4);
            Harness.Ui.Invoke(() => { AppManager.Spostamenti.ItemTapped.Execute(move); return true; });
            var form = Harness.Shown<NewSpostamentoPage>();
            // On an existing move the second toolbar item prints it and the first, save, is
            // refused.
            Harness.Tap(form.ToolbarItems[1]);
            Assert.Contains("Mario", File.ReadAllText(Forms9Patch.PrintService.Printed.Last()));
            Harness.Tap(form.ToolbarItems[0]);
            Harness.SawDialog("Non è possibile modificare");
        }

        [Fact]
        public void MobileFormMovesAllAndAggiornaReloadsTheMoves()
        {
            var page = Open("admin", "Android");
            NewMove<NewSpostamentoMobilePage>(page, "t2", "5");
            // Moving all 5 to Luigi leaves no warehouse row at all, and Luigi holds 3 + 5 = 8.
            Assert.Empty(Harness.Query($"SELECT Id FROM attrezzatura WHERE Posizione='{Mag}'"));
            Assert.Equal(8, Qty("t2"));
            // The moves are deleted from the table, and only Aggiorna empties the list.
            Harness.Query("DELETE FROM spostamenti");
            Harness.Tap(page.ToolbarItems.First(t => t.Text == " Aggiorna"));
            Harness.Ui.WaitFor(() => AppManager.Spostamenti.Page.Count == 0);
        }

        [Fact]
        public void AStockRowIsEditedOnItsPageAndNuovoOnTheStockTabOpensANewOne()
        {
            var page = Open("admin");
            Harness.Ui.Invoke(() => { AppManager.StockAttrezzi.ItemTapped.Execute(AppManager.StockAttrezzi.Items.First(o => o.Posizione == "t1")); return true; });
            var form = Harness.Shown<NewStockAttrezziPage>();
            // The fourth Entry on the stock form holds the quantity; saving changes Mario's 2 to
            // 6.
            Harness.Ui.Invoke(() => Harness.All<Entry>(form)[3].Text = "6");
            Harness.Tap(form.ToolbarItems[0]);
            Harness.Ui.WaitFor(() => Qty("t1") == 6);
            Harness.Shown<MagazzinoAttrezziPage>();
            Harness.Ui.Invoke(() => page.CurrentPage = page.Children[1]);
            Harness.Tap(page.ToolbarItems.First(t => t.Text == "Nuovo"));
            // Nuovo on the stock tab opens the stock form with an item marked as new.
            Assert.True(Harness.Shown<NewStockAttrezziPage>().Item.Nuovo);
        }
    }
}

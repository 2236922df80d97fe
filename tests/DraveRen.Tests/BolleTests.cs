/*
 * Drives the Magazzini screen end to end through Harness. Each test seeds a fresh database with
 * Dati, selects a tab, then works its pickers, commands and toolbar items on the UI loop. It then
 * waits for the stock rows, slips, files or dialogs that should follow. Quantities are checked
 * with Pezzi, which reads the magazzino table directly, so the assertions test what was saved
 * rather than what the view shows. Dialog answers are queued with Harness.Answer before the action
 * that raises the dialogs. The static mario and luca are replaced on every Dati call and are
 * shared by the helpers and the tests.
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
    /// <summary>Magazzini: the Esterni tab (StockPage/StockMobilePage) and the Carico/Scarico tab (BollePage, NewBolla*Page).</summary>
    public class BolleTests
    {
        /// <summary>
        /// Posizione values for the warehouse and the used warehouse; a technician's stock uses
        /// that technician's Dipendente Id as its Posizione instead.
        /// </summary>
        const string MAG = "37a4555f-b60c-458e-8910-d14dc9b7b6ed", USATO = "d2f6d310-1930-48b4-8a3a-3990072a05df6";
        /// <summary>
        /// Every Dati call gives these new Guid Ids, so a test only sees the pair that its own Dati
        /// call saved.
        /// </summary>
        static Dipendente mario, luca;

        /// <summary>Admin start with two technicians; A1 at the warehouse (10), the used warehouse (3), Mario (5), Luca (2); B2 at the warehouse (7).</summary>
        static void Dati(string platform = "UWP")
        {
            // Without keepData, Start drops and recreates the database, so each test begins with
            // only the rows seeded below.
            Harness.Start("admin", Harness.AdminPassword, platform);
            Harness.Ui.WaitFor(() => AppManager.Dipendenti.IsLoaded);
            mario = new Dipendente { Id = Guid.NewGuid().ToString(), Nome = "Mario", Cognome = "Rossi", Utente = "mario", Password = "pw" };
            luca = new Dipendente { Id = Guid.NewGuid().ToString(), Nome = "Luca", Cognome = "Bianchi", Utente = "luca", Password = "pw" };
            Harness.Ui.Run(async () =>
            {
                await AppManager.Dipendenti.OperationAdd(mario);
                await AppManager.Dipendenti.OperationAdd(luca);
                // Seeds A1 in four places (10 + 3 + 5 + 2 = 20 pieces) and B2 only at the
                // warehouse, which gives the starting numbers the tests subtract from: Mario 5,
                // Luca 2, warehouse 10.
                foreach (var (cod, pos, q) in new[] { ("A1", MAG, 10), ("A1", USATO, 3), ("A1", mario.Id, 5), ("A1", luca.Id, 2), ("B2", MAG, 7) })
                    await AppManager.Stock.OperationAdd(new Stock { Id = Guid.NewGuid().ToString(), Codice = cod, Descrizione = "Art " + cod, Quanto = q, Posizione = pos });
            });
        }

        /// <summary>
        /// Adds up Quanto over every matching row, so a code held in several rows at one place
        /// still gives one total. No matching rows give 0, because Sum of an empty sequence is 0.
        /// </summary>
        static int Pezzi(string pos, string codice = "A1") =>
            Harness.Query($"SELECT Json FROM magazzino WHERE Codice='{codice}' AND Posizione='{pos}'").Sum(j => JObject.Parse((string)j)["Quanto"].Value<int>());

        /// <summary>Opens Magazzini and selects the tab of type T.</summary>
        static (MagazziniPage, T) Tab<T>(bool go = true) where T : Page
        {
            // Pass go false when the start has just shown Magazzini already, as the technician
            // tests expect after logging in as mario.
            if (go) Harness.GoTo("//MagazziniPage");
            var mp = Harness.Shown<MagazziniPage>();
            // Picks the first child of type T. Harness.Shown then waits until that selected tab is
            // reported as shown.
            Harness.Ui.Invoke(() => mp.CurrentPage = mp.Children.OfType<T>().First());
            return (mp, Harness.Shown<T>());
        }

        /// <summary>
        /// Copies the list's ItemsSource on the UI loop. The cast expects Stock rows and throws if
        /// the source is null or holds another type.
        /// </summary>
        static List<Stock> Righe(Page p) => Harness.Ui.Invoke(() => ((IEnumerable<Stock>)p.FindByName<CollectionView>("ItemsListView").ItemsSource).ToList());

        /// <summary>
        /// The command is fetched by reflection, so the same helper serves both StockPage and
        /// StockMobilePage. Returning true only gives Invoke a value.
        /// </summary>
        static void Sposta(Page p, Stock s) => Harness.Ui.Invoke(() => { ((Command)p.GetType().GetProperty("SpostamentoCommand").GetValue(p)).Execute(s); return true; });

        [Fact]
        public void AdminMovesATechniciansStockBackToTheWarehouse()
        {
            Dati();
            var (_, page) = Tab<StockPage>();
            // Choosing Mario in the picker narrows the list to his single row, and the wait below
            // confirms it.
            Harness.Ui.Invoke(() => page.FindByName<Picker>("seledip").SelectedItem = page.Dipendenti.First(d => d.Id == mario.Id));
            Harness.Ui.WaitFor(() => Righe(page).Count == 1 && Righe(page)[0].Posizione == mario.Id);
            // Queued answers: the destination "Magazzino", then the quantity 2. After the move
            // Mario should hold 5 - 2 = 3 and the warehouse 10 + 2 = 12.
            Harness.Answer("Magazzino", "2");
            Sposta(page, Righe(page)[0]);
            Harness.Ui.WaitFor(() => Pezzi(mario.Id) == 3 && Pezzi(MAG) == 12);
            // The move must leave exactly one slip from Mario to the warehouse that is not
            // addressed to a customer.
            Assert.Single(Harness.Query($"SELECT Id FROM bolle WHERE Da='{mario.Id}' AND Verso='{MAG}' AND VersoCliente=0"));
            // The shown row is expected to refresh to the new count, not only the database.
            Harness.Ui.WaitFor(() => Righe(page)[0].Pezzi == 3);
        }

        [Fact]
        public void AdminMovesStockToAnotherTechnicianOnAndroid()
        {
            Dati("Android");
            var (mp, page) = Tab<StockMobilePage>();
            // With no picker choice, the Android list is expected to show Luca's single row.
            Harness.Ui.WaitFor(() => Righe(page).Count == 1 && Righe(page)[0].Posizione == luca.Id);
            // Destination kind "Tecnico", then quantity 1: Luca goes 2 → 1 and the chosen
            // technician 5 → 6.
            Harness.Answer("Tecnico", "1");
            Sposta(page, Righe(page)[0]);
            var sel = Harness.Shown<SelectionDipendentePage>();
            var dipe = Harness.Ui.Invoke(() => ((IEnumerable<Dipendente>)sel.FindByName<CollectionView>("ItemsListView").ItemsSource).ToList());
            // Only Mario is offered as a target: Luca, the source, and the admin are expected to
            // be absent.
            Assert.Equal(new[] { mario.Id }, dipe.Select(d => d.Id));
            Harness.Ui.Invoke(() => { sel.SelectCommand.Execute(dipe[0]); return true; });
            Harness.Ui.WaitFor(() => Pezzi(luca.Id) == 1 && Pezzi(mario.Id) == 6);
            Harness.Shown<StockMobilePage>();
            Harness.Tap(Harness.Ui.Invoke(() => mp.ToolbarItems.First(t => t.Text.Contains("Esporta"))));
            Harness.Ui.WaitFor(() => File.Exists(Path.Combine(Harness.Out, "Magazzino Luca Bianchi.csv")));
            // The export line holds code, description, an empty field and the quantity. It shows
            // Luca's 1 remaining piece after the move.
            Assert.Contains("A1;Art A1;;1", File.ReadAllText(Path.Combine(Harness.Out, "Magazzino Luca Bianchi.csv")));
        }

        [Fact]
        public void ATechnicianSeesOnlyOwnStockAndABadQuantityIsRefused()
        {
            Dati();
            // Restarts as Mario with keepData, so the rows seeded under the admin are kept.
            Harness.Start("mario", "pw", keepData: true);
            var (_, page) = Tab<StockPage>(go: false);
            Assert.Equal("Mario Rossi", Harness.Ui.Invoke(() => page.Title));
            Harness.Ui.WaitFor(() => Righe(page).Count == 1);
            Assert.Equal(5, Righe(page)[0].Pezzi);
            // Only quantities are queued here. A technician's move asks for no destination and is
            // expected to go to the warehouse. The text "tre" is not a number, so the first
            // attempt must end in the error dialog.
            Harness.Answer("tre");
            Sposta(page, Righe(page)[0]);
            Harness.SawDialog("Quantità non corretta");
            Harness.Answer("1");
            Sposta(page, Righe(page)[0]);
            // The second attempt moves 1 piece: Mario 5 → 4 and the warehouse 10 → 11.
            Harness.Ui.WaitFor(() => Pezzi(mario.Id) == 4 && Pezzi(MAG) == 11);
        }

        [Fact]
        public void ATechniciansStampaAndEsportaActOnTheirOwnStock()
        {
            Dati();
            Harness.Start("mario", "pw", keepData: true);
            var (mp, page) = Tab<StockPage>(go: false);
            Harness.Ui.WaitFor(() => Righe(page).Count == 1);
            // The count is taken before the tap, so the wait only passes on a new print. Printed
            // holds file paths, and Last is the newest one.
            int printed = Forms9Patch.PrintService.Printed.Count;
            Harness.Tap(Harness.Ui.Invoke(() => mp.ToolbarItems.First(t => t.Text.Contains("Stampa"))));
            Harness.Ui.WaitFor(() => Forms9Patch.PrintService.Printed.Count > printed);
            Assert.Contains("Mario Rossi", File.ReadAllText(Forms9Patch.PrintService.Printed.Last()));
            Harness.Tap(Harness.Ui.Invoke(() => mp.ToolbarItems.First(t => t.Text.Contains("Esporta"))));
            Harness.Ui.WaitFor(() => File.Exists(Path.Combine(Harness.Out, "Magazzino Mario Rossi.csv")));
        }

        [Fact]
        public void StampaAndEsportaOnEsterniProduceFiles()
        {
            Dati();
            var (mp, page) = Tab<StockPage>();
            Harness.Ui.WaitFor(() => Righe(page).Count == 1);
            int printed = Forms9Patch.PrintService.Printed.Count;
            Harness.Tap(Harness.Ui.Invoke(() => mp.ToolbarItems.First(t => t.Text.Contains("Stampa"))));
            Harness.Ui.WaitFor(() => Forms9Patch.PrintService.Printed.Count > printed);
            // The unfiltered Esterni list shows Luca's row, so the print is expected to name him.
            Assert.Contains("Luca Bianchi", File.ReadAllText(Forms9Patch.PrintService.Printed.Last()));
            Harness.Tap(Harness.Ui.Invoke(() => mp.ToolbarItems.First(t => t.Text.Contains("Esporta"))));
            Harness.Ui.WaitFor(() => File.Exists(Path.Combine(Harness.Out, "Magazzino Luca Bianchi.csv")));
        }

        [Fact]
        public void BollePageListsSlipsPagedAndATapOpensTheSlip()
        {
            Dati();
            // The warehouse is given as a Dipendente with MAG as its Id, because Da and Verso take
            // staff entries.
            var mag = new Dipendente { Id = MAG, Nome = "Magazzino" };
            Harness.Ui.Run(async () =>
            {
                // Saves 51 slips, each one minute older than the one before, with i + 1 pieces.
                // With 50 slips per page, page 1 holds 50 and page 2 holds 1. The newest slip (i =
                // 0) is first, so it reads "A1 x1".
                for (int i = 0; i < 51; i++)
                {
                    var b = new Bolla { Id = Guid.NewGuid().ToString(), Data = DateTime.Now.AddMinutes(-i), Da = mag, Verso = mario, EseguitoDa = "admin" };
                    b.Stocks.Add(new Stock { Id = Guid.NewGuid().ToString(), Codice = "A1", Quanto = i + 1 });
                    await AppManager.Bolle.OperationAdd(b);
                }
            });
            var (_, page) = Tab<BollePage>();
            Harness.Ui.WaitFor(() => AppManager.Bolle.Page.Count == 50 && AppManager.Bolle.Posizione == "1/2");
            Assert.Equal("A1 x1", Harness.Ui.Invoke(() => AppManager.Bolle.Page[0].DettaglioCorto));
            Harness.Click(Harness.All<Button>(page).First(b => b.Text == ">>"));
            Harness.Ui.WaitFor(() => AppManager.Bolle.Page.Count == 1 && AppManager.Bolle.Posizione == "2/2");
            var last = Harness.Ui.Invoke(() => AppManager.Bolle.Page[0]);
            // The last page holds only the oldest slip (i = 50). Tapping it should open that same
            // slip.
            Harness.Ui.Invoke(() => { AppManager.Bolle.ItemTapped.Execute(last); return true; });
            var nb = Harness.Shown<NewBollaPage>();
            Assert.Equal(last.Id, Harness.Ui.Invoke(() => nb.Item.Id));
            Harness.Tap(Harness.Ui.Invoke(() => nb.FindByName<ToolbarItem>("save")));
            // Saving a slip that is already stored is refused with this dialog.
            Harness.SawDialog("Non è possibile eliminare bolle gia salvate");
        }

        [Fact]
        public void NuovoSavesASlipFromTheWarehouseToATechnicianAndPrintsIt()
        {
            Dati();
            var (mp, _) = Tab<BollePage>();
            // The nuovo item is looked up from MagazziniPage, which owns the tab's toolbar items.
            Harness.Tap(Harness.Ui.Invoke(() => mp.FindByName<ToolbarItem>("nuovo")));
            var nb = Harness.Shown<NewBollaPage>();
            Harness.Ui.Invoke(() =>
            {
                var verso = nb.FindByName<Picker>("verso_picker");
                verso.SelectedItem = verso.ItemsSource.Cast<Dipendente>().First(d => d.Id == mario.Id);
                nb.FindByName<Entry>("codice").Text = "A1";
                // Returning the assigned text only gives Invoke a value.
                return nb.FindByName<Entry>("quanto").Text = "4";
            });
            Harness.Click(Harness.Ui.Invoke(() => nb.FindByName<Button>("aggiungi")));
            Harness.Click(Harness.All<Button>(nb).First(b => b.Text == "..."));
            var sel = Harness.Shown<StockSelectionPage>();
            var righe = Righe(sel);
            // The selection lists the codes held at the warehouse, the source. Both lists are
            // sorted, so the order the page uses does not matter.
            Assert.Equal(new[] { "A1", "B2" }, righe.Select(s => s.Codice).OrderBy(c => c));
            Harness.Ui.Invoke(() => { sel.SelectCommand.Execute(righe.First(s => s.Codice == "B2")); return true; });
            Harness.Shown<NewBollaPage>();
            // Choosing a row fills the code entry of the slip being built.
            Assert.Equal("B2", Harness.Ui.Invoke(() => nb.FindByName<Entry>("codice").Text));
            Harness.Ui.Invoke(() => nb.FindByName<Entry>("quanto").Text = "1");
            Harness.Click(Harness.Ui.Invoke(() => nb.FindByName<Button>("aggiungi")));
            Assert.Equal(2, Harness.Ui.Invoke(() => nb.Item.Stocks.Count));
            Harness.Tap(Harness.Ui.Invoke(() => nb.FindByName<ToolbarItem>("save")));
            // A1: warehouse 10 - 4 = 6, Mario 5 + 4 = 9. B2: warehouse 7 - 1 = 6, Mario 0 + 1 = 1.
            Harness.Ui.WaitFor(() => Pezzi(MAG) == 6 && Pezzi(mario.Id) == 9 && Pezzi(MAG, "B2") == 6 && Pezzi(mario.Id, "B2") == 1);
            Harness.Shown<BollePage>();
            Harness.Ui.WaitFor(() => AppManager.Bolle.Page.Count == 1);
            // The saved slip, opened from the list, prints.
            Harness.Ui.Invoke(() => { AppManager.Bolle.ItemTapped.Execute(AppManager.Bolle.Page[0]); return true; });
            var letta = Harness.Shown<NewBollaPage>();
            Harness.Tap(Harness.Ui.Invoke(() => letta.FindByName<ToolbarItem>("print")));
            // Printed may already hold earlier files, so the wait checks the newest file's content
            // as well as the count.
            Harness.Ui.WaitFor(() => Forms9Patch.PrintService.Printed.Count > 0 && File.ReadAllText(Forms9Patch.PrintService.Printed.Last()).Contains("verso <b>Mario Rossi</b>"));
            Assert.Contains("eseguito da admin", File.ReadAllText(Forms9Patch.PrintService.Printed.Last()));
        }

        [Fact]
        public void NuovoOnAndroidSendsToACustomerAfterTheFormsMessages()
        {
            Dati("Android");
            var (mp, _) = Tab<BollePage>();
            Harness.Tap(Harness.Ui.Invoke(() => mp.FindByName<ToolbarItem>("nuovo")));
            var nb = Harness.Shown<NewBollaMobilePage>();
            var save = Harness.Ui.Invoke(() => nb.FindByName<ToolbarItem>("save"));
            // Saving with no lines must be refused first.
            Harness.Tap(save);
            Harness.SawDialog("Inserire i pezzi da trasferire");
            // 11 is more than the 10 A1 pieces at the warehouse, so "aggiungi" rejects it. The
            // later value 3 is accepted.
            Harness.Ui.Invoke(() => { nb.FindByName<Entry>("codice").Text = "A1"; return nb.FindByName<Entry>("quanto").Text = "11"; });
            Harness.Click(Harness.Ui.Invoke(() => nb.FindByName<Button>("aggiungi")));
            Harness.SawDialog("Quantità non ammessa");
            Harness.Ui.Invoke(() => nb.FindByName<Entry>("quanto").Text = "3");
            Harness.Click(Harness.Ui.Invoke(() => nb.FindByName<Button>("aggiungi")));
            var verso = Harness.Ui.Invoke(() => nb.FindByName<Picker>("verso_picker"));
            // Index 0 of the target picker is expected to be the source itself, which makes the
            // save refuse.
            Harness.Ui.Invoke(() => verso.SelectedIndex = 0);
            Harness.Tap(save);
            Harness.SawDialog("Sorgente e Destinatario coincidono");
            // The last target index is paired with a customer name in entry_cliente.
            Harness.Ui.Invoke(() => { verso.SelectedIndex = verso.ItemsSource.Count - 1; return nb.FindByName<Entry>("entry_cliente").Text = "Bianchi Srl"; });
            Harness.Tap(save);
            // The warehouse drops 10 → 7.
            Harness.Ui.WaitFor(() => Pezzi(MAG) == 7);
            Assert.Contains("Bianchi Srl", (string)Harness.Query("SELECT Json FROM bolle").Single());
            // Stock sent to a customer leaves no magazzino row at the customer's position.
            Assert.Empty(Harness.Query($"SELECT Id FROM magazzino WHERE Posizione='{AppManager.GUI_CLIENTE}'"));
        }
    }
}

/*
 * Checks that view-model operations reach the SQL store and come back after a restart, using
 * Harness.Query against the tables. It covers supplier add, edit and delete with sorting, stock
 * lookups by code and position, the saved login, the LAST timestamp of the Preventivi store, and
 * the creation of every table on first use. Admin starts the app logged in as admin.
 */
using System;
using System.Linq;
using DraveRen.Models;
using DraveRen.Models.DB;
using DraveRen.Persist;
using DraveRen.Services;
using Xunit;

namespace DraveRen.Tests
{
    public class PersistenceTests
    {
        static void Admin() => Harness.Start(login: "admin", password: Harness.AdminPassword);

        [Fact]
        public void AddEditDeleteReachTheStoreAndSurviveAReloadSorted()
        {
            Admin();
            var vm = AppManager.Fornitori;
            var zeta = new Fornitore { Id = "1", Nome = "Zeta" };
            Harness.Ui.Run(async () =>
            {
                await vm.OperationAdd(zeta);
                await vm.OperationAdd(new Fornitore { Id = "2", Nome = "Alfa" });
                await vm.OperationAdd(new Fornitore { Id = "3", Nome = "Mu" });
                // The edit carries only Id 1 and replaces Zeta with Beta, adding the address. The
                // delete needs only Id 3.
                await vm.OperationEdit(new Fornitore { Id = "1", Nome = "Beta", Indirizzo = "Via Roma" });
                await vm.OperationDelete(new Fornitore { Id = "3" });
            });
            // Items come back sorted by Nome, Alfa before Beta, even though Zeta was added first.
            Assert.Equal(new[] { "Alfa", "Beta" }, Harness.Ui.Invoke(() => vm.Items.Select(o => o.Nome).ToArray()));
            Assert.Equal(new object[] { "Alfa", "Beta" }, Harness.Query("SELECT Nome FROM fornitori ORDER BY Nome"));

            Harness.Start(login: "admin", password: Harness.AdminPassword, keepData: true);
            // AppManager.Fornitori is read again after the restart instead of reusing the earlier
            // reference.
            vm = AppManager.Fornitori;
            Harness.Ui.WaitFor(() => vm.IsLoaded);
            Assert.Equal(new[] { "Alfa", "Beta" }, Harness.Ui.Invoke(() => vm.Items.Select(o => o.Nome).ToArray()));
            // Items[1] is Beta, and its address survived the reload.
            Assert.Equal("Via Roma", Harness.Ui.Invoke(() => vm.Items[1].Indirizzo));
        }

        [Fact]
        public void StockLookupsAnswerFromTheStore()
        {
            Admin();
            var mario = new Dipendente { Id = Guid.NewGuid().ToString(), Nome = "Mario", Cognome = "Rossi" };
            // The code "A'1" contains a quote, so every lookup below is run with that character in
            // the value.
            Stock Row(string pos, int q) => new Stock { Id = Guid.NewGuid().ToString(), Codice = "A'1", Posizione = pos, Quanto = q };
            var vm = AppManager.Stock;
            Harness.Ui.Run(async () =>
            {
                await AppManager.Dipendenti.OperationAdd(mario);
                foreach (var s in new[] { Row(AppManager.GUI_MAGAZZINO, 3), Row(AppManager.GUI_USATO, 2), Row(mario.Id, 4) })
                    await vm.OperationAdd(s);
                // A B2 row in the main warehouse, with no quantity, that the A'1 lookups must not
                // return.
                await vm.OperationAdd(new Stock { Id = Guid.NewGuid().ToString(), Codice = "B2", Posizione = AppManager.GUI_MAGAZZINO });

                Assert.Equal(3, (await vm.GetStocks("A'1")).Count);
                var disp = (await vm.GetDisponibilita("A'1")).OrderBy(o => o.Pezzi).Select(o => o.Nome + "=" + o.Pezzi);
                // Sorted by pieces: used 2, main 3, then the employee's position shown as name and
                // surname with 4.
                Assert.Equal(new[] { "Magazzino usato=2", "Magazzino principale=3", "Mario Rossi=4" }, disp);
                Assert.Equal(2, (await vm.GetStock("A'1", AppManager.GUI_USATO)).Quanto);
                // A code with no row at the asked position gives null, not an exception.
                Assert.Null(await vm.GetStock("B2", AppManager.GUI_USATO));

                // A second used-warehouse row for A'1 makes GetStock throw "Stock duplicati"
                // instead of picking one of them.
                await vm.OperationAdd(Row(AppManager.GUI_USATO, 1));
                var ex = await Assert.ThrowsAsync<Exception>(() => vm.GetStock("A'1", AppManager.GUI_USATO));
                Assert.Contains("Stock duplicati", ex.Message);
            });
        }

        [Fact]
        public void TheRememberedLoginRoundTrips()
        {
            Harness.Start();
            Harness.Ui.Run(async () =>
            {
                Assert.False(await AppManager.IsLogged());
                Assert.True(await AppManager.LogIn("admin", Harness.AdminPassword));
                // Logging in twice still leaves a single saved row.
                Assert.True(await AppManager.LogIn("admin", Harness.AdminPassword));
                var saved = await new LocalDB<UserDB>(AppManager.DatabasePath).GetItemsAsync();
                Assert.Equal("admin", saved.Single().Username);
                Assert.True(await AppManager.IsLogged());
            });
        }

        [Fact]
        public void LastReportsALaterTimeAfterAPreventivoIsSaved()
        {
            Admin();
            var vm = AppManager.Preventivi;
            var p = new Preventivo { Id = Guid.NewGuid().ToString(), Cliente = "Bianchi", Data = DateTime.Today };
            DateTime Last()
            {
                DateTime d = default;
                // The LAST result is turned into text and parsed; the assert fails if it is not a
                // date.
                Harness.Ui.Run(async () => Assert.True(DateTime.TryParse(
                    (await AppManager.PrimaryAdapter.ExecuteSpecialAsync("LAST", new PersistUnit { Name = "Preventivi" })).ToString(), out d)));
                return d;
            }
            var before = Last();
            Harness.Ui.Run(() => vm.OperationAdd(p));
            var afterAdd = Last();
            Assert.True(afterAdd > before);
            Harness.Ui.Run(() => vm.OperationEdit(p));
            Assert.True(Last() > afterAdd);
        }

        [Fact]
        public void EveryStoreIsCreatedOnFirstUse()
        {
            Admin();
            // Asking for the media of "m1" makes the last table, media_store, be created.
            Harness.Ui.Run(() => AppManager.GetMediaRicambi("m1"));
            var stores = new[] { "fornitori", "Manutenzioni", "Preventivi", "articoli", "magazzino", "ordinati", "attrezzi",
                "bolle", "richieste", "dipendenti", "attrezzatura", "spostamenti", "mezzi", "media_store" };
            // Waits until all 14 tables exist. Names are compared case-sensitively, so
            // "Manutenzioni" and "Preventivi" must keep their capitals.
            Harness.Ui.WaitFor(() => Harness.Query("SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE()").Count == stores.Length);
            Assert.Equal(stores.OrderBy(o => o, StringComparer.Ordinal),
                Harness.Query("SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE()").Cast<string>().OrderBy(o => o, StringComparer.Ordinal));
        }
    }
}

/*
 * Checks the admin's Home tabs: stock under its minimum, articles kept outside too long, and the
 * requests list with its add, edit and delete. HomeOn saves the given rows through the app's
 * stores after a first start, then starts again with the data kept. Home therefore builds its
 * lists from stored rows as it appears. Tab and Requests select a child page by type and wait for
 * it. The assertions read list codes on the UI loop or query the richieste table. The toast test
 * reaches private timer fields through reflection and fires the tick itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Timers;
using DraveRen.Models;
using DraveRen.Services;
using DraveRen.ViewModels;
using DraveRen.Views;
using Xamarin.Forms;
using Xunit;

namespace DraveRen.Tests
{
    public class HomeTests
    {
        /// <summary>Saves the given stock rows and requests and starts again as admin, on Home.</summary>
        static HomeTabbedPage HomeWith(params Item[] rows) => HomeOn("UWP", rows);

        static HomeTabbedPage HomeOn(string platform, params Item[] rows)
        {
            // The first start empties the database and logs in, so the stores are ready to take
            // the rows.
            Harness.Start(login: "admin", password: Harness.AdminPassword, platform: platform);
            foreach (var r in rows)
                Harness.Ui.Run(() => r is Stock s ? AppManager.Stock.OperationAdd(s) : AppManager.Richieste.OperationAdd((Richiesta)r));
            // The restart keeps the saved rows and rebuilds Home from them.
            Harness.Start(login: "admin", password: Harness.AdminPassword, platform: platform, keepData: true);
            // Home once the admin's first tab is there.
            var about = Harness.Shown<AboutPage>();
            // Home is the tabbed page that holds AboutPage.
            return Harness.Ui.Invoke(() => (HomeTabbedPage)about.Parent);
        }

        static T Tab<T>(HomeTabbedPage home) where T : Page
        {
            // Waits until a child of that type exists before selecting it.
            Harness.Ui.WaitFor(() => home.Children.OfType<T>().Any());
            Harness.Ui.Invoke(() => home.CurrentPage = home.Children.OfType<T>().First());
            return Harness.Shown<T>();
        }

        /// <summary>The Richieste tab once its list is shown.</summary>
        static T Requests<T>(HomeTabbedPage home) where T : Page
        {
            var alert = Tab<T>(home);
            // The list only counts as shown once the page is bound and the requests store is no
            // longer loading.
            Harness.Ui.WaitFor(() => alert.BindingContext != null && !AppManager.Richieste.IsBusy);
            return alert;
        }

        static List<string> Codes(Page page) => Harness.Ui.Invoke(() =>
            (page.FindByName<CollectionView>("ItemsListView").ItemsSource as IEnumerable<Stock>)?.Select(o => o.Codice).ToList());

        [Fact]
        public void TheAdminSeesTheArticlesUnderStockLevel()
        {
            // The minimum is 5. SOTTO (2 pieces, at the warehouse) is listed. SOPRA (9) is above
            // it. FUORI is under it but not at the warehouse.
            var about = Tab<AboutPage>(HomeWith(
                new Stock { Id = "1", Codice = "SOTTO", Posizione = AppManager.GUI_MAGAZZINO, Pezzi = 2, Scorta = 5 },
                new Stock { Id = "2", Codice = "SOPRA", Posizione = AppManager.GUI_MAGAZZINO, Pezzi = 9, Scorta = 5 },
                new Stock { Id = "3", Codice = "FUORI", Posizione = "d1", Pezzi = 0, Scorta = 5 }));
            Harness.Ui.WaitFor(() => Codes(about)?.SequenceEqual(new[] { "SOTTO" }) == true);
        }

        [Fact]
        public void AllertaListsAlertArticlesOutsideForMoreThan15Days()
        {
            var old = DateTime.Now.AddDays(-20);
            // Only VECCHIO is flagged, outside the warehouse, and last moved 20 days ago. RECENTE
            // was moved 5 days ago, SENZA has no flag, and MAGAZZINO is at the warehouse.
            var allerta = Tab<AllertaPage>(HomeWith(
                new Stock { Id = "1", Codice = "VECCHIO", Alert_15 = true, Posizione = "d1", Pezzi = 1, UltimoSpostamento = old },
                new Stock { Id = "2", Codice = "RECENTE", Alert_15 = true, Posizione = "d1", Pezzi = 1, UltimoSpostamento = DateTime.Now.AddDays(-5) },
                new Stock { Id = "3", Codice = "SENZA", Posizione = "d1", Pezzi = 1, UltimoSpostamento = old },
                new Stock { Id = "4", Codice = "MAGAZZINO", Alert_15 = true, Posizione = AppManager.GUI_MAGAZZINO, Pezzi = 1, UltimoSpostamento = old }));
            Harness.Ui.WaitFor(() => Codes(allerta)?.SequenceEqual(new[] { "VECCHIO" }) == true);
        }

        [Fact]
        public void AnAdminAddsARequestAndTheTabCountsIt()
        {
            var home = HomeWith();
            var alert = Requests<AlertPage>(home);
            // With the requests tab selected, Home has a single toolbar item, which opens a new
            // request.
            Harness.Ui.WaitFor(() => home.ToolbarItems.Count == 1);
            Harness.Tap(Harness.Ui.Invoke(() => home.ToolbarItems[0]));
            var page = Harness.Shown<NewRichiestaPage>();
            Harness.Ui.Invoke(() => page.FindByName<Entry>("codice").Text = "R1");
            Harness.Ui.Invoke(() => page.FindByName<Entry>("pezzi").Text = "3");
            Harness.Tap(Harness.Ui.Invoke(() => page.ToolbarItems[0]));
            Harness.Ui.WaitFor(() => alert.Title == "Richieste (1)");
            var json = (string)Harness.Query("SELECT Json FROM richieste WHERE Codice='R1'").Single();
            Assert.Contains("\"Pezzi\":3", json);
            // The saved request records 3 pieces and the admin as the requester.
            Assert.Contains("Amministratore", json);
        }

        /// <summary>
        /// A stored request from a technician, used as fixed data by the edit and delete tests.
        /// </summary>
        static Richiesta Saved() => new Richiesta { Id = "r1", Codice = "R1", Data = DateTime.Now, Richiedente = new Dipendente { Id = "d1", Nome = "Mario" } };

        [Fact]
        public void AnAdminEditsARequest()
        {
            HomeWith(Saved());
            Harness.Ui.WaitFor(() => AppManager.Richieste.Items.Count == 1);
            Harness.Ui.Invoke(() => { AppManager.Richieste.ItemTapped.Execute(AppManager.Richieste.Items[0]); return true; });
            var page = Harness.Shown<NewRichiestaPage>();
            Harness.Ui.Invoke(() => page.FindByName<Editor>("note").Text = "urgente");
            Harness.Ui.Invoke(() => page.FindByName<Picker>("stato").SelectedItem = StatusRichiesta.Ordinato);
            Harness.Tap(Harness.Ui.Invoke(() => page.ToolbarItems[0]));
            Harness.Shown<HomeTabbedPage>();
            // Stato is stored as the enum's integer value.
            Assert.Equal(new object[] { (int)StatusRichiesta.Ordinato }, Harness.Query("SELECT Stato FROM richieste"));
            Assert.Contains("urgente", (string)Harness.Query("SELECT Json FROM richieste").Single());
        }

        [Fact]
        public void ARememberedAdminMayDeleteRequestsBeforeTheStaffListLoads()
        {
            Harness.Start(login: "admin", password: Harness.AdminPassword);
            Harness.Ui.WaitFor(() => AppManager.Dipendenti.IsLoaded);
            // The write lock makes the app's reads of dipendenti wait until the block ends. The
            // request tab must still grant admin rights while the staff list cannot load.
            using (Harness.Lock("dipendenti"))
            {
                Harness.Start(login: "admin", password: Harness.AdminPassword, keepData: true);
                var about = Harness.Shown<AboutPage>();
                Assert.True(Requests<AlertPage>(Harness.Ui.Invoke(() => (HomeTabbedPage)about.Parent)).IsAdmin);
            }
        }

        [Fact]
        public void OnAndroidTheAdminDeletesARequestAfterConfirmation()
        {
            var alert = Requests<AlertMobilePage>(HomeOn("Android", Saved()));
            // The delete button of the request's row, as the list builds it.
            var button = Harness.Ui.Invoke(() =>
            {
                var list = alert.FindByName<CollectionView>("ItemsListView");
                // Builds one row from the list's template and binds it to the request, as the list
                // would, to reach its only button.
                var row = (View)list.ItemTemplate.CreateContent();
                row.BindingContext = AppManager.Richieste.Items[0];
                return Harness.All<Button>(row).Single();
            });
            // Queues the answer that confirms the delete prompt.
            Harness.Answer("Elimina");
            Harness.Click(button);
            Harness.SawDialog("Eliminare l'oggetto selezionato?");
            Harness.Ui.WaitFor(() => Harness.Query("SELECT Id FROM richieste").Count == 0);
        }

        [Fact]
        public void NewQuotesShowAToastThatATapRemoves()
        {
            Harness.Start(login: "admin", password: Harness.AdminPassword);
            var about = Harness.Shown<AboutPage>();
            Harness.Ui.Run(() => AppManager.Preventivi.OperationAdd(new Preventivo { Id = "p1", Data = DateTime.Now }));
            // The 15-minute timer's tick, as the last App start set it up.
            var timer = (Timer)typeof(AppManager).GetField("_th_preventivi", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // Reads System.Timers.Timer's private handler field.
            var tick = (ElapsedEventHandler)typeof(Timer).GetField("_onIntervalElapsed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(timer);
            // Invokes the last subscriber, the one added by the latest start, instead of waiting
            // for the interval.
            tick.GetInvocationList().Last().DynamicInvoke(timer, null);
            // Showing the toast replaces the page content with a Grid.
            Harness.Ui.WaitFor(() => about.Content is Grid);
            var toast = Harness.All<ToastOverlay>(about).Single();
            Assert.Contains("Sono presenti preventivi nuovi o modificati", Harness.All<Label>(toast).Single().Text);
            // Tapping the toast's frame is expected to remove the toast.
            Harness.Ui.Invoke(() => { ((TapGestureRecognizer)((Frame)toast.Content).GestureRecognizers[0]).SendTapped(toast); return true; });
            Assert.Empty(Harness.All<ToastOverlay>(about));
        }
    }
}

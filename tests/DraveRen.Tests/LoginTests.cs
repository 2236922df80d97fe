/*
 * Drives the login screen through the harness as a user would, then checks where each login lands
 * and what it leaves behind. LogIn types into the "utente" and "password" entries on the UI thread
 * and clicks "accedi". The facts check the next page shown, the saved UserDB row, the current
 * employee and the "ordini" flyout item. Passing login and password to Harness.Start begins
 * already logged in, and keepData: true restarts on the same data, which is how a remembered login
 * is exercised.
 */
using System.Linq;
using System.Threading;
using DraveRen.Models;
using DraveRen.Models.DB;
using DraveRen.Platform;
using DraveRen.Services;
using DraveRen.Views;
using Xamarin.Forms;
using Xunit;

namespace DraveRen.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// Waits for LoginPage to be shown before typing. Controls are only touched inside
        /// Ui.Invoke, and the returned true just gives Invoke a value to hand back.
        /// </summary>
        static void LogIn(string user, string password)
        {
            var page = Harness.Shown<LoginPage>();
            Harness.Ui.Invoke(() =>
            {
                page.FindByName<Entry>("utente").Text = user;
                page.FindByName<Entry>("password").Text = password;
                return true;
            });
            // The button is fetched on the UI thread and then clicked through the harness, the
            // same way a real tap would fire it.
            Harness.Click(Harness.Ui.Invoke(() => page.FindByName<Button>("accedi")));
        }

        [Fact]
        public void AnAdminLogsInAndIsRemembered()
        {
            Harness.Start();
            LogIn("admin", Harness.AdminPassword);
            Harness.Shown<AboutPage>();
            // Single throws unless the local UserDB store holds exactly one row, so the login is
            // saved once and not duplicated.
            var saved = new LocalDB<UserDB>(AppManager.DatabasePath).GetItemsAsync().Result;
            Assert.Equal("admin", saved.Single().Username);
        }

        [Fact]
        public void ARememberedTechnicianGoesStraightIn()
        {
            Harness.Start(login: "admin", password: Harness.AdminPassword);
            // Mario is added during the admin run; the second Start keeps that data and logs in
            // with his credentials.
            Harness.Ui.Run(() => AppManager.Dipendenti.OperationAdd(new Dipendente { Id = "d1", Nome = "Mario", Utente = "mario", Password = "pw" }));
            Harness.Start(login: "mario", password: "pw", keepData: true);
            Harness.Shown<MagazziniPage>();
        }

        [Fact]
        public void ATechnicianLogsInIsSentOnceToTheWarehousesAndDoesNotSeeOrders()
        {
            Harness.Start(login: "admin", password: Harness.AdminPassword);
            Harness.Ui.Run(() => AppManager.Dipendenti.OperationAdd(new Dipendente { Id = "d1", Nome = "Mario", Utente = "mario", Password = "pw" }));
            // Starting without a login on kept data shows the login page; the shell is kept so its
            // flyout can be checked after login.
            var shell = (AppShell)Harness.Start(keepData: true).MainPage;
            // Waits until the employee list has loaded before the credentials are typed.
            Harness.Ui.WaitFor(() => AppManager.Dipendenti.IsLoaded);
            LogIn("mario", "pw");
            Harness.Shown<MagazziniPage>();
            Assert.Equal("d1", AppManager.CurrentDipendente.Id);
            // The "ordini" flyout item is hidden for a technician.
            Assert.False(Harness.Ui.Invoke(() => shell.FindByName<FlyoutItem>("ordini").FlyoutItemIsVisible));
            // After leaving for HomeTabbedPage and waiting a second, Home is still on top, so the
            // technician is not redirected to the warehouses a second time.
            Harness.GoTo("//HomeTabbedPage");
            Thread.Sleep(1000);
            Assert.IsType<HomeTabbedPage>(Phone.Screen.Top);
        }

        /// <summary>
        /// Each row gives one bad input and its dialog text: an empty user, an empty password, and
        /// a wrong password. The page must stay on LoginPage in every case.
        /// </summary>
        [Theory]
        [InlineData("", "pw", "Inserire nome utente valido")]
        [InlineData("admin", "", "Inserire la password")]
        [InlineData("admin", "sbagliata", "Credenziali non corrette")]
        public void AFailedLoginShowsItsMessage(string user, string password, string message)
        {
            Harness.Start();
            LogIn(user, password);
            Harness.SawDialog(message);
            Assert.IsType<LoginPage>(Phone.Screen.Top);
        }
    }
}

/*
 * Runs the maintenance and quote screens end to end, as admin and as a technician, and checks both
 * the UI and the SQL tables through Harness.Query. StartWithVan logs in as admin and adds one van.
 * On request it also starts a MediaServer in a per-process temp folder and exports its Setting
 * through DRAVEREN_MEDIA. The server sits in a static field, so later facts in the same process
 * reuse it. Small helpers read a list's ItemsSource, type into a form's fields by position, wait
 * for the form's media list and count the attachment views.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DraveRen.Models;
using DraveRen.Persist;
using DraveRen.Services;
using DraveRen.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace DraveRen.Tests
{
    public class ManutenzioniTests
    {
        /// <summary>
        /// Shared by every fact in the class. It is created on the first start that asks for media
        /// and is never replaced afterwards.
        /// </summary>
        static MediaServer.MediaServer media;

        // Admin start with one van; with media, the media stand-in runs and DRAVEREN_MEDIA points at it.
        static Furgone StartWithVan(bool withMedia = false)
        {
            // Because of the null check, the folder and the environment variable are set only once
            // per process; later calls with withMedia just reuse them.
            if (withMedia && media == null)
            {
                media = new MediaServer.MediaServer(Path.Combine(Path.GetTempPath(), "draveren-media-" + Environment.ProcessId));
                Environment.SetEnvironmentVariable("DRAVEREN_MEDIA", media.Setting);
            }
            Harness.Start("admin", Harness.AdminPassword);
            Harness.Shown<AboutPage>(); // the admin is logged in
            var van = new Furgone { Id = Guid.NewGuid().ToString(), Targa = "AB123CD", Nome = "Ducato" };
            // The van is added only once the vans list has loaded.
            Harness.Ui.WaitFor(() => AppManager.Mezzi.IsLoaded);
            Harness.Ui.Run(() => AppManager.Mezzi.OperationAdd(van));
            return van;
        }

        /// <summary>
        /// Copies the "ItemsListView" items on the UI thread. An ItemsSource that is not an
        /// IEnumerable of T makes the cast throw.
        /// </summary>
        static List<T> Listed<T>(Page page) => Harness.Ui.Invoke(() => ((IEnumerable<T>)page.FindByName<CollectionView>("ItemsListView").ItemsSource).ToList());

        /// <summary>
        /// Texts go by index to the Entry and Editor fields in the order Harness.All returns them,
        /// and a null text skips that field. Type(form, "Tagliando", "250", "cambio olio") fills
        /// the first three fields. Passing more texts than there are fields throws.
        /// </summary>
        static void Type(Page form, params string[] texts) => Harness.Ui.Invoke(() =>
        {
            var fields = Harness.All<InputView>(form).Where(f => f is Entry || f is Editor).ToList();
            for (int i = 0; i < texts.Length; i++) if (texts[i] != null) fields[i].Text = texts[i];
            return true;
        });

        // The form's first (empty) media list has come, as a user waits for it before attaching.
        static void MediaShown(Page form) => Harness.Ui.WaitFor(() =>
            form.GetType().GetField("images", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form) != null);

        /// <summary>
        /// The children of "flexLayout", one view per attachment; the facts only use their count.
        /// </summary>
        static List<View> Media(Page form) => Harness.Ui.Invoke(() => form.FindByName<FlexLayout>("flexLayout").Children.ToList());

        [Fact]
        public void AdminListsAddsEditsAndDeletesAVansMaintenance()
        {
            StartWithVan();
            Harness.GoTo("//ManutenzioniPage");
            var page = Harness.Shown<ManutenzioniPage>();
            // Toolbar items are picked by index; here [0] opens an empty form, and on the form [0]
            // saves, [1] deletes and [2] attaches.
            Harness.Tap(page.ToolbarItems[0]);
            var form = Harness.Shown<NewManutenzionePage>();
            // The date goes into the first DatePicker, and Type then fills description, amount and
            // note.
            Harness.Ui.Invoke(() => Harness.All<DatePicker>(form)[0].Date = new DateTime(2026, 3, 2));
            Type(form, "Tagliando", "250", "cambio olio");
            Harness.Tap(form.ToolbarItems[0]);
            Harness.Shown<ManutenzioniPage>();
            // The typed "250" must come back as Importo 250, and the date must survive the save
            // unchanged.
            Harness.Ui.WaitFor(() => Listed<Manutenzione>(page).Any(m => m.Descrizione == "Tagliando" && m.Importo == 250 && m.Note == "cambio olio" && m.Data == new DateTime(2026, 3, 2)));
            // The record is stored as JSON in the Manutenzioni table, and Single requires exactly
            // one row.
            Assert.Contains("Tagliando", (string)Harness.Query("SELECT Json FROM Manutenzioni").Single());

            // Opens the first item by running the ItemTapped command directly instead of tapping
            // the list.
            Harness.Ui.Invoke(() => { AppManager.Manutenzioni.ItemTapped.Execute(Listed<Manutenzione>(page)[0]); return true; });
            form = Harness.Shown<NewManutenzionePage>();
            // Only the first field is retyped; the other fields keep their saved values.
            Type(form, "Freni");
            Harness.Tap(form.ToolbarItems[0]);
            Harness.Shown<ManutenzioniPage>();
            // Single proves the edit replaced the item instead of adding a second one.
            Harness.Ui.WaitFor(() => Listed<Manutenzione>(page).Single().Descrizione == "Freni");
            Assert.Contains("Freni", (string)Harness.Query("SELECT Json FROM Manutenzioni").Single());

            Harness.Ui.Invoke(() => { AppManager.Manutenzioni.ItemTapped.Execute(Listed<Manutenzione>(page)[0]); return true; });
            form = Harness.Shown<NewManutenzionePage>();
            // The answer is queued before the tap so that the confirmation dialog receives
            // "Elimina".
            Harness.Answer("Elimina");
            Harness.Tap(form.ToolbarItems[1]);
            Harness.SawDialog("Eliminare la manutenzione?");
            Harness.Shown<ManutenzioniPage>();
            Harness.Ui.WaitFor(() => Listed<Manutenzione>(page).Count == 0);
            Assert.Empty(Harness.Query("SELECT Json FROM Manutenzioni"));
        }

        /// <summary>
        /// The technician is tied to the van by its plate through TargaMezzo, and the maintenance
        /// is tied to it by the van's Id.
        /// </summary>
        [Fact]
        public void ATechnicianSeesHisVansMaintenanceReadOnly()
        {
            var van = StartWithVan();
            Harness.Ui.Run(() => AppManager.Dipendenti.OperationAdd(new Dipendente { Id = Guid.NewGuid().ToString(), Nome = "Mario", Utente = "mario", Password = "pw", TargaMezzo = "AB123CD" }));
            Harness.Ui.Run(() => AppManager.Manutenzioni.OperationAdd(new Manutenzione { Id = Guid.NewGuid().ToString(), Furgone = van.Id, Data = DateTime.Today, Descrizione = "Gomme" }));
            // Restarts on the kept data with no login, so the technician has to log in through the
            // form.
            Harness.Start(keepData: true);
            Harness.Ui.WaitFor(() => AppManager.Dipendenti.IsLoaded && AppManager.Mezzi.IsLoaded);
            var login = Harness.Shown<LoginPage>();
            Harness.Ui.Invoke(() => login.FindByName<Entry>("utente").Text = "mario");
            Harness.Ui.Invoke(() => login.FindByName<Entry>("password").Text = "pw");
            Harness.Click(Harness.Ui.Invoke(() => login.FindByName<Button>("accedi")));
            Harness.Shown<MagazziniPage>();
            Harness.GoTo("//ManutenzioniPage");
            var page = Harness.Shown<ManutenzioniPage>();
            Harness.Ui.WaitFor(() => Listed<Manutenzione>(page).Any(m => m.Descrizione == "Gomme"));
            // No toolbar items on the list means the technician cannot add; the opened form has
            // none either, so it cannot save or delete.
            Assert.Empty(page.ToolbarItems);
            Harness.Ui.Invoke(() => { AppManager.Manutenzioni.ItemTapped.Execute(Listed<Manutenzione>(page)[0]); return true; });
            Assert.Empty(Harness.Shown<NewManutenzionePage>().ToolbarItems);
        }

        [Fact]
        public void ADocumentIsAttachedToAMaintenanceOpenedAndRemoved()
        {
            StartWithVan(withMedia: true);
            Harness.GoTo("//ManutenzioniPage");
            Harness.Tap(Harness.Shown<ManutenzioniPage>().ToolbarItems[0]);
            var form = Harness.Shown<NewManutenzionePage>();
            // Attaching before the first media list arrives would race the form's own load.
            MediaShown(form);
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllBytes(Path.Combine(dir, "foto.png"), new byte[] { 137, 80, 78, 71, 1, 2, 3 });
            File.WriteAllText(Path.Combine(dir, "fattura.pdf"), "%PDF-1.4 fattura");
            foreach (var name in new[] { "foto.png", "fattura.pdf" })
            {
                // Each queued path is what the next file pick returns, and toolbar item [2]
                // attaches it.
                FilePicker.Queued.Enqueue(Path.Combine(dir, name));
                Harness.Tap(form.ToolbarItems[2]);
                // The view count grows to 1 after the first file and to 2 after the second.
                Harness.Ui.WaitFor(() => Media(form).Count == (name == "foto.png" ? 1 : 2));
                // The uploaded copy under the server's "web/scan_2584altd88" folder must match the
                // picked file byte for byte.
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, name)), File.ReadAllBytes(Path.Combine(media.Folder, "web/scan_2584altd88", name)));
            }
            var images = Harness.All<Image>(form);
            // The picture is shown from its server URI, while the PDF is shown with the "pdf.png"
            // icon.
            var foto = images.Single(i => i.Source is UriImageSource);
            Assert.EndsWith("/scan_2584altd88/foto.png", ((UriImageSource)foto.Source).Uri.ToString());
            Assert.Equal("pdf.png", ((FileImageSource)images.Single(i => i != foto).Source).File);

            // Leftover opened entries are drained first so that the next dequeue is the file
            // opened by this tap.
            while (Launcher.Opened.TryDequeue(out _)) { }
            Harness.Ui.Invoke(() => { ((TapGestureRecognizer)foto.GestureRecognizers[0]).SendTapped(foto); return true; });
            Harness.Ui.WaitFor(() => !Launcher.Opened.IsEmpty);
            Launcher.Opened.TryDequeue(out var opened);
            // The file handed to the launcher has the original bytes, so the download round-trips.
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "foto.png")), File.ReadAllBytes(opened));

            Harness.Answer("Elimina");
            // The delete button is the second child of the StackLayout that holds the picture;
            // "Elimina" is queued first to confirm.
            Harness.Click(Harness.Ui.Invoke(() => (Button)((StackLayout)foto.Parent).Children[1]));
            Harness.Ui.WaitFor(() => Media(form).Count == 1);
            // After the delete, the media_store row lists only the PDF.
            Assert.Contains("/scan_2584altd88/fattura.pdf", (string)Harness.Query("SELECT Json FROM media_store").Single());

            // A document the server no longer has: the failed download is reported.
            File.Delete(Path.Combine(media.Folder, "web/scan_2584altd88/fattura.pdf"));
            // Only the PDF's image is left on the form.
            var pdf = Harness.All<Image>(form).Single();
            Harness.Ui.Invoke(() => { ((TapGestureRecognizer)pdf.GestureRecognizers[0]).SendTapped(pdf); return true; });
            Harness.SawDialog("Errore:");
        }

        [Fact]
        public void QuotesAreListedAddedEditedAndAttachedAndSavingMakesLastNewer()
        {
            StartWithVan(withMedia: true);
            // Asks the primary adapter for the "LAST" value of the Preventivi store and converts
            // it to a DateTime.
            DateTime Last() => Convert.ToDateTime(Harness.Ui.Invoke(() => AppManager.PrimaryAdapter.ExecuteSpecialAsync("LAST", new PersistUnit { Name = "Preventivi" })).Result);
            Harness.GoTo("//PreventiviPage");
            var page = Harness.Shown<PreventiviPage>();
            var before = Last();
            Harness.Tap(page.ToolbarItems[0]);
            var form = Harness.Shown<NewPreventivoPage>();
            Type(form, "Rossi Srl", "MX-77", "Caldaia");
            var pdf = Path.Combine(Directory.CreateTempSubdirectory().FullName, "offerta.pdf");
            File.WriteAllText(pdf, "%PDF-1.4 offerta");
            FilePicker.Queued.Enqueue(pdf);
            MediaShown(form);
            Harness.Tap(form.ToolbarItems[2]);
            Harness.Ui.WaitFor(() => Media(form).Count == 1);
            // The PDF reaches the server before the quote itself is saved.
            Assert.True(File.Exists(Path.Combine(media.Folder, "web/scan_2584altd88/offerta.pdf")));
            Harness.Tap(form.ToolbarItems[0]);
            Harness.Shown<PreventiviPage>();
            Harness.Ui.WaitFor(() => Listed<Preventivo>(page).Any(p => p.Cliente == "Rossi Srl" && p.Matricola == "MX-77" && p.Descrizione == "Caldaia"));
            var added = Last();
            // Adding a quote moves LAST forward.
            Assert.True(added > before);

            Harness.Ui.Invoke(() => { AppManager.Preventivi.ItemTapped.Execute(Listed<Preventivo>(page)[0]); return true; });
            form = Harness.Shown<NewPreventivoPage>();
            // The reopened quote shows its saved attachment again.
            Harness.Ui.WaitFor(() => Media(form).Count == 1);
            Type(form, "Bianchi Spa");
            Harness.Tap(form.ToolbarItems[0]);
            Harness.Shown<PreventiviPage>();
            Harness.Ui.WaitFor(() => Listed<Preventivo>(page).Single().Cliente == "Bianchi Spa");
            Assert.Contains("Bianchi Spa", (string)Harness.Query("SELECT Json FROM Preventivi").Single());
            // Editing moves LAST forward again.
            Assert.True(Last() > added);
        }
    }
}

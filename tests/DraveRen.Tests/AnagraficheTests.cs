/*
 * Exercises the registry screens of the app end to end through Harness. Each test starts the app,
 * waits for suppliers, staff and vans to load, opens an entry from the menu, types into controls
 * and taps toolbar items or buttons. It then checks the dialogs raised and the JSON rows stored in
 * the tables. Menu must come first in every test, because it starts the app and returns the menu
 * view model that the other helpers open entries from. Control work goes through Harness.Ui, and
 * imports read CSV files that Csv writes in code page 1252 and queues for the file picker.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DraveRen.Models;
using DraveRen.Platform;
using DraveRen.Services;
using DraveRen.ViewModels;
using DraveRen.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace DraveRen.Tests
{
    public class AnagraficheTests
    {
        /// <summary>
        /// The position name of the warehouse: stock rows held there carry it in Posizione, as the
        /// checks on magazzino and attrezzatura rows show.
        /// </summary>
        const string Mag = AppManager.GUI_MAGAZZINO;

        // Admin: remembered login on a fresh start; technician "mario": typed on the login page.
        static ItemsViewModel Menu(bool admin = true, bool keepData = false)
        {
            // A technician run always keeps the data, because "mario" must already have been
            // stored as staff by an earlier admin run in the same test, as the first test does
            // before calling Menu(admin: false).
            Harness.Start(admin ? "admin" : null, admin ? Harness.AdminPassword : null, keepData: keepData || !admin);
            // The three registries are waited for before the login page or menu is touched, so the
            // app's start-up loading has finished.
            Harness.Ui.WaitFor(() => AppManager.Fornitori.IsLoaded && AppManager.Dipendenti.IsLoaded && AppManager.Mezzi.IsLoaded);
            if (!admin)
            {
                var login = Harness.Shown<LoginPage>();
                Type(Field(login, "utente"), "mario"); Type(Field(login, "password"), "pw");
                Harness.Click(Harness.Ui.Invoke(() => login.FindByName<Button>("accedi")));
                Harness.Shown<MagazziniPage>();
            }
            // Both the remembered admin login and the typed technician login end once a current
            // staff member is set, and only then is the menu route opened.
            Harness.Ui.WaitFor(() => AppManager.CurrentDipendente != null);
            Harness.GoTo("//ItemsPage");
            var page = Harness.Shown<ItemsPage>();
            var vm = Harness.Ui.Invoke(() => (ItemsViewModel)page.BindingContext);
            // The menu fills asynchronously. anag_att is listed for both admins and technicians,
            // so its arrival shows the list is ready in either case.
            Harness.Ui.WaitFor(() => vm.Items.Any(i => i.Id == "anag_att"));
            return vm;
        }

        /// <summary>
        /// Wraps the action in a function so it can go through Harness.Ui.Invoke, which returns
        /// only after the action has run.
        /// </summary>
        static void Do(Action a) => Harness.Ui.Invoke(() => { a(); return true; });
        static void Open(ItemsViewModel vm, string id) => Do(() => vm.ItemTapped.Execute(vm.Items.First(i => i.Id == id)));
        static void Tap<T>(BaseViewModel<T> vm, Func<T> item) where T : Item => Do(() => vm.ItemTapped.Execute(item()));
        static void Type(InputView e, string text) => Do(() => e.Text = text);
        static Entry Field(Page p, string name) => Harness.Ui.Invoke(() => p.FindByName<Entry>(name));
        /// <summary>
        /// Picks the i-th Entry in the order Harness.All returns them, so an index depends on the
        /// page layout; on the article form, 0 is the code and 1 is the description.
        /// </summary>
        static Entry Entry(Page p, int i) => Harness.All<Entry>(p)[i];
        static Button Button(Page p, string text) => Harness.All<Button>(p).First(b => b.Text == text);
        /// <summary>
        /// Toolbar texts are matched exactly, including their leading space, as in " Nuovo" and "
        /// Salva".
        /// </summary>
        static void Tool(Page p, string text) => Harness.Tap(Harness.Ui.Invoke(() => p.ToolbarItems.First(t => t.Text == text)));
        /// <summary>
        /// OperationAdd returns a task, so it goes through Harness.Ui.Run, which also takes the
        /// async seeding lambda in the tools tests, rather than Do.
        /// </summary>
        static void Add<T>(BaseViewModel<T> vm, T item) where T : Item => Harness.Ui.Run(() => vm.OperationAdd(item));
        /// <summary>
        /// Each table keeps a record as a JSON string in its Json column. This parses every
        /// returned value as a JObject, so the query must select Json.
        /// </summary>
        static JObject[] Rows(string sql) => Harness.Query(sql).Select(o => JObject.Parse((string)o)).ToArray();
        /// <summary>
        /// Code and related code are equal, so the article is its own related code. The fresh GUID
        /// keeps repeated calls with one code distinct.
        /// </summary>
        static Articolo Art(string codice, string descrizione = "Vite") => new Articolo { Id = Guid.NewGuid().ToString(), Codice = codice, CodiceCorrelato = codice, Descrizione = descrizione };

        static void Csv(string name, string text)
        {
            Directory.CreateDirectory(Harness.Out);
            // Code page 1252 stores é as a single byte, so the accents test can show that the
            // import decodes this encoding. The path is queued afterwards so that the next
            // FilePicker.PickAsync returns this file.
            File.WriteAllBytes(Path.Combine(Harness.Out, name), System.Text.Encoding.GetEncoding(1252).GetBytes(text));
            FilePicker.Queued.Enqueue(Path.Combine(Harness.Out, name));
        }

        static NewArticoloPage NewArticolo(ItemsViewModel vm)
        {
            // Opens the articles list from the menu and taps its Nuovo item, which yields an empty
            // article form.
            Open(vm, "anag_art");
            Tool(Harness.Shown<ArticoliPage>(), " Nuovo");
            return Harness.Shown<NewArticoloPage>();
        }

        static NewArticoloPage EditArticolo(ItemsViewModel vm, string codice)
        {
            Open(vm, "anag_art");
            Harness.Shown<ArticoliPage>();
            // Articles added earlier in the test, or loaded on a fresh start, must be present
            // before First searches them.
            Harness.Ui.WaitFor(() => AppManager.Articoli.IsLoaded);
            Tap(AppManager.Articoli, () => AppManager.Articoli.Items.First(a => a.Codice == codice));
            return Harness.Shown<NewArticoloPage>();
        }

        [Fact]
        public void TheMenuShowsAdminsAllEntriesAndTechniciansArticlesAndTools()
        {
            var vm = Menu();
            Assert.Equal(new[] { "Articoli", "Importa Articoli", "Aggiornamento Listino", "Tecnici", "Fornitori", "Mezzi", "Attrezzi" },
                Harness.Ui.Invoke(() => vm.Items.Select(i => i.Nome).ToArray()));
            // The technician is added while the admin is logged in. The next Menu call keeps the
            // data, so "mario" can log in with "pw".
            Add(AppManager.Dipendenti, new Dipendente { Id = Guid.NewGuid().ToString(), Nome = "Mario", Utente = "mario", Password = "pw" });
            vm = Menu(admin: false);
            Assert.Equal(new[] { "Articoli", "Attrezzi" }, Harness.Ui.Invoke(() => vm.Items.Select(i => i.Nome).ToArray()));
            Open(vm, "anag_att");
            var page = Harness.Shown<AttrezziPage>();
            // The tools list gives technicians no toolbar items at all, so they have no Nuovo.
            Assert.Empty(Harness.Ui.Invoke(() => page.ToolbarItems.ToList()));
        }

        [Fact]
        public void AnyOtherEntryOpensItsDetailPage()
        {
            var vm = Menu();
            // An id that matches none of the registry entries falls through to the generic detail
            // page, which receives that id.
            Do(() => vm.ItemTapped.Execute(new Item { Id = "altro" }));
            var page = Harness.Shown<ItemDetailPage>();
            Assert.Equal("altro", Harness.Ui.Invoke(() => ((ItemDetailViewModel)page.BindingContext).ItemId));
        }

        [Fact]
        public void ArticlesAreListedFiftyAPageAndATapOpensTheStoredOne()
        {
            var vm = Menu();
            // 51 articles split into pages of fifty: page 1/2 holds 50 and page 2/2 holds the one
            // left, which the tap below shows is A50.
            for (int i = 0; i < 51; i++) Add(AppManager.Articoli, Art($"A{i:00}"));
            Open(vm, "anag_art");
            var page = Harness.Shown<ArticoliPage>();
            var arts = AppManager.Articoli;
            Harness.Ui.WaitFor(() => arts.Page.Count == 50 && arts.Posizione == "1/2");
            // The last button on the list page moves on to the next page.
            Harness.Click(Harness.All<Button>(page).Last());
            Harness.Ui.WaitFor(() => arts.Page.Count == 1 && arts.Posizione == "2/2");
            Tap(arts, () => arts.Page[0]);
            var form = Harness.Shown<NewArticoloPage>();
            Assert.Equal("A50", Harness.Ui.Invoke(() => form.Item.Codice));
        }

        [Fact]
        public void ANewArticleGetsItsTwoStockRowsAndTheyFollowItsEdits()
        {
            var vm = Menu();
            var form = NewArticolo(vm);
            // The code is typed with a trailing space. The query below looks up 'N1', so saving
            // stores it trimmed.
            Type(Entry(form, 0), "N1 "); Type(Entry(form, 1), "Dado");
            // mago is the warehouse quantity and usato the second stock quantity. Saving gives two
            // magazzino rows for N1, with 5 and 2 pieces.
            Type(Field(form, "mago"), "5"); Type(Field(form, "usato"), "2");
            Tool(form, " Salva");
            Harness.Ui.WaitFor(() => Rows("SELECT Json FROM magazzino WHERE Codice='N1'").Select(r => (int)r["Quanto"]).OrderBy(q => q).SequenceEqual(new[] { 2, 5 }));
            // With no related code typed, the new article gets its own code as CodiceCorrelato.
            Assert.Equal("N1", (string)Rows("SELECT Json FROM articoli").Single()["CodiceCorrelato"]);

            Harness.Shown<ArticoliPage>();
            Tap(AppManager.Articoli, () => AppManager.Articoli.Page.Single(a => a.Codice == "N1"));
            form = Harness.Shown<NewArticoloPage>();
            var mago = Field(form, "mago");
            // The mago field is filled from the stock after the form opens, so the test waits for
            // 5 before overwriting it.
            Harness.Ui.WaitFor(() => mago.Text == "5");
            Type(mago, "7"); Type(Entry(form, 1), "Dado M6");
            Tool(form, " Salva");
            // Exactly one row for N1 must carry the new description, 7 pieces and the warehouse
            // position. This shows that edits to the form reach the existing warehouse stock row.
            Harness.Ui.WaitFor(() => Rows("SELECT Json FROM magazzino WHERE Codice='N1'").Count(r => (string)r["Descrizione"] == "Dado M6" && (int)r["Quanto"] == 7 && (string)r["Posizione"] == Mag) == 1);
        }

        [Fact]
        public void AnArticleNeedsCodeDescriptionAndAKnownRelatedCode()
        {
            var form = NewArticolo(Menu());
            Tool(form, " Salva");
            // An empty form is refused on code and description before any other check runs.
            Harness.SawDialog("Inserire il codice e la descrizione");
            Type(Entry(form, 0), "N2"); Type(Entry(form, 1), "Rondella"); Type(Field(form, "codicecorr"), "ZZ");
            Tool(form, " Salva");
            // A related code that matches no article is refused, and neither refusal writes an
            // article row.
            Harness.SawDialog("Codice correlato non trovato");
            Assert.Empty(Harness.Query("SELECT Id FROM articoli"));
        }

        [Fact]
        public void TheRelatedCodeIsPickedOnTheSelectionPage()
        {
            var vm = Menu();
            Add(AppManager.Articoli, Art("K1")); Add(AppManager.Articoli, Art("K2", "Bullone"));
            var form = NewArticolo(vm);
            Harness.Click(Button(form, "..."));
            var sel = Harness.Shown<SelectionPage>();
            // Searching for "bull" must match "Bullone", so the filter ignores case and leaves K2
            // as the only hit out of K1 and K2.
            Type(Harness.All<SearchBar>(sel)[0], "bull");
            var list = Harness.All<CollectionView>(sel)[0];
            Harness.Ui.WaitFor(() => list.ItemsSource.Cast<Articolo>().Count() == 1);
            // Selecting the article on the selection page writes its code back into the form's
            // related code field.
            Do(() => sel.SelectCommand.Execute(list.ItemsSource.Cast<Articolo>().First()));
            Harness.Ui.WaitFor(() => Field(form, "codicecorr").Text == "K2");
        }

        [Fact]
        public void AnArticlePrintsItsLabelAndChangingItsCodeRenamesItsStock()
        {
            var vm = Menu();
            // The EAN is set so that the label file can be checked for it.
            var art = Art("OLD"); art.Ean = "8001";
            Add(AppManager.Articoli, art);
            Add(AppManager.Stock, new Stock { Id = Guid.NewGuid().ToString(), Codice = "OLD", CodiceCorrelato = "OLD", Posizione = Mag, Quanto = 3 });
            var form = EditArticolo(vm, "OLD");
            Tool(form, " Etichetta");
            var file = Path.Combine(Harness.Out, "etichetta_OLD.txt");
            // The label is written to Harness.Out as etichetta_ followed by the code plus .txt;
            // the test waits for the file because it appears asynchronously.
            Harness.Ui.WaitFor(() => File.Exists(file));
            Assert.Contains("8001", File.ReadAllText(file));
            // Two replies, a yes and the new code, are set up before the click on Cambia Codice
            // that asks for them.
            Harness.Answer("Si", "NEW");
            Harness.Click(Button(form, "Cambia Codice"));
            // The rename reaches both the warehouse stock row and the article, and no article with
            // the old code remains.
            Harness.Ui.WaitFor(() => Harness.Query("SELECT Id FROM magazzino WHERE Codice='NEW'").Count == 1);
            Assert.Single(Harness.Query("SELECT Id FROM articoli WHERE Codice='NEW'"));
            Assert.Empty(Harness.Query("SELECT Id FROM articoli WHERE Codice='OLD'"));
        }

        [Fact]
        public void AToolIsSavedWithItsWarehouseQuantity()
        {
            var vm = Menu();
            Open(vm, "anag_att");
            Tool(Harness.Shown<AttrezziPage>(), " Nuovo");
            var form = Harness.Shown<NewAttrezzoPage>();
            Tool(form, " Salva");
            Harness.SawDialog("Inserire il codice e la descrizione");
            Type(Entry(form, 0), "T1"); Type(Entry(form, 1), "Trapano"); Type(Field(form, "mago"), "3");
            Tool(form, " Salva");
            Harness.Shown<AttrezziPage>();
            // Saving the tool with mago 3 stores an attrezzatura row at the warehouse position
            // with 3 pieces.
            Harness.Ui.WaitFor(() => Rows("SELECT Json FROM attrezzatura WHERE Codice='T1'").Any(r => (string)r["Posizione"] == Mag && (int)r["Quanto"] == 3));
            Tap(AppManager.Attrezzi, () => AppManager.Attrezzi.Page.Single(a => a.Codice == "T1"));
            var mago = Field(Harness.Shown<NewAttrezzoPage>(), "mago");
            Harness.Ui.WaitFor(() => mago.Text == "3");

            // On a new start the tool's page loads the tool stock itself.
            Open(Menu(keepData: true), "anag_att");
            Harness.Shown<AttrezziPage>();
            // After the restart the tools must have loaded before the tap can find T1.
            Harness.Ui.WaitFor(() => AppManager.Attrezzi.IsLoaded);
            Tap(AppManager.Attrezzi, () => AppManager.Attrezzi.Page.Single(a => a.Codice == "T1"));
            mago = Field(Harness.Shown<NewAttrezzoPage>(), "mago");
            Harness.Ui.WaitFor(() => mago.Text == "3");
        }

        [Fact]
        public void AStaffMemberNeedsNameUserAndThePasswordTwice()
        {
            var vm = Menu();
            Add(AppManager.Mezzi, new Furgone { Id = Guid.NewGuid().ToString(), Targa = "AB123CD" });
            Open(vm, "anag_dip");
            Tool(Harness.Shown<DipendentiPage>(), " Nuovo");
            var form = Harness.Shown<NewDipendentePage>();
            Tool(form, " Salva");
            // Checks run in a fixed order, and each save stops at the first one that fails:
            // password given twice, then passwords equal, then user name, then first and last
            // name.
            Harness.SawDialog("Indicare una password e ripeterla");
            Type(Field(form, "pwd"), "pw"); Type(Field(form, "pwd_conferma"), "px");
            Tool(form, " Salva");
            Harness.SawDialog("Le password non coincidono");
            Type(Field(form, "pwd_conferma"), "pw");
            Tool(form, " Salva");
            Harness.SawDialog("Inserire il nome utente");
            // The fifth Entry on the staff form holds the user name.
            Type(Entry(form, 4), "mario");
            Tool(form, " Salva");
            Harness.SawDialog("Inserire il nome e il cognome");
            Type(Entry(form, 0), "Mario"); Type(Entry(form, 1), "Rossi");
            // Index 0 selects the only van, AB123CD, added above. Its plate is stored on the staff
            // record as TargaMezzo, and the password is stored as typed.
            Do(() => form.FindByName<Picker>("targhe").SelectedIndex = 0);
            Tool(form, " Salva");
            Harness.Ui.WaitFor(() => Rows("SELECT Json FROM dipendenti").Any(r => (string)r["TargaMezzo"] == "AB123CD" && (string)r["Password"] == "pw"));
        }

        [Fact]
        public void ASupplierNeedsAName()
        {
            Open(Menu(), "anag_forni");
            var list = Harness.Shown<FornitoriPage>();
            // The suppliers list carries the title Archivio Fornitori.
            Assert.Equal("Archivio Fornitori", Harness.Ui.Invoke(() => list.Title));
            Tool(list, " Nuovo");
            var form = Harness.Shown<NewFornitorePage>();
            Tool(form, " Salva");
            Harness.SawDialog("Inserire il nome del fornitore");
            Type(Entry(form, 0), "Acme");
            Tool(form, " Salva");
            Harness.Ui.WaitFor(() => Harness.Query("SELECT Id FROM fornitori WHERE Nome='Acme'").Count == 1);
        }

        [Fact]
        public void AVanNeedsAPlateStoredUpperCase()
        {
            Open(Menu(), "anag_mezzi");
            Tool(Harness.Shown<MezziPage>(), " Nuovo");
            var form = Harness.Shown<NewMezzoPage>();
            Tool(form, " Salva");
            Harness.SawDialog("Inserire la targa del veicolo");
            // The plate is the third Entry. It is typed in lower case and found in upper case in
            // the mezzi table.
            Type(Entry(form, 2), "ab123cd");
            Tool(form, " Salva");
            Harness.Ui.WaitFor(() => Harness.Query("SELECT Targa FROM mezzi").Contains("AB123CD"));
        }

        [Fact]
        public void ImportingArticlesAddsNewOnesUpdatesKnownOnesAndStocksThem()
        {
            var vm = Menu();
            Add(AppManager.Fornitori, new Fornitore { Id = "F1", Nome = "Acme" });
            Add(AppManager.Articoli, Art("K1", "Vecchia"));
            // N1 is new, K1 is already known, and Z1 has quantity 0. Z1 is not created at all, K1
            // gets its description replaced, and N1 and K1 get warehouse stock equal to their
            // Quanto.
            Csv("articoli.csv", "Codice;Descrizione;Quanto\nN1;Nuovo;4\nK1;Nuova;2\nZ1;Zero;0\n");
            Open(vm, "import_art");
            Harness.SawDialog("Importazione completata");
            // The only stored supplier, F1, becomes the supplier of the new article.
            Assert.Equal("F1", (string)Rows("SELECT Json FROM articoli WHERE Codice='N1'").Single()["Idfornitore"]);
            Assert.Equal("Nuova", (string)Rows("SELECT Json FROM articoli WHERE Codice='K1'").Single()["Descrizione"]);
            Assert.Empty(Harness.Query("SELECT Id FROM articoli WHERE Codice='Z1'"));
            // LIKE on the Json finds the rows that mention the warehouse position. The expected
            // result is K1 with 2 and N1 with 4, with no row for Z1.
            Assert.Equal(new[] { "K1 2", "N1 4" }, Rows($"SELECT Json FROM magazzino WHERE Json LIKE '%{Mag}%'")
                .Select(r => r["Codice"] + " " + r["Quanto"]).OrderBy(s => s));
        }

        [Fact]
        public void AnImportOnAFreshStartUpdatesAKnownArticleInPlace()
        {
            // The first run only seeds the data. The second keeps it, so the import meets K1 as
            // loaded from the database and must update that row rather than add a second one.
            Menu();
            Add(AppManager.Fornitori, new Fornitore { Id = "F1", Nome = "Acme" });
            Add(AppManager.Articoli, Art("K1", "Vecchia"));
            var vm = Menu(keepData: true);
            Csv("articoli.csv", "Codice;Descrizione;Quanto\nK1;Nuova;2\n");
            Open(vm, "import_art");
            Harness.SawDialog("Importazione completata");
            Assert.Equal("Nuova", (string)Rows("SELECT Json FROM articoli WHERE Codice='K1'").Single()["Descrizione"]);
        }

        [Fact]
        public void AnImportReadsAccentsNeedsNoSupplierAndReportsABadRow()
        {
            var vm = Menu();
            // "Perché" reading back intact shows the 1252 bytes were decoded. No supplier exists
            // in this test, so Idfornitore stays null.
            Csv("articoli.csv", "Codice;Descrizione;Quanto\nN1;Perché;4\n");
            Open(vm, "import_art");
            Harness.SawDialog("Importazione completata");
            var n1 = Rows("SELECT Json FROM articoli WHERE Codice='N1'").Single();
            Assert.Equal(("Perché", null), ((string)n1["Descrizione"], (string)n1["Idfornitore"]));
            // "tre" is not a number, so the import ends with an Errore dialog, and the view model
            // must still leave its busy state afterwards.
            Csv("rotto.csv", "Codice;Descrizione;Quanto\nN2;Vite;tre\n");
            Open(vm, "import_art");
            Harness.SawDialog("Errore");
            Harness.Ui.WaitFor(() => !vm.IsBusy);
        }

        [Fact]
        public void ThePriceListUpdatesKnownArticlesAndTheirStock()
        {
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            // The thread culture is set to en-US, yet 12,50 must give 12.5 and 1.234,50 must give
            // 1234.5. The price parse therefore does not follow the thread's culture: a comma is
            // the decimal mark and a dot groups thousands. The old culture is restored in finally
            // because the setting is process-wide.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
            try
            {
                var vm = Menu();
                // K1 has an empty description, which the price list fills with Bullone. K2 gets
                // "abc" as its price and so stays at 0.
                Add(AppManager.Articoli, Art("K1", "")); Add(AppManager.Articoli, Art("K2")); Add(AppManager.Articoli, Art("K3"));
                // The warehouse stock row of K1 must take the new price as well.
                Add(AppManager.Stock, new Stock { Id = Guid.NewGuid().ToString(), Codice = "K1", Posizione = Mag, Quanto = 1 });
                Csv("listino.csv", "Cod;Desc;Prezzo\nK1;Bullone;12,50\nK2;Vite;abc\nK3;Vite;1.234,50\n");
                Open(vm, "update_art");
                // The column mapping page shows three pickers, one per column needed. Their
                // arrival shows the file was read.
                Harness.Ui.WaitFor(() => Harness.All<Picker>(Phone.Screen.Top).Count == 3);
                var map = Phone.Screen.Top;
                Harness.Click(Button(map, "Conferma"));
                // Confirming before every column is chosen is refused.
                Harness.SawDialog("Seleziona tutte le colonne");
                var pickers = Harness.All<Picker>(map);
                // Each picker takes the option at its own index, pairing code, description and
                // price with the file's columns in order.
                Do(() => { for (int i = 0; i < 3; i++) pickers[i].SelectedIndex = i; });
                Harness.Click(Button(map, "Conferma"));
                Harness.SawDialog("Aggiornamento completato");
                var k1 = Rows("SELECT Json FROM articoli WHERE Codice='K1'").Single();
                Assert.Equal((12.5m, "Bullone"), ((decimal)k1["Prezzo"], (string)k1["Descrizione"]));
                Assert.Equal(12.5m, (decimal)Rows("SELECT Json FROM magazzino WHERE Codice='K1'").Single()["Prezzo"]);
                Assert.Equal(0m, (decimal)Rows("SELECT Json FROM articoli WHERE Codice='K2'").Single()["Prezzo"]);
                Assert.Equal(1234.5m, (decimal)Rows("SELECT Json FROM articoli WHERE Codice='K3'").Single()["Prezzo"]);
            }
            finally { CultureInfo.DefaultThreadCurrentCulture = culture; }
        }

        [Fact]
        public void ThePriceListStopsOnAnnullaAndOnAnEmptyFile()
        {
            var vm = Menu();
            Add(AppManager.Articoli, Art("K1"));
            Csv("listino.csv", "Cod;Desc;Prezzo\nK1;Vite;9\n");
            Open(vm, "update_art");
            Harness.Ui.WaitFor(() => Harness.All<Picker>(Phone.Screen.Top).Count == 3);
            // Annulla returns to the menu without applying anything.
            Harness.Click(Button(Phone.Screen.Top, "Annulla"));
            Harness.Shown<ItemsPage>();
            Csv("vuoto.csv", "");
            Open(vm, "update_art");
            Harness.SawDialog("File vuoto");
            // K1's price is still 0, and no completion dialog was ever shown, so neither the
            // cancelled mapping nor the empty file changed anything.
            Assert.Equal(0m, (decimal)Rows("SELECT Json FROM articoli WHERE Codice='K1'").Single()["Prezzo"]);
            // Dialogs.Shown is read under its own lock.
            lock (Dialogs.Shown) Assert.DoesNotContain(Dialogs.Shown, d => d.Contains("Aggiornamento completato"));
        }
    }
}

/*
 * Holds the app's global state and starts it up. Init or InitAsync resolves the IAdapter through
 * DependencyService, creates one view model per data area in static properties, starts loading a
 * few of them, then raises Initiated. Init also starts two timers that, for admins only, reload
 * stock and poll the adapter for the latest Preventivi date, showing a tappable overlay on the
 * current page. Login goes through CheckUser, which sets Operatore, IsAdmin and CurrentDipendente;
 * LogIn saves the accepted credentials in a local database that IsLogged reads back on later
 * starts. Media files are uploaded over FTPS and indexed in a shared data store keyed by the
 * Manutenzione field.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.IO;
using System.Collections;
using DraveRen.Persist;
using DraveRen.Models;
using DraveRen.ViewModels;
using DraveRen.Views;
using DraveRen.Models.DB;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Xamarin.Essentials;

namespace DraveRen.Services
{
	/// <summary>
	/// Static, so every member is process-wide state. Init or InitAsync must run before the view
	/// model properties are read, Dipendenti in particular, which IsLogged and CheckUser depend on.
	/// </summary>
	public static class AppManager
	{
        public static TaskScheduler UiContext { get; internal set; }
        public static IAdapter PrimaryAdapter;
        /// <summary>
        /// These three values are read once, when the class is first used, from environment
        /// variables, with built-in strings used when a variable is unset.
        /// </summary>
        public static readonly string API_User = Environment.GetEnvironmentVariable("DRAVEREN_API_USER") ?? "<API_USER>";
        public static readonly string API_Key = Environment.GetEnvironmentVariable("DRAVEREN_API_KEY") ?? "<API_KEY>";
        public static readonly string API_Password = Environment.GetEnvironmentVariable("DRAVEREN_API_PASSWORD") ?? "<API_PASSWORD>";
        public const uint API_Port = 53306;
        public const string API_Server = "dbserver.example";
        /// <summary>
        /// Set to true by Init and InitAsync once the first load commands have been started, not
        /// necessarily finished.
        /// </summary>
        public static bool IsLoaded = false;

        public static event EventHandler Initiated;

        public static ILogger Logger { get; set; }

        public static MezziViewModels Mezzi { get; set; }
        public static DipendentiViewModel Dipendenti { get; set; }
        public static FornitoriViewModel Fornitori { get; set; }
        public static ArticoliViewModel Articoli { get; set; }
        public static AttrezziViewModel Attrezzi { get; set; }
        public static StockViewModel Stock { get; set; }
        public static BolleViewModel Bolle { get; set; }
        public static StockAttrezziViewModel StockAttrezzi { get; set; }
        public static SpostamentiViewModel Spostamenti { get; set; }
        public static OrdiniViewModel Ordini { get; set; }
        public static RichiesteViewModel Richieste { get; set; }
        public static ManutenzioniViewModel Manutenzioni { get; set; }
        public static PreventiviViewModel Preventivi { get; set; }
        public static bool IsAdmin { get; set; }
        public const string GUI_MAGAZZINO = "37a4555f-b60c-458e-8910-d14dc9b7b6ed";
        public const string GUI_CLIENTE = "55537a4f-0cb6-48e5-8095-d9b14dc7edb6";
        public const string GUI_USATO = "d2f6d310-1930-48b4-8a3a-3990072a05df6";
        public const string DatabaseFilename = "draveren_locale.db3";
        /// <summary>
        /// Recomputed on each read as the local application data folder plus draveren_locale.db3;
        /// this is the file LogIn writes and IsLogged reads.
        /// </summary>
        public static string DatabasePath {
            get
            {
                string basePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                return Path.Combine(basePath, DatabaseFilename);
            }
        }
       

        /// <summary>
        /// CheckUser first sets this to the username being checked, then replaces it with the
        /// matched employee's Utente; a failed check leaves the typed username in place.
        /// </summary>
        public static string Operatore { get; set; }
        public static Dipendente CurrentDipendente { get; private set; }

        /// <summary>
        /// Both timers are created when the class loads but only Init starts them; InitAsync leaves
        /// them stopped.
        /// </summary>
        static System.Timers.Timer _th_magazzino = new System.Timers.Timer();
        static System.Timers.Timer _th_preventivi = new System.Timers.Timer();

        /// <summary>
        /// Inizializza i dati per la connessione col database
        /// </summary>
        public static void Init()
        {
            // DependencyService must have an IAdapter implementation registered, or ada is null
            // and the Init call on the next line throws.
            IAdapter ada = DependencyService.Get<IAdapter>();
            ada.Init(API_Server);
            PrimaryAdapter = ada;
            Mezzi = new MezziViewModels();
            Dipendenti = new DipendentiViewModel();
            Fornitori = new FornitoriViewModel();
            Articoli = new ArticoliViewModel();
            Stock = new StockViewModel();
            Bolle = new BolleViewModel();
            Attrezzi = new AttrezziViewModel();
            StockAttrezzi = new StockAttrezziViewModel();
            Spostamenti = new SpostamentiViewModel();
            Richieste = new RichiesteViewModel();
            Ordini = new OrdiniViewModel();
            Manutenzioni = new ManutenzioniViewModel();
            Preventivi = new PreventiviViewModel();
            // Only these five view models are loaded here; Articoli, Stock and the rest stay empty
            // until their own LoadItemsCommand runs.
            Mezzi.LoadItemsCommand.Execute(null);
            Fornitori.LoadItemsCommand.Execute(null);
            Dipendenti.LoadItemsCommand.Execute(null);
            Richieste.LoadItemsCommand.Execute(null);
            Ordini.LoadItemsCommand.Execute(null);
            IsLoaded = true;
            
            // 1000 × 60 × 30 = 1,800,000 ms, i.e. 30 minutes. With no SynchronizingObject set, the
            // handler runs on a thread-pool thread.
            _th_magazzino.Interval = 1000 * 60 * 30;
            _th_magazzino.Elapsed += (sender, ee) =>
            {
                if (!IsAdmin) return;
                // Stock reloads only when the hour is 7 through 19. At 06:45 hh is 6 and the tick
                // is skipped; at 19:30 hh is 19 and the reload runs.
                var hh = DateTime.Now.TimeOfDay.Hours;
                if (hh>6 && hh<20)
                 Stock.LoadItemsCommand.Execute(null);
            };
            _th_magazzino.Start();

            // 1000 × 60 × 15 = 900,000 ms, i.e. 15 minutes.
            _th_preventivi.Interval = 1000 * 60 * 15;
            _th_preventivi.Elapsed += async (sender, ee) =>
            {
                if (!IsAdmin) return;
                var pu=new PersistUnit();
                pu.Name="Preventivi";
                // Asks the adapter for the LAST value of the Preventivi unit; the result's
                // ToString text is then parsed as a date.
                var preventivi = await PrimaryAdapter.ExecuteSpecialAsync("LAST",pu);
                DateTime ultimadata;
                // If parsing fails, ultimadata stays DateTime.MinValue, which is never later than
                // data_precedente, so no toast appears.
                DateTime.TryParse(preventivi.ToString(), out ultimadata);
                // Only dates after the stored mark notify. A last date of 10:05 against a mark of
                // 09:50 shows the toast and moves the mark to 10:05; a later tick that still
                // returns 10:05 stays silent.
                if (ultimadata > data_precedente)
                {
                    data_precedente = ultimadata;
                    // The overlay changes page content, so it is marshalled from the timer thread
                    // onto the main thread.
                    MainThread.BeginInvokeOnMainThread(() => ShowToastInternal("Sono presenti preventivi nuovi o modificati"));
                }
            };
            _th_preventivi.Start();

            // Raised with a null sender and null args, so handlers cannot tell whether Init or
            // InitAsync raised it.
            Initiated?.Invoke(null, null);
        }

        private static void ShowToastInternal(string v)
        {
            // Works on the page shown in the Shell, unwrapping a TabbedPage to its selected tab. A
            // page that is not a ContentPage gets no toast.
            var x = global::Xamarin.Forms.Shell.Current.CurrentPage;
            if (x is TabbedPage tp)
            {
                x = tp.CurrentPage as ContentPage;
            }
            var toast = new ToastOverlay();
            toast.SetMessage(v);
            toast.ToastTapped += Toast_ToastTapped;
            if (x is ContentPage cp)
            {
                if (cp.Content is Grid grid)
                {
                    // A two-child Grid whose second child is a ToastOverlay means a toast is
                    // already showing, so a second one is not stacked.
                    if (grid.Children.Count == 2 && grid.Children[1] is ToastOverlay)
                        return;
                }
            }
            if (x is ContentPage pagina)
            {
                var orig = pagina.Content;
                // Content is cleared first so the original view is detached from the page before
                // it is added to the grid.
                pagina.Content = null;
                var griglia = new Grid();
                // Both children sit in the grid's default cell, so the toast, added last, is drawn
                // over the original content.
                griglia.Children.Add(orig);
                griglia.Children.Add(toast);
                pagina.Content = griglia;
            }
        }

        /// <summary>
        /// Undoes ShowToastInternal. The grid's first child becomes the page content again only
        /// while the grid holds exactly two children, one of them the tapped toast; any other
        /// layout is left unchanged.
        /// </summary>
        private static void Toast_ToastTapped(object sender, EventArgs e)
        {
            var x = global::Xamarin.Forms.Shell.Current.CurrentPage;
            if (x is TabbedPage tp)
            {
                x = tp.CurrentPage as ContentPage;
            }
            if (x is ContentPage cp)
            {
                if (cp.Content is Grid grid)
                {
                    if (grid.Children.Count == 2 && grid.Children.Contains(sender as ToastOverlay))
                    {
                        // The original view is removed from the grid before it is assigned back,
                        // so it has no parent when it becomes the page content again.
                        var orig = grid.Children[0];
                        grid.Children.Remove(orig);
                        cp.Content = orig;
                    }
                }
            }
        }

        /// <summary>
        /// Inizializza i dati per la connessione col database
        /// </summary>
        public static async Task InitAsync()
        {
            IAdapter ada = DependencyService.Get<IAdapter>();
            ada.Init(API_Server);
            PrimaryAdapter = ada;
            Mezzi = new MezziViewModels();
            Dipendenti = new DipendentiViewModel();
            Fornitori = new FornitoriViewModel();
            Articoli = new ArticoliViewModel();
            Stock = new StockViewModel();
            Bolle = new BolleViewModel();
            Attrezzi = new AttrezziViewModel();
            StockAttrezzi = new StockAttrezziViewModel();
            Spostamenti = new SpostamentiViewModel();
            Richieste = new RichiesteViewModel();
            Ordini = new OrdiniViewModel();
            Manutenzioni = new ManutenzioniViewModel();
            Preventivi = new PreventiviViewModel();
            // BeginInvokeOnMainThread only queues the loads and returns without waiting, so this
            // await finishes once they are queued. IsLoaded can therefore be true before any data
            // arrives. No timers are started here.
            await Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Mezzi.LoadItemsCommand.Execute(null);
                    Fornitori.LoadItemsCommand.Execute(null);
                    Dipendenti.LoadItemsCommand.Execute(null);
                    Richieste.LoadItemsCommand.Execute(null);
                    Ordini.LoadItemsCommand.Execute(null);
                });
            });
            IsLoaded = true;
            Initiated?.Invoke(null, null);
        }

        /// <summary>
        /// Shared by all media methods. Each one initialises it on first use with the media_store
        /// name and a single string field, Manutenzione, that links a media record to its owner id.
        /// </summary>
        static IDataStore<Item> dataStore = new UniversalDataStore<Item>();

        internal static async Task AddMediaRicambi(string id, FileResult file)
        {
            if (!dataStore.IsInit)
            {
                var datafields = new List<PersistFieldInfo>();
                datafields.Add(new PersistFieldInfo() { Name = "Manutenzione", Tipo = typeof(string) });
                await dataStore.InitAsync("media_store", datafields);
            }
            string path = Path.GetTempFileName();

            // The upload is an FTP STOR in passive mode with SSL enabled, sent to the host from
            // MediaHost(0). The file stream is copied into the request stream, and both are
            // disposed before the record is written.
            FtpWebRequest wc = (FtpWebRequest)WebRequest.Create("ftp://" + MediaHost(0) + "/web/scan_2584altd88/" + file.FileName);
            wc.Method = "STOR";
            wc.UsePassive = true;
            wc.EnableSsl = true;

            wc.Credentials = new NetworkCredential(Environment.GetEnvironmentVariable("DRAVEREN_FTP_USER") ?? "<FTP_USER>",
                Environment.GetEnvironmentVariable("DRAVEREN_FTP_PASSWORD") ?? "<FTP_PASSWORD>");
            using (var stream = await file.OpenReadAsync())
            {
                using (Stream ctStream = wc.GetRequestStream())
                {
                    await stream.CopyToAsync(ctStream);
                }
            }
            
            // The record points at the same FileName on the HTTPS host from MediaHost(1). For
            // example, owner id M12 and photo.jpg give an Item with a new Guid Id, Nome M12, the
            // https URL as Descrizione, and Manutenzione = M12.
            var url = new Uri("https://" + MediaHost(1) + "/scan_2584altd88/" + file.FileName);
            Hashtable specialFields = new Hashtable();
            specialFields.Add("Manutenzione", id);
            await dataStore.AddItemAsync(new Item()
            {
                Id = Guid.NewGuid().ToString(),
                Nome = id,
                Descrizione = url.ToString()
            }, specialFields);
        }

        /// <summary>
        /// The media server's FTP (0) or HTTPS (1) host: DRAVEREN_MEDIA = "ftphost[:port] [httpshost[:port]]", else media.example.
        /// </summary>
        static string MediaHost(int i)
        {
            var h = (Environment.GetEnvironmentVariable("DRAVEREN_MEDIA") ?? "media.example").Split(' ');
            // Math.Min caps the index. With only media.example, both 0 and 1 return media.example;
            // with "ftp.host web.host", 1 returns web.host.
            return h[Math.Min(i, h.Length - 1)];
        }

        internal static async Task DeleteMediaRicambi(string id, string img)
        {
            if (!dataStore.IsInit)
            {
                var datafields = new List<PersistFieldInfo>();
                datafields.Add(new PersistFieldInfo() { Name = "Manutenzione", Tipo = typeof(string) });
                await dataStore.InitAsync("media_store", datafields);
            }
            // The id is passed straight to DeleteItemAsync as the record key; records written by
            // AddMediaRicambi are keyed by their Guid Id, not by the owner id.
            await dataStore.DeleteItemAsync(id);
        }

        internal static async Task<List<Item>> GetMediaRicambi(string id)
        {
            if (!dataStore.IsInit)
            {
                var datafields = new List<PersistFieldInfo>();
                datafields.Add(new PersistFieldInfo() { Name = "Manutenzione", Tipo = typeof(string) });
                await dataStore.InitAsync("media_store", datafields);
            }
            var param = new List<string>();
            // Single quotes are doubled inside the literal, so O'Neil becomes 'O''Neil'. A null id
            // gives the filter Manutenzione = ''.
            param.Add("Manutenzione = '" + id?.Replace("'", "''") + "'");
            var Items = await dataStore.GetItemsAsyncDirect(param.ToArray());
            return Items;
        }

        /// <summary>
        /// The Preventivi variants reuse the Ricambi methods and the same Manutenzione field, so
        /// both kinds of media share one store and one id space.
        /// </summary>
        internal static async Task AddMediaPreventivi(string id, FileResult file)
        {
            await AddMediaRicambi(id, file);
        }

        internal static async Task DeleteMediaPreventivo(string id, string img)
        {
            await DeleteMediaRicambi(id, img);
        }

        internal static async Task<List<Item>> GetMediaPreventivi(string id)
        {
            var Items = await GetMediaRicambi(id);
            return Items;
        }

        internal static async Task<bool> IsLogged()
        {
            // LogIn keeps at most one row in this table, so the first row is the saved user.
            LocalDB<UserDB> store = new LocalDB<UserDB>(DatabasePath);
            var listaItems = await store.GetItemsAsync();
            if (listaItems.Count() == 0) return false;
            var ute = listaItems[0];
            if (CheckUser(ute)) return true;
            // A technician is checked against Dipendenti, which Init loads in the background; an
            // admin's check needs no staff list.
            while (!Dipendenti.IsLoaded) await Task.Delay(100);
            return CheckUser(ute);
        }

        /// <summary>
        /// The mark the Preventivi poll compares against. It is set when the class loads and moves
        /// forward only when a later date is seen.
        /// </summary>
        private static DateTime data_precedente=DateTime.Now;

        /// <summary>
        /// The admins' password: the DRAVEREN_ADMIN_PASSWORD setting, else the built-in one.
        /// </summary>
        static string AdminPassword => Environment.GetEnvironmentVariable("DRAVEREN_ADMIN_PASSWORD") ?? "<ADMIN_PASSWORD>";

        /// <summary>
        /// Checking also changes shared state. Every branch overwrites IsAdmin and
        /// CurrentDipendente, so a failed check clears any earlier login. Usernames are trimmed and
        /// lowercased before comparison, so " Admin " matches admin.
        /// </summary>
        private static bool CheckUser(UserDB ute)
        {
            Operatore = ute.Username;
            if (ute.Username.Trim().ToLower() == "superadmin" && ute.Password.Trim() == AdminPassword)
            {
                IsAdmin = true;
                // Admins have no entry in the staff list, so a Dipendente with a new Guid Id
                // stands in for them for this session.
                CurrentDipendente = new Dipendente { Nome = "Super amministratore", Id = Guid.NewGuid().ToString(), Utente = "superadmin" };
                return true;
            }
            else if (ute.Username.Trim().ToLower() == "admin" && ute.Password == AdminPassword)
            {
                IsAdmin = true;
                CurrentDipendente = new Dipendente { Nome = "Amministratore", Id = Guid.NewGuid().ToString(), Utente = "admin" };
                return true;
            }
            else
            {
                IsAdmin = false;
                // Employees are matched against the loaded Dipendenti on Utente (trimmed,
                // lowercased) and Password (trimmed). Entries with a null Utente or Password never
                // match.
                var dip = Dipendenti.Items.FirstOrDefault(o => o.Utente?.Trim().ToLower() == ute.Username.Trim().ToLower() && o.Password?.Trim() == ute.Password.Trim());
                CurrentDipendente = dip;
                if (dip == null) return false;
                Operatore = dip.Utente;
                return true;
            }
        }

        internal static async Task<bool> LogIn(string user, string password)
        {
            var ute = new UserDB
            {
                Password = password,
                Username = user
            };
            // Credentials are saved only after a successful check. The store is cleared first, so
            // IsLogged finds exactly this user on the next start.
            if (CheckUser(ute))
            {
                LocalDB<UserDB> store = new LocalDB<UserDB>(DatabasePath);
                await store.ClearAsync();
                await store.SaveItemAsync(ute);
                return true;
            }
            return false;
        }


    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DraveRen.Models.DB;
using DraveRen.Platform;
using DraveRen.Services;
using DraveRen.Views;
using MySqlConnector;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DraveRen.Tests
{
    /// <summary>
    /// Starts DraveRen on the platform stand-in, as a phone would, against an emptied test database.
    /// </summary>
    public static class Harness
    {
        public const string AdminPassword = "<ADMIN_PASSWORD>";
        static App app;

        static Harness()
        {
            if (Environment.GetEnvironmentVariable("DRAVEREN_DB") == null)
                Environment.SetEnvironmentVariable("DRAVEREN_DB",
                    "Server=127.0.0.1;Port=3306;Database=draveren_test;User ID=draveren;Password=draveren");
            var home = Path.Combine(Path.GetTempPath(), "draveren-tests-" + Environment.ProcessId);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
            Environment.SetEnvironmentVariable("DRAVEREN_OUT", Path.Combine(home, "out"));
            Directory.CreateDirectory(Path.Combine(home, "data"));
            Phone.Init();
        }

        public static MainLoop Ui => Phone.Loop;
        public static string Out => Environment.GetEnvironmentVariable("DRAVEREN_OUT");

        /// <summary>
        /// A fresh start of the app: empty database (unless keepData), remembered login as given
        /// (null: nobody), and the platform named.
        /// </summary>
        public static App Start(string login = null, string password = null, string platform = "UWP", bool keepData = false)
        {
            Phone.Init(platform);
            if (!keepData) EmptyDatabase();
            var remembered = new LocalDB<UserDB>(AppManager.DatabasePath);
            remembered.ClearAsync().Wait();
            if (login != null)
                remembered.SaveItemAsync(new UserDB { Username = login, Password = password }).Wait();
            // What a new process starts with.
            Ui.Invoke(() =>
            {
                if (app != null) MessagingCenter.Unsubscribe<Exception>(app, "Error");
                AppManager.IsAdmin = false;
                typeof(AppManager).GetProperty("CurrentDipendente").SetValue(null, null);
                typeof(HomeTabbedPage).GetField("first_time", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
                typeof(AppManager).GetField("dataStore", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new UniversalDataStore<Models.Item>());
                lock (Dialogs.Shown) Dialogs.Shown.Clear();
                Dialogs.Answers.Clear();
                return true;
            });
            app = (App)Phone.Load(() => new App());
            // With a remembered login, Home logs the user in as it appears.
            if (login != null) Ui.WaitFor(() => AppManager.CurrentDipendente != null);
            return app;
        }

        /// <summary>Waits until the page shown (the selected tab, for tabbed pages) is a T.</summary>
        public static T Shown<T>(int seconds = 30) where T : Page
        {
            Ui.WaitFor(() => Phone.Screen.Shown is T || Phone.Screen.Top is T, seconds);
            return Ui.Invoke(() => Phone.Screen.Shown as T ?? Phone.Screen.Top as T);
        }

        public static void GoTo(string route) => Ui.Run(() => Shell.Current.GoToAsync(route));

        /// <summary>Waits until a dialog whose text contains the given text has been shown.</summary>
        public static void SawDialog(string text, int seconds = 30) =>
            Ui.WaitFor(() => { lock (Dialogs.Shown) return Dialogs.Shown.Any(d => d.Contains(text)); }, seconds);

        public static void Answer(params string[] answers)
        {
            foreach (var a in answers) Dialogs.Answers.Enqueue(a);
        }

        public static void Tap(ToolbarItem item) => Ui.Invoke(() => { ((IMenuItemController)item).Activate(); return true; });

        public static void Click(Button button) => Ui.Invoke(() => { ((IButtonController)button).SendClicked(); return true; });

        /// <summary>The elements of type T under root, in tree order.</summary>
        public static List<T> All<T>(Element root) where T : Element => Ui.Invoke(() =>
        {
            var found = new List<T>();
            void Walk(Element e)
            {
                if (e is T t) found.Add(t);
                foreach (var child in ((IElementController)e).LogicalChildren) Walk(child);
            }
            Walk(root);
            return found;
        });

        /// <summary>Runs a query on the test database and returns the first column of each row.</summary>
        public static List<object> Query(string sql)
        {
            using (var connection = new MySqlConnection(Environment.GetEnvironmentVariable("DRAVEREN_DB")))
            {
                connection.Open();
                using (var command = new MySqlCommand(sql, connection))
                using (var reader = command.ExecuteReader())
                {
                    var rows = new List<object>();
                    while (reader.Read()) rows.Add(reader.GetValue(0));
                    return rows;
                }
            }
        }

        /// <summary>Holds a write lock on a table, so the app's reads of it wait until this is disposed.</summary>
        public static IDisposable Lock(string table)
        {
            var connection = new MySqlConnection(Environment.GetEnvironmentVariable("DRAVEREN_DB") + ";Pooling=false");
            connection.Open();
            new MySqlCommand("LOCK TABLES `" + table + "` WRITE", connection).ExecuteNonQuery();
            return connection;
        }

        static void EmptyDatabase()
        {
            var builder = new MySqlConnectionStringBuilder(Environment.GetEnvironmentVariable("DRAVEREN_DB"));
            var database = builder.Database;
            builder.Database = "";
            using (var connection = new MySqlConnection(builder.ConnectionString))
            {
                connection.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS `" + database + "`; CREATE DATABASE `" + database + "`", connection).ExecuteNonQuery();
            }
        }
    }
}

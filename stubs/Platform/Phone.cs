// Stand-in for the platform head's start (MainActivity / AppDelegate / UWP App): sets up the services
// above and loads the application as LoadApplication would.
using System;
using System.Reflection;
using System.Text;
using DraveRen.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DraveRen.Platform
{
    public static class Phone
    {
        public static MainLoop Loop { get; private set; }
        public static Screen Screen { get; private set; }

        /// <summary>Sets up the platform; the platform name comes from DRAVEREN_PLATFORM (default UWP).</summary>
        public static void Init(string platform = null)
        {
            if (Loop == null)
            {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                Loop = new MainLoop();
                Screen = new Screen(Loop);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                DependencyService.Register<IPrintEtichetta, LabelPrinter>();
                DependencyService.Register<IFileExporter, FileExporter>();
                Dialogs.Attach();
            }
            Device.PlatformServices = new PlatformServices(Loop,
                platform ?? Environment.GetEnvironmentVariable("DRAVEREN_PLATFORM") ?? "UWP");
        }

        /// <summary>Creates the application on the UI thread, starts it and shows its first page.</summary>
        public static Application Load(Func<Application> create)
        {
            return Loop.Invoke(() =>
            {
                var app = create();
                Application.Current = app;
                typeof(Application).GetMethod("SendStart", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(app, null);
                Screen.Attach(app);
                Screen.Refresh();
                return app;
            });
        }
    }
}

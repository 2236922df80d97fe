// Stand-in for Forms9Patch (not served on this machine): only the printing members DraveRen calls.
// The "printer" writes the WebView's HTML into the output folder (setting DRAVEREN_OUT) and records it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Forms9Patch
{
    public enum FailAction
    {
        ShowAlert,
        ThrowException
    }

    public static class WebViewPrintEffect
    {
        public static bool ApplyTo(WebView webView) => webView != null;
    }

    public static class PrintService
    {
        /// <summary>Files written so far, newest last.</summary>
        public static readonly List<string> Printed = new List<string>();

        public static async Task PrintAsync(WebView webView, string jobName, FailAction failAction = FailAction.ShowAlert)
        {
            try
            {
                var html = (webView?.Source as HtmlWebViewSource)?.Html ?? throw new InvalidOperationException("Nulla da stampare");
                var dir = Environment.GetEnvironmentVariable("DRAVEREN_OUT") ?? Path.Combine(Path.GetTempPath(), "draveren");
                Directory.CreateDirectory(dir);
                var file = Path.Combine(dir, string.Join("_", jobName.Split(Path.GetInvalidFileNameChars())) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".html");
                File.WriteAllText(file, html);
                lock (Printed) Printed.Add(file);
            }
            catch (Exception e) when (failAction == FailAction.ShowAlert)
            {
                await Application.Current.MainPage.DisplayAlert("Stampa", e.Message, "OK");
            }
        }
    }
}

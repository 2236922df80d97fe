// The host start: sets up the platform stand-ins, loads the app as LoadApplication would, starts it and
// prints the page shown once it stops changing.
using System;
using System.Threading;
using DraveRen.Platform;

Phone.Init();
Phone.Load(() => new DraveRen.App());
Xamarin.Forms.Page shown = null;
for (int still = 0; still < 20; still++)
{
    Thread.Sleep(100);
    var now = Phone.Screen.Shown;
    if (now != shown) { shown = now; still = 0; }
}
Console.WriteLine("Shown: " + shown?.GetType().Name + " \"" + Phone.Loop.Invoke(() => shown?.Title) + "\"");

// Stand-in for the platform's dialogs: answers DisplayAlert, DisplayActionSheet and DisplayPromptAsync
// from a queue the caller fills (nothing queued: Cancel, or null for a prompt), and records each dialog.
using System.Collections.Concurrent;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DraveRen.Platform
{
    public static class Dialogs
    {
        /// <summary>The user's next answers: the button pressed, the option chosen or the text typed.</summary>
        public static readonly ConcurrentQueue<string> Answers = new ConcurrentQueue<string>();

        /// <summary>Every dialog shown, as "title: message".</summary>
        public static readonly List<string> Shown = new List<string>();

        static readonly object subscriber = new object();

        internal static void Attach()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, "Xamarin.SendAlert", (page, a) =>
            {
                Record(a.Title + ": " + a.Message);
                // A one-button alert only informs: it takes no answer from the queue.
                a.SetResult(a.Accept != null && Answers.TryDequeue(out var answer) && answer == a.Accept);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, "Xamarin.ShowActionSheet", (page, a) =>
            {
                Record(a.Title + ": " + string.Join("|", a.Buttons));
                a.SetResult(Answers.TryDequeue(out var answer) ? answer : a.Cancel);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, "Xamarin.SendPrompt", (page, a) =>
            {
                Record(a.Title + ": " + a.Message);
                a.SetResult(Answers.TryDequeue(out var answer) ? answer : null);
            });
        }

        static void Record(string text)
        {
            lock (Shown) Shown.Add(text);
        }
    }
}

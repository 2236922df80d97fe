using System;
using System.Collections.Generic;
using DraveRen.Models;
using Xamarin.Forms;

namespace DraveRen.Views
{
    /// <summary>
    /// Modal shelf picker built in code: one entry for the external ("ESTERNI") shelf and one for
    /// the used-goods ("USATO") shelf. The buttons only call the actions; the caller pops the page.
    /// </summary>
    public class ChangeBox : ContentPage
    {
        public Action AbortAction { get; set; }
        public Action<IEnumerable<ScaffaleGruppo>> ConfirmAction { get; set; }

        public ChangeBox(Stock stock)
        {
            var stack = new StackLayout { Padding = 20 };

            stack.Children.Add(new Label
            {
                Text = stock?.Codice + " " + stock?.Descrizione,
                FontSize = 18,
                FontAttributes = FontAttributes.Bold
            });

            stack.Children.Add(new Label { Text = "Scaffale esterni:", Margin = new Thickness(0, 20, 0, 5) });
            var esterniEntry = new Entry { Text = stock?.ScaffaleEsterni };
            stack.Children.Add(esterniEntry);

            stack.Children.Add(new Label { Text = "Scaffale usato:", Margin = new Thickness(0, 10, 0, 5) });
            var usatoEntry = new Entry { Text = stock?.ScaffaleUsato };
            stack.Children.Add(usatoEntry);

            var confirmBtn = new Button { Text = "Conferma", Margin = new Thickness(0, 20, 0, 0) };
            var cancelBtn = new Button { Text = "Annulla" };
            stack.Children.Add(confirmBtn);
            stack.Children.Add(cancelBtn);

            Content = stack;

            confirmBtn.Clicked += (s, e) => ConfirmAction?.Invoke(new List<ScaffaleGruppo>
            {
                new ScaffaleGruppo { Description = "ESTERNI", Items = new List<Scaffale> { new Scaffale { Codice = esterniEntry.Text } } },
                new ScaffaleGruppo { Description = "USATO", Items = new List<Scaffale> { new Scaffale { Codice = usatoEntry.Text } } }
            });
            cancelBtn.Clicked += (s, e) => AbortAction?.Invoke();
        }
    }

    /// <summary>
    /// A group of shelves picked in ChangeBox; Description is "ESTERNI" or "USATO".
    /// </summary>
    public class ScaffaleGruppo
    {
        public string Description { get; set; }
        public IEnumerable<Scaffale> Items { get; set; }
    }

    public class Scaffale
    {
        public string Codice { get; set; }
    }
}

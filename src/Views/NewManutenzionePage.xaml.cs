/*
 * Builds the page that creates or edits one maintenance record (Manutenzione) and manages the
 * media files attached to it. A caller may set the static EditItem before creating the page to
 * edit an existing record; otherwise the page starts a new record tied to IdFurgone. The toolbar
 * handler checks the input, then saves, deletes or attaches a picked file through AppManager and
 * the shared ManutenzioniViewModel. LoadBitmapCollection rebuilds the media list after each
 * change, and each media row lets the user open or delete its file.
 */
using DraveRen.Helper;
using DraveRen.Models;
using DraveRen.Services;
using DraveRen.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.IO;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewManutenzionePage : ContentPage
    {
        /// <summary>
        /// Hand-off slot read once by the constructor, which then clears it so the next page opened
        /// starts a new record.
        /// </summary>
        public static Manutenzione EditItem;
        /// <summary>
        /// Vehicle id given to a new record; an existing record keeps its own vehicle.
        /// </summary>
        public static string IdFurgone;
        public Manutenzione Item { get; set; }
        public ManutenzioniViewModel _viewModel { get; set; }
        /// <summary>
        /// Media list from the latest load, one entry per attached file.
        /// </summary>
        private List<Item> images = null;

        public List<Furgone> Mezzi { get; set; }

        public event EventHandler<ImageSource> Picked = null;

        public NewManutenzionePage()
        {
            InitializeComponent();

            // A pending EditItem means edit mode; otherwise a fresh record gets a new Guid id,
            // today's date and Nuovo set to true.
            if (EditItem != null)
            {
                Item = EditItem;
                EditItem = null;
            }
            else
                Item = new Manutenzione { Id = Guid.NewGuid().ToString(), Nuovo = true, Data = DateTime.Now, Furgone = IdFurgone };
            Mezzi = AppManager.Mezzi.Items.ToList();
            _viewModel = AppManager.Manutenzioni;
            BindingContext = this;
            // Selects the picker entry whose Id matches Item.Furgone, or the first vehicle if none
            // matches; with no vehicles the picker keeps no selection.
            if (AppManager.Mezzi.Items.Count > 0)
            {
                Furgone mezzo = AppManager.Mezzi.Items.FirstOrDefault(o => o.Id == Item.Furgone);
                if (mezzo != null)
                    mezzi.SelectedIndex = AppManager.Mezzi.Items.IndexOf(mezzo);
                else
                    mezzi.SelectedIndex = 0;
            }

            // Non-admin users cannot change the vehicle, and clearing the toolbar removes save,
            // delete and attach.
            if (!AppManager.IsAdmin)
            {
                mezzi.IsEnabled = false;
                ToolbarItems.Clear();
            }

            // The load is not awaited, so the constructor returns before the media rows appear.
            LoadBitmapCollection();
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            ToolbarItem tb = sender as ToolbarItem;
            if (tb == salva)
            {
                string msg = "";

                // A description is required; a non-empty msg shows the alert and stops the save.
                if (string.IsNullOrEmpty(Item.Descrizione) || string.IsNullOrEmpty(Item.Descrizione))
                    msg = "Inserire la descrizione";

                if (msg != "")
                {
                    await DisplayAlert(" Inserimento dati", msg, "Ok");
                    return;
                }
                // With no vehicle selected, Item.Furgone keeps its earlier value.
                Furgone mezzo = mezzi.SelectedItem as Furgone;
                if (mezzo != null)
                {
                    Item.Furgone = mezzo.Id;
                }

                if (Item.Nuovo)
                {
                    // Nuovo is cleared before OperationAdd, so the record is stored as existing
                    // and a later save goes to OperationEdit.
                    Item.Nuovo = false;
                    await _viewModel.OperationAdd(Item);

                }
                else
                    await _viewModel.OperationEdit(Item);

                await Navigation.PopAsync();
            }
            else if (tb == elimina)
            {

                bool conferma = await DisplayAlert("Eliminazione", "Eliminare la manutenzione?", "Elimina", "Annulla");
                if (conferma)
                {
                    await _viewModel.OperationDelete(Item);
                    await Navigation.PopAsync();
                }

            }
            else if (tb == addpic)
            {
                // IsBusy covers the picking and upload; a cancelled picker returns null and
                // nothing is added.
                IsBusy = true;

                // Each platform accepts the same three extensions.
                var customFileType =
            new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                            {
                   { DevicePlatform.iOS, new[] { "jpg", "png","pdf" } },
                    { DevicePlatform.Android, new[] {"jpg", "png", "pdf" } },
                    { DevicePlatform.UWP, new[] {"jpg", "png", "pdf" } },
                            });
                PickOptions po = new PickOptions
                {
                    FileTypes = customFileType,
                    PickerTitle = "Seleziona immagini jpg, png oppure documenti pdf"
                };
                var file = await FilePicker.PickAsync(po);
                if (file != null)
                {
                    // Files are attached under the record's Id, and the list is reloaded so the
                    // new file shows.
                    await AppManager.AddMediaRicambi(Item.Id, file);
                    LoadBitmapCollection();
                }


                IsBusy = false;
            }
        }

        private async void LoadBitmapCollection()
        {
            try
            {
                // Each call clears and rebuilds the whole list, so adding or deleting a file just
                // calls this method again.
                flexLayout.Children.Clear();
                images = await AppManager.GetMediaRicambi(Item.Id);
                foreach (var doc in images)
                {
                    string img = doc.Descrizione;
                    Image imag = new Image() { HeightRequest = 160 };
                    // The last four characters pick the icon: "docs/fattura.pdf" ends in ".pdf"
                    // and shows pdf.png; any other path is used directly as the image source.
                    if (img.Substring(img.Length - 4) == ".pdf")
                    {
                        imag.Source = ImageSource.FromFile("pdf.png");
                    }
                    else
                    {
                        imag.Source = img;
                    }

                    // A tap downloads the file, saves it in the temp folder under its last path
                    // segment, and opens it with the system launcher; "x/y/foto.jpg" is saved as
                    // the temp path plus "foto.jpg".
                    TapGestureRecognizer tp = new TapGestureRecognizer();
                    tp.Tapped += async (sender, e) =>
                    {
                        try
                        {
                            byte[] dati = await ImageService.DownloadImage(img);
                            string[] parti = img.Split('/');
                            string percorso = Path.GetTempPath() + parti[parti.Length - 1];
                            File.WriteAllBytes(percorso, dati);
                            await Launcher.OpenAsync(new OpenFileRequest
                            {
                                File = new ReadOnlyFile(percorso)
                            });
                        }
                        catch (Exception ex)
                        {
                            // A failed download or write is reported, as the other errors are.
                            MessagingCenter.Send(ex, "Error");
                        }
                    };
                    imag.GestureRecognizers.Add(tp);
                    Button imb = new Button() { ImageSource = ImageSource.FromFile("delete.png"), WidthRequest = 60, HeightRequest = 60, Padding = new Thickness(8) };
                    // Deletion asks for confirmation, removes the file by its Id and path, then
                    // reloads the list.
                    imb.Clicked += async (sender, e) =>
                    {
                        bool conferma = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezionato?", "Elimina", "Annulla");
                        if (conferma)
                        {
                            await AppManager.DeleteMediaRicambi(doc.Id, img);
                            LoadBitmapCollection();
                        }
                    };
                    // Each file gets one horizontal row: its preview and its delete button.
                    StackLayout sta = new StackLayout() { Padding = new Thickness(15), Orientation = StackOrientation.Horizontal };
                    sta.Children.Add(imag);
                    sta.Children.Add(imb);


                    flexLayout.Children.Add(sta);
                }
            }
            catch
            {
                // Any failure while loading adds this label, and rows added before the failure
                // stay in place.
                flexLayout.Children.Add(new Label() { Text = "Cannot access list of bitmap files" });
            }

            flexLayout.ForceLayout();
        }
    }
}

/*
 * Edits one Preventivo, taken from the static EditItem slot or created new, and manages the files
 * attached to it. The toolbar handler saves through the shared Preventivi view model after
 * validating, deletes after confirmation, or picks a jpg, png or pdf file and hands it to
 * AppManager.AddMediaPreventivi. LoadBitmapCollection rebuilds the attachment area from
 * AppManager.GetMediaPreventivi. Each entry gets a tap action that downloads and opens the file
 * and a delete button. The method runs after construction and after every add or delete.
 */
using DraveRen.Helper;
using DraveRen.Models;
using DraveRen.Services;
using DraveRen.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.IO;

namespace DraveRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewPreventivoPage : ContentPage
    {
        /// <summary>
        /// Static hand-off slot: the caller sets it before pushing the page, and the constructor
        /// takes it and resets it to null.
        /// </summary>
        public static Preventivo EditItem;
        /// <summary>
        /// Operator used as the default Operatore only when a new record is created.
        /// </summary>
        public static string IdOperatore;
        /// <summary>
        /// The record being edited; it is also what the XAML binds to, since the page is its own
        /// BindingContext.
        /// </summary>
        public Preventivo Item { get; set; }
        public PreventiviViewModel _viewModel { get; set; }
        /// <summary>
        /// The attachment records from the last LoadBitmapCollection; each one's Descrizione holds
        /// the file location.
        /// </summary>
        private List<Item> images = null;

        public NewPreventivoPage()
        {
            InitializeComponent();

            // Clearing the slot after taking it means the next page opened without setting
            // EditItem starts a new record.
            if (EditItem != null)
            {
                Item = EditItem;
                EditItem = null;
            }
            else
                Item = new Preventivo { Id = Guid.NewGuid().ToString(), Nuovo = true, Data = DateTime.Now, Operatore = IdOperatore };
            _viewModel = AppManager.Preventivi;
            BindingContext = this;

            // The call is not awaited, so the constructor returns before the attachments are
            // shown.
            LoadBitmapCollection();
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            ToolbarItem tb = sender as ToolbarItem;
            if (tb == salva)
            {
                // Descrizione is the only required field; a null or empty value stops the save.
                if (string.IsNullOrEmpty(Item.Descrizione))
                {
                    await DisplayAlert(" Inserimento dati", "Inserire la descrizione", "Ok");
                    return;
                }

                if (Item.Nuovo)
                {
                    // Nuovo is cleared before adding, so a later save of the same object goes to
                    // OperationEdit.
                    Item.Nuovo = false;
                    await _viewModel.OperationAdd(Item);
                }
                else
                    await _viewModel.OperationEdit(Item);

                await Navigation.PopAsync();
            }
            else if (tb == elimina)
            {
                bool conferma = await DisplayAlert("Eliminazione", "Eliminare il preventivo?", "Elimina", "Annulla");
                if (conferma)
                {
                    // The record is removed only after the user confirms, and the page closes only
                    // after the delete finishes.
                    await _viewModel.OperationDelete(Item);
                    await Navigation.PopAsync();
                }
            }
            else if (tb == addpic)
            {
                IsBusy = true;

                // The same three extensions are offered on iOS, Android and UWP.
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
                // PickAsync returns null when the user cancels, and then nothing is added.
                var file = await FilePicker.PickAsync(po);
                if (file != null)
                {
                    // The reload waits for the upload to finish, so the new file appears in the
                    // list.
                    await AppManager.AddMediaPreventivi(Item.Id, file);
                    LoadBitmapCollection();
                }

                IsBusy = false;
            }
        }

        private async void LoadBitmapCollection()
        {
            try
            {
                // The area is cleared before the await, so it stays empty while the list is
                // fetched.
                flexLayout.Children.Clear();
                images = await AppManager.GetMediaPreventivi(Item.Id);
                foreach (var doc in images)
                {
                    string img = doc.Descrizione;
                    Image imag = new Image() { HeightRequest = 160 };
                    // The comparison is case-sensitive, so "scan.PDF" takes the image branch. A
                    // location shorter than four characters makes Substring throw, which ends the
                    // loop in the catch below.
                    if (img.Substring(img.Length - 4) == ".pdf")
                    {
                        imag.Source = ImageSource.FromFile("pdf.png");
                    }
                    else
                    {
                        // Xamarin.Forms converts the string implicitly: an absolute URI becomes a
                        // UriImageSource, and anything else becomes a file source.
                        imag.Source = img;
                    }

                    TapGestureRecognizer tp = new TapGestureRecognizer();
                    tp.Tapped += async (sender, e) =>
                    {
                        try
                        {
                            byte[] dati = await ImageService.DownloadImage(img);
                            // The temp file is named after the last '/' segment, so
                            // "dir/sub/scan.jpg" is written as "scan.jpg". A file with the same
                            // name from another record overwrites it.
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
                            // Failures to download, write or open the file go to the "Error"
                            // channel instead of escaping the tap handler.
                            MessagingCenter.Send(ex, "Error");
                        }
                    };
                    imag.GestureRecognizers.Add(tp);
                    Button imb = new Button() { ImageSource = ImageSource.FromFile("delete.png"), WidthRequest = 60, HeightRequest = 60, Padding = new Thickness(8) };
                    imb.Clicked += async (sender, e) =>
                    {
                        bool conferma = await DisplayAlert("Eliminazione", "Eliminare l'oggetto selezionato?", "Elimina", "Annulla");
                        if (conferma)
                        {
                            // The attachment is deleted by its record Id together with its
                            // location, and the area is then rebuilt.
                            await AppManager.DeleteMediaPreventivo(doc.Id, img);
                            LoadBitmapCollection();
                        }
                    };
                    StackLayout sta = new StackLayout() { Padding = new Thickness(15), Orientation = StackOrientation.Horizontal };
                    sta.Children.Add(imag);
                    sta.Children.Add(imb);

                    flexLayout.Children.Add(sta);
                }
            }
            catch
            {
                // A failure partway through the loop leaves the entries already added, followed by
                // this label.
                flexLayout.Children.Add(new Label() { Text = "Cannot access list of bitmap files" });
            }

            // Forces the area to re-measure its rebuilt children.
            flexLayout.ForceLayout();
        }
    }
}

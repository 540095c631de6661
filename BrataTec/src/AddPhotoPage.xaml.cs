/*
 * Lets a signed-in user choose a profile photo, either from the photo library or from the front
 * camera, and preview it before uploading. Picking or taking a photo sets pickedImageFile and
 * copies the file to distinationFile, so one of them has to run before an upload. Upload shrinks
 * that copy to a JPEG at quality 80 and sends it through RoutineManager. The returned URL is then
 * written to CurrentUser, the local SQLite row and the Firebase service. A single activity
 * indicator covers loading, copying and uploading, and each path turns it off again on the main
 * thread.
 */
using FFImageLoading.Forms;
using FFImageLoading;

using System;
using System.IO;
using Xamarin.Forms;

using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Threading.Tasks;
using BrataTec.Models;
using BrataTec.Helpers;
using SQLite;

namespace BrataTec
{
    public partial class AddPhotoPage : ContentPage
    {
        /// <summary>
        /// Resolved through DependencyService in the constructor and used only to save the user
        /// once a new image URL is applied.
        /// </summary>
        IFirebaseServices _firebaseService;
        /// <summary>
        /// Set by either the picker or the camera and read again later to build the copy path and
        /// the preview stream.
        /// </summary>
        MediaFile pickedImageFile;

        CachedImage selectedImage;


        ActivityIndicator waitingWheel;

        /// <summary>
        /// Built as the source path plus "_copy.jpg", for example "/p/img.jpg" becomes
        /// "/p/img.jpg_copy.jpg". The upload reads this copy, not the picked file.
        /// </summary>
        string distinationFile;
        /// <summary>
        /// The same 400 limit goes to the media picker as MaxWidthHeight and to DownSample before
        /// upload.
        /// </summary>
        int maxImageDimension = 400;
        IImageService imageLoader = ImageService.Instance;

        public AddPhotoPage()
        {
            InitializeComponent();

            selectedImage = new CachedImage();
            // The Finish handler stops the indicator once the preview has finished loading, which
            // ends the busy state started by pick and take.
            selectedImage.Finish += OnFinish;
            selectedImageFrame.Children.Add(selectedImage);

            waitingWheel = new ActivityIndicator();
            // The lowercase waitingwheel is a layout from the XAML, and the indicator created here
            // is placed inside it.
            waitingwheel.Children.Add(waitingWheel);
            _firebaseService = DependencyService.Get<IFirebaseServices>();




            // The starting state shows the pick and take controls with the indicator off, and
            // canceledImageSelection returns the page to it.
            photostack.IsVisible = true;

            waitingWheel.IsRunning = false;
            waitingWheel.IsVisible = false;
        }

        private void OnFinish(object sender, CachedImageEvents.FinishEventArgs e)
        {
            // The Finish event may not arrive on the UI thread, so the indicator changes are
            // posted to the main thread.
            Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {

                    waitingWheel.IsRunning = false;
                    waitingWheel.IsVisible = false;
                });

            });
        }



        /// <summary>
        /// Runs on the upload's background thread. The in-memory user is updated first, so the
        /// SQLite row found by AuthID gets the same URL. After that the whole user is saved
        /// remotely.
        /// </summary>
        private void applyPictureToTheUser(string imageFile)
        {


            CurrentUser.User.ImageURL = imageFile;
            using (var conn = new SQLite.SQLiteConnection(App.DatabasePath, true))
            {

                var authUserSql = BrataTec.Models.ProtoUserObject.GetProtoUserObjectByAuthId(CurrentUser.User.AuthID);
                authUserSql.ImageURL = CurrentUser.User.ImageURL;

                conn.Update(authUserSql);

            }
            _firebaseService.saveUser(CurrentUser.User);
        }


        /// <summary>
        /// Swaps the picker controls for the preview and the upload and cancel buttons.
        /// </summary>
        private void showUploadButtons()
        {
            photostack.IsVisible = false;
            selectedImage.IsVisible = true;
            uploadButton.IsVisible = true;
            cancelButton.IsVisible = true;

        }

        async void find_photolibrary(object sender, EventArgs e)
        {
            waitingWheel.IsRunning = true;
            waitingWheel.IsVisible = true;

            // The media plugin has to be initialized before its support flags are read.
            await CrossMedia.Current.Initialize();

            try
            {

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    waitingWheel.IsRunning = false;
                    waitingWheel.IsVisible = false;
                    await DisplayAlert("Not supported", "Your device does not currenty suppor this functionality", "Ok");
                    return;
                }

                if (!CurrentUser.IsUserSigned())
                {
                    waitingWheel.IsRunning = false;
                    waitingWheel.IsVisible = false;
                    DisplayAlert("Permissions Denied", "Unable to upload photo.", "OK");
                    return;
                }


                // Returns null when the user dismisses the picker, which stops the indicator and
                // leaves the page unchanged.
                pickedImageFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    MaxWidthHeight = maxImageDimension,
                    SaveMetaData = false
                });

                if (pickedImageFile == null)
                {

                    waitingWheel.IsRunning = false;
                    waitingWheel.IsVisible = false;
                    return;
                }

                showUploadButtons();
                // The indicator is turned on again here and stays on until the preview's Finish
                // event turns it off.
                waitingWheel.IsVisible = true;
                waitingWheel.IsRunning = true;
                distinationFile = pickedImageFile.Path + "_copy.jpg";

                // File.Copy with two arguments throws if the destination already exists, for
                // example when the same image is picked twice. That case ends in the catch below,
                // which shows the alert and stops the indicator.
                System.IO.File.Copy(pickedImageFile.Path, distinationFile);

                if (selectedImage != null)
                {
                    // The factory opens a new rotated stream each time the image control asks for
                    // one.
                    selectedImage.Source = ImageSource.FromStream(() => pickedImageFile.GetStreamWithImageRotatedForExternalStorage());
                }


            }
            catch (Exception ee)
            {


                DisplayAlert("Denied", "Your request denieded.", "Ok");

                waitingWheel.IsRunning = false;
                waitingWheel.IsVisible = false;
            }
        }

        /// <summary>
        /// Downsamples the copied file to 400 and encodes it as a JPEG at quality 80, blocking on
        /// the result. Any failure returns null instead of throwing.
        /// </summary>
        Stream ResampledImageStream()
        {
            Stream inputStream = null;
            try
            {
                inputStream = imageLoader.LoadFile(distinationFile)
                    .DownSample(maxImageDimension) // downsample
                    .AsJPGStreamAsync(80).Result;
            }
            catch (Exception ee)
            {


            }
            return inputStream;
        }

        /// <summary>
        /// Captures with the front camera into a fixed file name, so each capture reuses the name
        /// picture.jpg. The indicator starts only after a photo has come back.
        /// </summary>
        async void take_photo(object sender, EventArgs e)
        {

            await CrossMedia.Current.Initialize();

            try
            {


                if (!CrossMedia.Current.IsTakePhotoSupported || !CrossMedia.Current.IsCameraAvailable)
                {
                    await DisplayAlert("Not supported", "Your device does not currenty suppor this functionality", "Ok");
                    return;
                }

                if (!CurrentUser.IsUserSigned())
                {
                    await DisplayAlert("Permissions Denied", "Unable to take photos.", "OK");
                    return;
                }


                pickedImageFile = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    MaxWidthHeight = maxImageDimension,
                    Directory = "Votemee",
                    Name = "picture.jpg",
                    DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Front,
                    SaveMetaData = false
                });





                // The user cancelled the camera. The indicator is not running yet, so there is
                // nothing to reset.
                if (pickedImageFile == null)
                {
                    return;
                }

                if (selectedImage == null)
                {
                    await DisplayAlert("Error", "Could not get the image, please try again.", "Ok");
                    return;
                }

                showUploadButtons();

                waitingWheel.IsRunning = true;
                waitingWheel.IsVisible = true;

                // The copy runs on a thread-pool thread. Only the preview update is posted back to
                // the main thread.
                Task.Run(() =>
                {


                    distinationFile = pickedImageFile.Path + "_copy.jpg";

                    System.IO.File.Copy(pickedImageFile.Path, distinationFile);

                    // The preview factory below opens a new stream each time it is called.




                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (selectedImage != null)
                        {
                            // The preview reads the captured file itself through GetStream rather
                            // than the copy.
                            selectedImage.Source = ImageSource.FromStream(() => pickedImageFile.GetStream());



                        }
                    });



                }).ContinueWith(failed => Device.BeginInvokeOnMainThread(() =>
                {
                    // A failed copy is told as the picker tells it, and the wheel stops.
                    DisplayAlert("Denied", "Your request denieded", "Ok");
                    waitingWheel.IsRunning = false;
                    waitingWheel.IsVisible = false;
                }), TaskContinuationOptions.OnlyOnFaulted);




            }
            catch (Exception ee)
            {


                await DisplayAlert("Denied", "Your request denieded", "Ok");
            }

        }





        /// <summary>
        /// Expects distinationFile to have been set by a pick or a capture. All of the work runs on
        /// a background thread, and each UI change is posted to the main thread.
        /// </summary>
        private void UploadButton_Clicked(object sender, EventArgs e)
        {
            waitingWheel.IsRunning = true;
            waitingWheel.IsVisible = true;

            Task.Run(async () =>
            {
                if (CurrentUser.IsUserSigned())
                {

                    try
                    {


                        var jpegStreamTask = imageLoader.LoadFile(distinationFile)
                        .DownSample(maxImageDimension) // downsample
                        .AsJPGStreamAsync(80);

                        Stream pickedImageFileStream = jpegStreamTask.Result;

                        // Gives back the image URL, or null if the upload failed. A null result
                        // stops here before any user data is changed.
                        string userImage = await RoutineManager.Instance.UploadImageToFirebase(pickedImageFileStream);

                        if (userImage != null)
                        {


                            applyPictureToTheUser(userImage);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DisplayAlert("Error", "Failed to upload image to the server", "OK");
                                waitingWheel.IsRunning = false;
                                waitingWheel.IsVisible = false;
                            });
                            return;
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            waitingWheel.IsRunning = false;
                            waitingWheel.IsVisible = false;

                            // Replaces the whole main page with a new NavigationPage rooted at
                            // ProfilePage, so this page leaves the navigation history.
                            Application.Current.MainPage = new NavigationPage(new ProfilePage());
                        });


                    }
                    catch (Exception ee)
                    {
                        // Errors from loading, encoding, uploading or saving all end up here, and
                        // their message is shown to the user.
                        Device.BeginInvokeOnMainThread(() =>
                        {

                            DisplayAlert("Saving Photo Error", ee.Message, "OK");

                            waitingWheel.IsRunning = false;
                            waitingWheel.IsVisible = false;

                        });
                    }

                }
            });



        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            canceledImageSelection();
        }

        /// <summary>
        /// Only the controls are reset. pickedImageFile, distinationFile and the copied file are
        /// left as they are.
        /// </summary>
        private void canceledImageSelection()
        {
            selectedImage.IsVisible = false;
            uploadButton.IsVisible = false;
            cancelButton.IsVisible = false;
            photostack.IsVisible = true;
        }


    }
}

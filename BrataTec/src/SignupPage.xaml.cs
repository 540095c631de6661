/*
 * Collects name, email, password, gender and birthday for a new account, and checks that every
 * field is filled and that the birthday is between 17 and 75 years before today. If the input is
 * valid, it shows the spinner and runs the account creation on the main thread. A Firebase auth
 * account is created through IFirebaseServices, then CurrentUser is initialized and the user
 * record is saved. On success the app's root page becomes ProfilePage; any failure hides the
 * spinner and shows an alert.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using BrataTec.Helpers;

namespace BrataTec
{
    public partial class SignupPage : ContentPage
    {
        IFirebaseServices _firebaseService;
        /// <summary>
        /// maxDate is the latest allowed birthday and minDate the earliest, so a birthday 16 years
        /// ago falls after maxDate and is rejected.
        /// </summary>
        DateTime maxDate;
        DateTime minDate;
        public SignupPage()
        {
            // set datePicker limitation
            maxDate = DateTime.Today.AddYears(-17);
            minDate = DateTime.Today.AddYears(-75);
            InitializeComponent();
            _firebaseService = DependencyService.Get<IFirebaseServices>();
            // set gender list
            List<string> genderList = new List<string>();
            // The order matters: index 0 becomes "M" in doFirebaseAccountCreateAsync, and any
            // other index becomes "F".
            genderList.Add("I am a Man");
            genderList.Add("I am a Woman");
            genderPicker.ItemsSource = genderList;
        }

        void Handle_Clicked(object sender, System.EventArgs e)
        {
            // check if any entry is empty.
            if (String.IsNullOrEmpty(nameEntry.Text) || String.IsNullOrEmpty(emailEntry.Text) || String.IsNullOrEmpty(passwordEntry.Text) || genderPicker.SelectedIndex == -1 )
            {
                DisplayAlert("Alert", "You have to fill up all the information", "OK");
            }
            else
            {
                // Both bounds are inclusive, so a birthday exactly 17 or 75 years ago is accepted.
                if (birthdayPicker.Date > maxDate || birthdayPicker.Date < minDate)
                {
                    DisplayAlert("Alert", "Please enter your valid date of birth", "OK");
                }
                else
                {
                    waitingWheel.IsRunning = true;
                    waitingWheel.IsVisible = true;
                    // The work is posted back to the main thread because
                    // doFirebaseAccountCreateAsync reads the entries and pickers and changes page
                    // state.
                    Task.Run(async()=>{
                        await Task.Yield();
                        Device.BeginInvokeOnMainThread( async() => {
                            await doFirebaseAccountCreateAsync();
                        });
                    });
                }
            }
        }

        async Task doFirebaseAccountCreateAsync(){
            // Firebase Authentication
            string result = await _firebaseService.SignUp(emailEntry.Text.Trim(), passwordEntry.Text);

            // Checking the result is null or has error.
            if (result == null)
            {
                // Create my user object
                String userId = _firebaseService.GetUserId();
                String userEmail = _firebaseService.GetUserEmail();
                String userGender = (genderPicker.SelectedIndex == 0) ? "M" : "F";
                String likeGender;
                String wantGender;
                // Both likeGender and wantGender are set to the opposite of the user's gender.
                if (userGender == "F"){
                    likeGender = "M"; wantGender = "M";
                }else {
                    likeGender = "F"; wantGender = "F";
                }
                String userBirth = RoutineManager.dateFormat(birthdayPicker.Date);
                // Create my user object
                try{
                    // Init DB setting
                    CurrentUser.Instance.initUser(userId, userEmail.Trim(), userBirth, nameEntry.Text.Trim(), userGender, likeGender, wantGender, async() => {
                            // Save in Firebase with extra elements.
                            UserObject userResult = CurrentUser.User;
                            // The first save stores no image and no bio.
                            userResult.ImageURL = null;
                            userResult.Bio = null;
                            var note = _firebaseService.saveUser(userResult);
                            // Back to profile page
                            if(note != null){
                                waitingWheel.IsRunning = false;
                                waitingWheel.IsVisible = false;
                                await DisplayAlert("Error", note, "OK");
                            }else {
                                Device.BeginInvokeOnMainThread(() =>{
                                    // Replacing MainPage, instead of pushing a page, takes the
                                    // sign-up page out of the navigation stack.
                                    App.Current.MainPage = new NavigationPage(new ProfilePage());
                                });
                            }
                        });
                }catch(Exception ex){
                    waitingWheel.IsRunning = false;
                    waitingWheel.IsVisible = false;
                    await DisplayAlert("Error", ex.Message, "OK");
                }
            }
            else
            {
                waitingWheel.IsRunning = false;
                waitingWheel.IsVisible = false;
                await DisplayAlert("Error", result, "OK");
            }
        }

        void releaseKyeboard(object sender, System.EventArgs e)
        {
            // Unfocusing all three entries hides the on-screen keyboard.
            nameEntry.Unfocus(); emailEntry.Unfocus(); passwordEntry.Unfocus();
        }
    }
}

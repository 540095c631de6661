/*
 * Shows one user's photo and profile on the voting screen as a draggable card, and turns votes
 * from buttons or a horizontal swipe into slide-off animations. Each vote animation moves the card
 * off screen and calls the parent VotingPage's switchToNext. It then snaps the card back to the
 * origin and re-enables input after one second. setParentVotingPage must run before any vote,
 * report or chat action. The interactionsEnabled flag is the state shared by the vote handlers and
 * the pan handler; it is off while a card animates or loads, so one card is not voted twice.
 * Left-swipe skips are capped by a counter and a timestamp kept in Application.Current.Properties.
 */
using System;
using System.Threading.Tasks;
using BrataTec.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrataTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class View1 : ContentView
    {
        public AnimatedImage ChatIconButton {
			get { return chatIconButton; }
		}

		public ActivityIndicator WaitingWheelChat {
			get { return waitingWheelChat; }
		}

		/// <summary>
		/// Shared singleton that records which users were shown and sends every vote kind.
		/// </summary>
		readonly VotingPageDataManager dataManager = VotingPageDataManager.Instance;

        VotingPage votingPage;
        View dragable;
        UserObject currentUser;
        IFirebaseServices _firebaseService;
        /// <summary>
        /// Gate for pan and vote input; cleared at the start of each animation or user load and set
        /// again only by enableInteractionDelayed.
        /// </summary>
        bool interactionsEnabled;
        /// <summary>
        /// Last pan position computed while Running; read again on Completed to pick perfect, skip
        /// or snap-back.
        /// </summary>
        double x;
        double y;
        double startX;
        double startY;

        public View1()
        {
            InitializeComponent();
            IsVisible = false;
            // Sizes the card to the main page, so Application.Current.MainPage must already exist
            // when this view is built.
            double w = Application.Current.MainPage.Width; double h = Application.Current.MainPage.Height;
            container.WidthRequest = w; container.HeightRequest = h;
            _firebaseService = DependencyService.Get<IFirebaseServices>();
            // The pan recognizer is attached to the same view that gets translated, so the card
            // follows the finger.
            dragable = container;
            PanGestureRecognizer t = new PanGestureRecognizer();
            t.PanUpdated += PanUpdated;
            container.GestureRecognizers.Add(t);
        }

        /// <summary>
        /// Hands the user on this card to the page, which shows the report popup.
        /// </summary>
        private void Report_Clicked(object sender, EventArgs e)
        {
            votingPage.ShowReportPopup(currentUser);
        }

        /// <summary>
        /// Press feedback for a pan: grows to 1.2 on start, tilts 2 degrees while moving, and on
        /// release restores scale and rotation and advances to the next user.
        /// </summary>
        void onButtonTouch(object sender, PanUpdatedEventArgs args)
        {

            var view = (View)sender;

            if (args.StatusType.Equals(GestureStatus.Started))
            {
                view.ScaleTo(1.2, 200, Easing.CubicInOut);
            }
            else if (args.StatusType.Equals(GestureStatus.Completed))
            {
                view.ScaleTo(1.0, 100, null);
                view.RotateTo(0, 250);
                votingPage.switchToNext();
            }
            else if (args.StatusType.Equals(GestureStatus.Running))
            {
                view.RotateTo(2, 250);

            }
        }
        public void resetImage()
        {
            userImage.Source = null;
        }
        /// <summary>
        /// Average vote: after 50 ms slides the card left by its own width, advances, then jumps
        /// back to the origin with a zero-length translate.
        /// </summary>
        public void animateLeft()
        {
            interactionsEnabled = false;
            Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Task.Delay(50);

                    await dragable.TranslateTo(-this.Width, 0, 300, Easing.SinInOut);
                    votingPage.switchToNext();
                    dragable.TranslateTo(0, 0, 0);
                    enableInteractionDelayed();
                });
            });
             

        }
        /// <summary>
        /// Skips made in the current window; the first read creates the entry as 0.
        /// </summary>
        static int skipsCounter
        {
            get
            {
                if (!Application.Current.Properties.ContainsKey(Constant.TenSkipsCounter))
                {
                    Application.Current.Properties[Constant.TenSkipsCounter] = 0;
                }

                return (int)Application.Current.Properties[Constant.TenSkipsCounter];
            }
            set => Application.Current.Properties[Constant.TenSkipsCounter] = value;
        }
        /// <summary>
        /// Skip rule. No logged-in user means unlimited skips; under 10 skips is allowed. At 10 or
        /// more, a skip is allowed only once more than a day has passed since the stored timestamp,
        /// and then the counter resets to 0. Example: the 10th skip lands Monday 09:00, so a try
        /// Tuesday 08:00 is refused and a try Tuesday 09:01 resets and passes.
        /// </summary>
        bool canSkip()
        {
            if (CurrentUser.User == null)
            {
                return true;
            }
            if (skipsCounter < 10)
            {
                return true;
            }
            // With no timestamp yet, now is stored, so the first check at the cap refuses for a
            // full day.
            if (!Application.Current.Properties.ContainsKey(Constant.TenSkipsPerDay))
            {
                Application.Current.Properties[Constant.TenSkipsPerDay] = DateTime.Now;
            }

            var tenSkipsPerDay = (DateTime)Application.Current.Properties[Constant.TenSkipsPerDay];
            if (DateTime.Now > tenSkipsPerDay.AddDays(1))
            {
                skipsCounter = 0;
                return true;
            }

            return false;
        }
        /// <summary>
        /// The stamp is refreshed on every skip, so the one-day wait counts from the latest skip,
        /// not the first.
        /// </summary>
        void skipsIncrement()
        {
            Application.Current.Properties[Constant.TenSkipsPerDay] = DateTime.Now;
            skipsCounter++;
        }
        /// <summary>
        /// Skip from a left swipe. A refused skip snaps the card back, shows the limit alert and
        /// does not advance. An allowed skip shrinks to 0.35 while sliding left, advances and
        /// restores scale and position.
        /// </summary>
        public void animateLeftSrink()
        {
            interactionsEnabled = false;
            Task.Run(async () =>
            {
                await Task.Delay(50);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (!canSkip())
                    {
                        await dragable.TranslateTo(0, 0, 0);
                        await Application.Current.MainPage.DisplayAlert("Sorry ", "You're allowed to skip 10 persons every 24 hours", "OK");
                        return;
                    }
                    dragable.ScaleTo(0.35, 300);
                    await dragable.TranslateTo(-this.Width, 0, 300, Easing.SinInOut);
                    votingPage.switchToNext();
                    skipsIncrement();
                    dragable.ScaleTo(1, 0);
                    dragable.TranslateTo(0, 0, 0);
                });
            });
            // Called outside the queued work, so the one-second timer starts when the skip is
            // requested rather than when its animation ends.
            enableInteractionDelayed();
        }

        /// <summary>
        /// Good vote animation: slides right by the card width over 400 ms, advances and snaps
        /// back.
        /// </summary>
        public void animateInUp()
        {
            interactionsEnabled = false;
            Task.Run(async () =>
            {
                await Task.Delay(50);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await dragable.TranslateTo(this.Width, 0, 400, Easing.SinInOut);
                    votingPage.switchToNext();
                    dragable.TranslateTo(0, 0, 0);
                    enableInteractionDelayed();
                });
            });
        }

        /// <summary>
        /// Swipe-perfect continuation: grows to 1.5 with a spring easing while sliding right, then
        /// advances and restores scale and position.
        /// </summary>
        public void animateRight()
        {
            interactionsEnabled = false;
            Task.Run(async () =>
            {
                await Task.Delay(50);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    dragable.ScaleTo(1.5, 300);
                    await dragable.TranslateTo(this.Width, 0, 300, Easing.SpringIn);
                    votingPage.switchToNext();
                    dragable.ScaleTo(1, 0);
                    dragable.TranslateTo(0, 0, 0);
                    enableInteractionDelayed();
                });
            });
        }

        /// <summary>
        /// Button-perfect continuation, the same motion as animateRight.
        /// </summary>
        public void animateRightbtn()
        {
            interactionsEnabled = false;
            Task.Run(async () =>
            {
                await Task.Delay(50);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    dragable.ScaleTo(1.5, 300);
                    await dragable.TranslateTo(this.Width, 0, 300, Easing.SpringIn);
                    votingPage.switchToNext();
                    dragable.ScaleTo(1, 0);
                    dragable.TranslateTo(0, 0, 0);
                    enableInteractionDelayed();
                });
            });
        }

        /// <summary>
        /// Very-good vote animation: slides right over 300 ms, advances and snaps back.
        /// </summary>
        public void animateOutUp()
        {
            interactionsEnabled = false;
            Task.Run(async () =>
            {
                await Task.Delay(50);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await dragable.TranslateTo(this.Width, 0, 300, Easing.SinInOut);
                    votingPage.switchToNext();
                    dragable.TranslateTo(0, 0, 0);
                    enableInteractionDelayed();
                });
            });
        }


        /// <summary>
        /// Ignores every phase while input is off. Started dims the card and records its position.
        /// Running moves it horizontally only and scales the hint icons. Completed picks the action
        /// from the last x.
        /// </summary>
        public void PanUpdated(object sender, PanUpdatedEventArgs args)
        {
            if (!interactionsEnabled)
            {
                return;
            }

            if (args.StatusType.Equals(GestureStatus.Started))
            {
                this.dragable.Opacity = .95;
                this.startX = this.dragable.X;
                this.startY = this.dragable.Y;
            }
            else if (args.StatusType.Equals(GestureStatus.Running))
            {
                this.x = args.TotalX + this.startX;
                // y stays at its start value, so the card never moves vertically.
                this.y = this.startY;

                // Past 10 units either way a hint fades in with opacity and scale of abs(x)/150: x
                // = 75 gives 0.5 and x = 150 gives 1. Within ±10 both hints hide.
                if (x > 10)
                {
                    perfectImageIndicator.IsVisible = true;
                    perfectImageIndicator.Opacity = x / 150;
                    perfectImageIndicator.Scale = x / 150;
                }
                else if (x < -10)
                {
                    skipImageIndicator.IsVisible = true;
                    skipImageIndicator.Opacity = x / -150;
                    skipImageIndicator.Scale = x / -150;
                }
                else
                {
                    perfectImageIndicator.IsVisible = false;
                    skipImageIndicator.IsVisible = false;
                }
                dragable.TranslateTo(x, y, 250);

            }
            else if (args.StatusType.Equals(GestureStatus.Completed))
            {
                this.dragable.Opacity = 1;

                // 140 units is the commit threshold: beyond it right votes perfect, beyond it left
                // tries a skip, and anything shorter snaps the card back.
                if (this.x > 140)
                {
                    swip_perfect();

                }
                else if (this.x < -140)
                {
                    animateLeftSrink();
                }
                else
                {
                    dragable.TranslateTo(0, 0, 0);
                }
                perfectImageIndicator.IsVisible = false;
                skipImageIndicator.IsVisible = false;
            }

        }
        public void setParentVotingPage(VotingPage page)
        {
            votingPage = page;
        }
        /// <summary>
        /// Alternates the photo background by index parity: even indexes take the first colour, odd
        /// ones the second.
        /// </summary>
        public void setBackgroundVotingColor(int idx)
        {
            if (idx % 2 == 0)
            {
                userImage.BackgroundColor = Color.FromHex("#b4d4fb");
            }
            else
            {
                userImage.BackgroundColor = Color.FromHex("#b4f2fb");
            }

        }
        /// <summary>
        /// Loads a user into the card, reports them as shown, fills the labels, and turns input
        /// back on one second later.
        /// </summary>
        internal void setUser(UserObject user, int idx)
        {
            currentUser = user;
            // An empty queue (nobody to vote) leaves the card blank and its input off.
            if (user == null) return;
            userImage.Source = user.getImageURL;
            interactionsEnabled = false;

            dataManager.ShowedUser(user.AuthID);
            // An empty Bio blanks the whole sentence. Otherwise it reads "People think that
            // her/his photo is <Bio>!", using "her" only for Gender "F".
            if (user.Bio.Equals(""))
            {
                conclusionLabel.Text = "";
                genderLabel.Text = "";
                status.Text = "";
                lookingtxt.Text = "";
            }
            else
            {
                conclusionLabel.Text = "People think that";
                if (user.Gender == "F")
                {
                    genderLabel.Text = "her photo is";
                }
                else
                {
                    genderLabel.Text = "his photo is";
                }
                status.Text = user.Bio;
                lookingtxt.Text = "!";
            }


            userNameLabel.Text = user.Name;
            userAgeLabel.Text = ", " + user.GetAge();
            locationNameLabel.Text = user.GeoAddress;
            pointsLabel.Text = user.Points;
            levelValueLabel.Text = user.getLevel;
            availabilityIcon.BackgroundColor = OnlineManager.Instance.GetUserOnlineColor(user.AuthID);
            enableInteractionDelayed();
        }

        /// <summary>
        /// After 1000 ms, sets the flag on a background task; it touches no UI, so it needs no
        /// main-thread call.
        /// </summary>
        private void enableInteractionDelayed()
        {
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                interactionsEnabled = true;
            });
        }

        /// <summary>
        /// Average vote. animateLeft only queues its work, so the vote is sent for currentUser
        /// before switchToNext runs.
        /// </summary>
        void click_average(object sender, System.EventArgs e)
        {
            if (!interactionsEnabled)
            {
                return;
            }
            if (RoutineManager.Instance.ifLoggedInAndCanVote())
            {
                animateLeft();
                dataManager.VoteEverage(currentUser.AuthID);
            }
        }

        /// <summary>
        /// Good vote; also adds 10 through currentUser.AddCreditsAndPoints.
        /// </summary>
        void click_good(object sender, System.EventArgs e)
        {
            if (!interactionsEnabled)
            {
                return;
            }
            if (RoutineManager.Instance.ifLoggedInAndCanVote())
            {
                animateInUp();
                currentUser.AddCreditsAndPoints(10, _firebaseService);

                dataManager.VoteGood(currentUser.AuthID);
            }

        }

        /// <summary>
        /// Very-good vote; also adds 20 through currentUser.AddCreditsAndPoints.
        /// </summary>
        void click_verygood(object sender, System.EventArgs e)
        {
            if (!interactionsEnabled)
            {
                return;
            }
            if (RoutineManager.Instance.ifLoggedInAndCanVote())
            {
                animateOutUp();
                dataManager.VoteVerygood(currentUser.AuthID);
                currentUser.AddCreditsAndPoints(20, _firebaseService);
            }
        }

        /// <summary>
        /// Relies on PanUpdated having checked the input flag. If voting isn't allowed, the card
        /// just returns to the origin.
        /// </summary>
        void swip_perfect()
        {
            if (RoutineManager.Instance.ifLoggedInAndCanVote())
            {
                openWellDonePage(animateRight);
            }
            else
            {
                dragable.TranslateTo(0, 0, 0);
            }
        }

        /// <summary>
        /// Button perfect: on the continuation it also sends the perfect-vote notice before the
        /// slide-right animation.
        /// </summary>
        void click_perfect(object sender, System.EventArgs e)
        {
            if (!interactionsEnabled)
            {
                return;
            }
            if (RoutineManager.Instance.ifLoggedInAndCanVote())
            {
                openWellDonePage(() =>
                {
                    RoutineManager.Instance.NotifyAboutPerfectVote(currentUser.AuthID, currentUser.getGender);
                    animateRightbtn();
                });
            }
        }

        /// <summary>
        /// Perfect awards 50 before the vote result is known, so the credit is kept even when no
        /// match comes back. A null userID means no match, so only the continuation runs. Input is
        /// off until the continuation's animation turns it back on, so a second tap or swipe can't
        /// vote again.
        /// </summary>
        void openWellDonePage(Action whenDone)
        {
            interactionsEnabled = false;
            currentUser.AddCreditsAndPoints(50, _firebaseService);

            dataManager.VotePerfect((userID) =>
            {
                if (userID == null)
                {
                    whenDone?.Invoke();
                    return;
                }
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Vibration, both match notices and WellDonePage happen only for an id not
                    // already in WhoIVotedPerfectList. The continuation runs after the page push
                    // finishes, or at once when that step is skipped.
                    if (!ListsManager.Instance.WhoIVotedPerfectList.ContainsKey(userID))
                    {
                        RoutineManager.Vibrate();
                        RoutineManager.Instance.NotifyAboutMePerfectMatch(currentUser.Name, currentUser.AuthID);
                        RoutineManager.Instance.NotifyAboutPerfectMatch(currentUser.AuthID);

						await Navigation.PushAsync(new WellDonePage(userID));
                    }
                    whenDone?.Invoke();
                });
            }, currentUser.AuthID);
        }

        /// <summary>
        /// The gift button is disabled first to block repeat taps, and the login check runs on a
        /// background task. The shop opens for votingPage.UserDisplayed rather than currentUser,
        /// and the button is re-enabled only after the page push completes.
        /// </summary>
        void click_giftshop(object sender, EventArgs e)
        {
            if (!interactionsEnabled)
            {
                return;
            }
            giftbutton.IsEnabled = false;
            Task.Run(() =>
            {
                if (RoutineManager.Instance.ifLoggedInAndCanVote())
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushAsync(new GiftsShopPage(votingPage.UserDisplayed.AuthID));
                        giftbutton.IsEnabled = true;
                    });
                }
            });
        }
        /// <summary>
        /// Passes the user on this card to the page, which handles the chat icon click.
        /// </summary>
        void ChatIconButton_Clicked(object sender, EventArgs e)
        {
            votingPage.ChatIconClicked(currentUser);
        }
    }
    }

/*
 * Displays a list of matched users and handles the taps on each row. A caller fills the list
 * through setTheList with BindObject rows. The tap handlers find their target through the sender's
 * ClassId. In openchat1000points the ClassId is a row index into DataList, while the gift and chat
 * buttons treat it as a user id. Unlocking a user costs 1000 credits and opening a chat costs
 * 10000, and a balance below either price sends the user to ShopPage.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrataTec.Pages;

namespace BrataTec.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PerfectView : ContentView
	{
		IFirebaseServices _firebaseService;

		/// <summary>
		/// Wraps a UserObject with the display flags that the list template binds to. timeago and
		/// ColorOfAvailability are recomputed on every read, from unixtime and the online manager.
		/// </summary>
		public class BindObject
		{
			public int idx = -1;

			UserObject user;

			public BindObject(UserObject obj, bool haveToCover, bool havechat, bool perfectmatch, bool enablePicture)
			{
				user = obj;

				HaveToCover = haveToCover;
				CanHaveChat = havechat;
				enablePictureViewer = enablePicture;
				ItIsPerfectMatch = perfectmatch;
			}
		
			public string Idx { get { return idx.ToString(); } }

            public bool HaveToCover { get; set; }

			public bool CanHaveChat { get; set; }

			public bool enablePictureViewer { get; set; }

			public bool ItIsPerfectMatch { get; set; }

			/// <summary>
			/// Gives the XAML the opposite of HaveToCover, so that covered and uncovered elements
			/// can each bind to a plain true value.
			/// </summary>
			public bool HaveToUncover { get { return !HaveToCover; } }

			public UserObject User { get { return user; } }

			public long unixtime;

			public string timeago { get { return Helpers.RoutineManager.EventTimeString(unixtime); } }

			public Color ColorOfAvailability { get { return Helpers.OnlineManager.Instance.GetUserOnlineColor(User.AuthID); } }

			public string GetUserIcon { get { return user.getImageURL; } }
		}

		public PerfectView()
		{
			InitializeComponent();

			_firebaseService = DependencyService.Get<IFirebaseServices>();

			var id = _firebaseService.GetUserId();

			// The list stays bound to this one collection instance, so setTheList and the unlock
			// handler change its contents instead of replacing it.
			PerfectMatchesListView.ItemsSource = DataList;
		}

		Helpers.VotingPageDataManager dataManager = Helpers.VotingPageDataManager.Instance;

		public ObservableCollection<BindObject> DataList = new ObservableCollection<BindObject>();

		Action DownloadUsersData;

		public void setTheList(List<BindObject> matchesList, Action downloadUsersData)
		{
			DownloadUsersData = downloadUsersData;
			// Clearing and then adding each item keeps the existing binding. An empty matchesList
			// leaves the list empty.
			DataList.Clear();

			foreach (var usr in matchesList)
			{
				DataList.Add(usr);
			}
		}

		async void openchat1000points(object sender, EventArgs e)
		{
			try
			{
				string id = (sender as View).ClassId;

				// ClassId must parse to an int within DataList's range. For example, "2" selects
				// the third row. A bad value throws, and the catch below shows the message.
				int blim = Convert.ToInt32(id);

				var line = DataList.ElementAt(blim);

				var partnerID = line.User.AuthID;

				// Unlocking needs at least 1000 credits.
				if (CurrentUser.User.GetCredits < 1000)
				{
					await App.Current.MainPage.DisplayAlert("Sorry", "You need to have 1000 Credits", "OK");

					App.Current.MainPage.Navigation.PushAsync(new ShopPage("1000", 1000));
				}
				else
				{
					if (await App.Current.MainPage.DisplayAlert("", "Do you want to unlock this person for 1000 credits?", "Yes", "No"))
					{
						// The row changes only when BuyUser returns true.
						if (BrataTec.Helpers.RoutineManager.Instance.BuyUser(partnerID))
						{
							PerfectMatchesListView.BeginRefresh();

							line.HaveToCover = false;

							// This toggles the flag rather than setting it.
							line.enablePictureViewer = !line.enablePictureViewer;

							// BindObject's setters raise no change notification in this code, so
							// the row is removed and reinserted at the same index. The
							// ObservableCollection then reports the change and the list redraws
							// the row.
							DataList.RemoveAt(blim);
							DataList.Insert(blim, line);

							PerfectMatchesListView.EndRefresh();
						}
					}
				}
			}
			catch (Exception ex)
			{
				await App.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
			}
		}

		private void giftbutton_Clicked(object sender, EventArgs e)
		{
			(sender as AnimatedImage).IsEnabled = false;

			string userID = (sender as View).ClassId;

			// The button stays disabled from the tap until the gift page push completes, which
			// blocks repeated pushes. The navigation itself runs back on the main thread.
			Task.Run(async () =>
			{
				await Task.Delay(50);

				Device.BeginInvokeOnMainThread(async () =>
				{
					await Navigation.PushAsync(new GiftsShopPage(userID));

					(sender as AnimatedImage).IsEnabled = true;
				});
			});
		}

		private async void chatbutton_Clicked(object sender, EventArgs e)
		{
			{
				(sender as AnimatedImage).IsEnabled = false;

				string userID = (sender as View).ClassId;

				if (!string.IsNullOrEmpty(userID))
				{
					// A purchase made in either direction already grants the chat, so no credits
					// are charged.
					if (Helpers.ListsManager.Instance.WhoIBoughtChatList.ContainsKey(userID) == true
						|| Helpers.ListsManager.Instance.WhoBoughtMeChatList.ContainsKey(userID) == true)
					{
						// The refresh indicator stays visible until StartMeChatWith invokes its
						// callback, which ends it on the main thread.
						PerfectMatchesListView.BeginRefresh();

						BrataTec.Models.Chat.StartMeChatWith(UserObject.GetUserObjectByAuthId(userID), () =>
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								(sender as AnimatedImage).IsEnabled = true;
								PerfectMatchesListView.EndRefresh();
							});
						});
					}
					else
					{
						var result = await App.Current.MainPage.DisplayAlert("", "Open the chat with this person for 10000 credits?", "Yes", "No");

						if (result)
						{
							// As with unlocking, a balance below the price is refused.
							if (CurrentUser.User.GetCredits < 10000)
							{
								await App.Current.MainPage.DisplayAlert("Sorry", "You need to have 10000 Credits", "OK");

								App.Current.MainPage.Navigation.PushAsync(new ShopPage("10.000", 10000));

								(sender as AnimatedImage).IsEnabled = true;
							}
							else
							{
								Helpers.RoutineManager.Instance.BuyChat(userID);

								BrataTec.Models.Chat.StartMeChatWith(UserObject.GetUserObjectByAuthId(userID), () =>
								{
									Device.BeginInvokeOnMainThread(() =>
									{
										(sender as AnimatedImage).IsEnabled = true;
									});
								});
							}
						}
						(sender as AnimatedImage).IsEnabled = true;
					}
				}
			}
		}

		void userPicture_Clicked(object sender, EventArgs e)
		{
			string id = (sender as View).ClassId;

			// The ClassId is passed unchanged to PictureViewerPage as its id.
			Helpers.RoutineManager.Instance.Navigate(sender, new Pages.PictureViewerPage(id));
		}
	}
}

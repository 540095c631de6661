/*
 * A shop page where the user buys gifts or credit packs for another user (ReciverID) through
 * in-app billing. Each tap disables its control and awaits makeAPurchase with a product id and a
 * credit amount. A completed purchase adds that amount to the receiver's cached profile through
 * AddCredits. AddCredits then refreshes the voting lists, notifies the receiver, records the gift
 * (which also records an opened chat) and records the purchase. busyPurchasing lets only one
 * purchase run at a time, across all buttons.
 */
using System;
using System.Threading.Tasks;
using BrataTec.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;

namespace BrataTec
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GiftsShopPage : ContentPage
	{
		/// <summary>
		/// userReciverID is the account that gets the gifts, credits and opened chat.
		/// </summary>
		public GiftsShopPage(string userReciverID)
		{
			InitializeComponent();

			ReciverID = userReciverID;
			_firebaseService = DependencyService.Get<IFirebaseServices>();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Colours the navigation bar of the app's MainPage, not only this page, while the shop
			// is shown.
			Application.Current.MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromHex("#EB5757"));
			Application.Current.MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
		}

		IFirebaseServices _firebaseService;

		string ReciverID;

		/// <summary>
		/// Set while a purchase runs. makeAPurchase returns at once while it is true, so a second
		/// tap on any item starts nothing. The finally block clears it on every path.
		/// </summary>
		bool busyPurchasing;

		public void openfreechat()
		{
			// A BoughtChat vote from the current user to the receiver is saved unless the receiver
			// is already in both WhoIBoughtChatList and WhoBoughtMeChatList.
			if (!BrataTec.Helpers.ListsManager.Instance.WhoIBoughtChatList.ContainsKey(ReciverID)
				|| !BrataTec.Helpers.ListsManager.Instance.WhoBoughtMeChatList.ContainsKey(ReciverID))
			{
				_firebaseService.saveVote(new VoteObject(Constant.BoughtChat, ReciverID, CurrentUser.User.AuthID));

				// Reloads the three affected lists in the background after a 100 ms pause, without
				// blocking the caller.
				Task.Run(async () => {
					await Task.Delay(100);
					BrataTec.Helpers.ListsManager.Instance.DownloadWhoIVotedPerfectList();
					BrataTec.Helpers.ListsManager.Instance.DownloadBoughtChatList();
					BrataTec.Helpers.ListsManager.Instance.DownloadWhoBoughtMeChatList();
				});

			}
		}

		/// <summary>
		/// Add user credits on server
		/// </summary>
		public void AddCredits( int value, Action onSuccess, Action<string> onFail)
		{
			// The receiver is looked up in the local cache only. If it is missing, an alert is
			// shown, onFail gets the message and onSuccess never runs.
			var user = UserObject.GetUserObjectByAuthId(ReciverID);
			if(user == null) {
				Device.BeginInvokeOnMainThread(() =>
				{
					DisplayAlert("Error", "Can not find receiver user", "OK");
				});
				if (onFail != null)
				{
					onFail("Can not find receiver user");
				}
				return;
			}

			// addCredits returns null on success, else an error text. The gift handlers pass 0, so
			// onSuccess runs without changing the balance.
			var creditsErrorMessage = user.addCredits(value, _firebaseService);
			if (creditsErrorMessage == null)
			{
				if (onSuccess != null)
				{
					onSuccess();
				}
			}
			else
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					DisplayAlert("Add Creidts Error", creditsErrorMessage, "OK");
				});
				if (onFail != null)
				{
					onFail(creditsErrorMessage);
				}
			}
		}


		/// <summary>
		/// Records a chat with the receiver first, then stores a GiftObject from the current user
		/// with the time in Unix seconds as text.
		/// </summary>
		public void setboughtGift(string giftId, string giftRecieverId)
		{
			openfreechat();

			BrataTec.Models.GiftObject gift = new BrataTec.Models.GiftObject();
			gift.GiftFrom = CurrentUser.User.AuthID;
			gift.GiftId = giftId;
			gift.GiftTo = giftRecieverId;
			long epoch = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
			gift.unixtime = epoch.ToString();

			_firebaseService.sentGifts(gift);
		}

		/// <summary>
		/// Stores the purchase under the current user, with the same title for every product,
		/// including credit packs.
		/// </summary>
		public void setUserPurchase(string purchaseId)
		{
			BrataTec.Models.UserPrirchasesObject purchase = new BrataTec.Models.UserPrirchasesObject();
			purchase.Title = "Send a gift purchase";
			purchase.PurchaseId = purchaseId;
			long epoch = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();
			purchase.unixtime = epoch.ToString();
			purchase.UserID = CurrentUser.User.AuthID;

			_firebaseService.saveUsersPurchases(purchase);
		}

		/// <summary>
		/// Same pattern in every gift handler: disable the tapped image, await the purchase on the
		/// main thread with 0 credits, then enable it again. The image is re-enabled even when the
		/// purchase was refused or failed.
		/// </summary>
		public void champanges_Tapped(object sender, EventArgs e)
		{
			(sender as AnimatedImage).IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("0.99_1n", 0);
				(sender as AnimatedImage).IsEnabled = true;
			});
		}

		void wine_Tapped(object sender, EventArgs e)
		{
			(sender as AnimatedImage).IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("0.99_2n", 0);
				(sender as AnimatedImage).IsEnabled = true;
			});
		}

		void margarite_Tapped(object sender, EventArgs e)
		{
			(sender as AnimatedImage).IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("0.99_3n", 0);
				(sender as AnimatedImage).IsEnabled = true;
			});
		}

		void coffee_Tapped(object sender, EventArgs e)
		{
			(sender as AnimatedImage).IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("0.99_4n", 0);
				(sender as AnimatedImage).IsEnabled = true;
			});
		}

		void heart_Tapped(object sender, EventArgs e)
		{
			(sender as AnimatedImage).IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("1.99_1n", 0);
				(sender as AnimatedImage).IsEnabled = true;
			});
		}

		void kiss_Tapped(object sender, EventArgs e)
		{
			(sender as AnimatedImage).IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("1.99_2n", 0);
				(sender as AnimatedImage).IsEnabled = true;
			});
		}

		void rose_Tapped(object sender, EventArgs e)
		{
			(sender as AnimatedImage).IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("1.99_3n", 0);
				(sender as AnimatedImage).IsEnabled = true;
			});
		}

		void chocolate_Tapped(object sender, EventArgs e)
		{
			(sender as AnimatedImage).IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("1.99_4n", 0);
				(sender as AnimatedImage).IsEnabled = true;
			});
		}

		void ring_Tapped(object sender, EventArgs e)
		{
			(sender as AnimatedImage).IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("3.99_1n", 0);
				(sender as AnimatedImage).IsEnabled = true;
			});
		}

		void crown_Tapped(object sender, EventArgs e)
		{
			(sender as AnimatedImage).IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("3.99_2n", 0);
				(sender as AnimatedImage).IsEnabled = true;
			});
		}

		void jewelry_Tapped(object sender, EventArgs e)
		{
			(sender as AnimatedImage).IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("3.99_3n", 0);
				(sender as AnimatedImage).IsEnabled = true;
			});
		}

		/// <summary>
		/// Connects to billing and buys purchaseId. If the store reports Purchased, addcredits go
		/// to the receiver, and then the lists, notification, gift and purchase records follow. A
		/// null purchase, another state or an exception only shows an alert.
		/// </summary>
		async System.Threading.Tasks.Task makeAPurchase(string purchaseId, int addcredits)
		{
			if (busyPurchasing == true)
			{
				return;
			}
			try
			{
				// The developer payload ties the store purchase to the buyer's account id.
				var payload = "payload:" + CurrentUser.User.AuthID;

				busyPurchasing = true;
				await CrossInAppBilling.Current.ConnectAsync();
				var purchase = await CrossInAppBilling.Current.PurchaseAsync(purchaseId, ItemType.InAppPurchase, payload);

				// No purchase came back, so no credits and no records. The finally block still
				// disconnects.
				if (purchase == null)
				{
					//didn't purchase tell our user that they need to try again
					DisplayAlert("Not purchased", "Please try again", "OK");
					busyPurchasing = false;
					return;
				}
				else
				{
					// On Android a purchased item is consumed before anything is granted. If
					// consumption returns null, nothing is granted and the user is told to contact
					// support.
					if (Device.RuntimePlatform == "Android")
					{
						if (purchase.State == Plugin.InAppBilling.Abstractions.PurchaseState.Purchased)
						{

							// Consuming lets the same product be bought again later.
							var consumedItem = await CrossInAppBilling.Current.ConsumePurchaseAsync(purchase.ProductId,
								purchase.PurchaseToken);
							if (consumedItem != null)
							{
								//now you can unlock that "thing" "feature" or purchase "thing"
								Device.BeginInvokeOnMainThread(() =>
								{
									DisplayAlert("Success", "Congrats! You have sent the gift successfully!", "OK");
									// Runs only when AddCredits succeeds. The lists are updated
									// before the gift and purchase records are written.
									AddCredits(addcredits, () =>
									{
										VotingPageDataManager.Instance.UpdatePerfectAndBoughtLists();
										RoutineManager.Instance.NotifyAboutGifts(ReciverID);
										setboughtGift(purchaseId, ReciverID);
										setUserPurchase(purchaseId);
									}, null);

								});
							}
							else
							{
								Device.BeginInvokeOnMainThread(() =>
								{
									DisplayAlert("Troubles...", "Please, conctaxt the support team, product state is invalid", "OK");
								});
							}
						}
						else
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								DisplayAlert("Error", "Purchase failed", "OK");
							});
						}
						busyPurchasing = false;
					}
					else
					{
						// Other platforms skip consumption and grant as soon as the state is
						// Purchased. Here AddCredits is called directly, not queued on the main
						// thread.
						if (purchase.State == Plugin.InAppBilling.Abstractions.PurchaseState.Purchased)
						{
							AddCredits(addcredits, () =>
							{
								DisplayAlert("Success", "Congrats! You have sent the gift successfully!", "OK");
								VotingPageDataManager.Instance.UpdatePerfectAndBoughtLists();
								RoutineManager.Instance.NotifyAboutGifts(ReciverID);
								setboughtGift(purchaseId, ReciverID);
								setUserPurchase(purchaseId);
							}, null);
						}
						else
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								DisplayAlert("Error", "Purchase failed", "OK");
							});
						}
						busyPurchasing = false;
					}
				}
			}
			catch (Exception ex)
			{
				// Any billing or connection exception ends here with its message. Nothing is
				// granted.
				await DisplayAlert("Error", "Not purchased: " + ex.Message, "OK");
				busyPurchasing = false;
			}
			finally
			{
				//dispose of the billing service
				await CrossInAppBilling.Current.DisconnectAsync();
				// Disconnects and disposes billing after every outcome, including the early return
				// for a null purchase. The next purchase therefore connects again.
				CrossInAppBilling.Dispose();
				busyPurchasing = false;
			}

		}

		/// <summary>
		/// Credit pack handlers pass a product id and the credits it grants. For example "10.000"
		/// adds 10,000 credits to the receiver's balance, and the button stays disabled until the
		/// purchase ends.
		/// </summary>
		void Sends10_Clicked(object sender, EventArgs e)
		{
			send10.IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("10.000", 10000);
				send10.IsEnabled = true;
			});
		}

		void Send50_Clicked(object sender, EventArgs e)
		{
			send50.IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("50.000", 50000);
				send50.IsEnabled = true;
			});
		}

		void Sends100_Clicked(object sender, EventArgs e)
		{
			send100.IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				// This pack's product id differs in form from the others but still grants 100,000
				// credits.
				await makeAPurchase("100.000n", 100000);
				send100.IsEnabled = true;
			});
		}

		void Send300_Clicked(object sender, EventArgs e)
		{
			send300.IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("300.000", 300000);
				send300.IsEnabled = true;
			});
		}

		void Send700_Clicked(object sender, EventArgs e)
		{
			send700.IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("700.000", 700000);
				send700.IsEnabled = true;
			});
		}

		void Send1000_Clicked(object sender, EventArgs e)
		{
			send1000.IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("1.000.000", 1000000);
				send1000.IsEnabled = true;
			});
		}

		void Send3000_Clicked(object sender, EventArgs e)
		{
			send3000.IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("3.000.000", 3000000);
				send3000.IsEnabled = true;
			});
		}

		void Send10000_Clicked(object sender, EventArgs e)
		{
			send10000.IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				await makeAPurchase("10.000.000", 10000000);
				send10000.IsEnabled = true;
			});
		}

		void specialoffer_Clicked(object sender, EventArgs e)
		{
			specialoffer.IsEnabled = false;
			Device.BeginInvokeOnMainThread(async () =>
			{
				// The special offer grants 1,500,000 credits to the receiver, through the same
				// flow as the packs.
				await makeAPurchase("1.500.000", 1500000);
				specialoffer.IsEnabled = true;
			});
		}
	}
}

/*
 * Holds one chat thread between two users, with each side's name, image and FCM token cached.
 * Display values are worked out from the point of view of CurrentUser.User: if the signed-in user
 * is the owner, the other party is the respondent, and otherwise it is the owner. Availability
 * color and text for that other party come from OnlineManager. The cell background shows whether
 * the current user's AuthID appears in seenStatus. StartMeChatWith loads the current user's chats,
 * reuses one involving the requested user or creates a new one, and then opens a ChatPage unless
 * one is already on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;
using BrataTec.Helpers;

namespace BrataTec.Models
{
    public class Chat
    {
        public string ChatId;
        public string UserRespondentId;                  // fk from users
        public string UserOwnerId;                       //fk from users
        public string RespondentImageURL;                // cached
        public string OwnerImageURL;                     // cached
        public string RespondentName;                    // cached
        public string OwnerName;                         //cached
        public string RespondentFcmToken;                // cached
        public string OwnerFcmToken;                     // cached

        public string LastMessage;
        public string LastMessageUserId;
        public string LastMessageTime;
        /// <summary>
        /// GetCellBGColor checks this string with a substring Contains, not by splitting it into
        /// separate ids.
        /// </summary>
        public string seenStatus;                        // Ids who saw chat 

        public List<Message> Thread
        {
            get;
            set;
        }
        /// <summary>
        /// A resolved RespondentUser wins. Otherwise the cached name of the side that is not the
        /// current user is shown. For example, if the current user owns the chat, RespondentName is
        /// returned.
        /// </summary>
        public string GetChatTitle {
            get
            {
                if (RespondentUser != null)
                    return RespondentUser.getName;
                else
                {
                    if (CurrentUser.User.AuthID == UserOwnerId)
                        return RespondentName;
                    else
                        return OwnerName;
                }
            }
        }
        public string GetChatSubtitle {

            get
            {
                return LastMessage;
            }
        }
        public override string ToString()
        {
            return base.ToString();
        }

        public DateTime LastMesssageDatetime
        {
            get
            {
                return RoutineManager.UnixTimeStampToDateTime(LastMessageTime);
            }
        }
        UserObject _respondentUser;

        public UserObject RespondentUser
        {
            get
            {
                return _respondentUser;
            }
            set
            {
                _respondentUser = value;
            }
        }

        /// <summary>
        /// Get respondent FCM token used to send notification messages
        /// </summary>
        public string GetRespondentFcmToken
        {
            // Despite its name, this returns the other party's token, which is OwnerFcmToken
            // whenever the current user is the respondent.
            get
            {
                if (CurrentUser.User.AuthID == UserOwnerId)
                    return RespondentFcmToken;
                else
                    return OwnerFcmToken;
            }
        }
        public Color ColorOfAvailability
        {
            get
            {
                // GetUserRespondentId gives the other party, so this is not always the status of
                // UserRespondentId.
                return OnlineManager.Instance.GetUserOnlineColor(GetUserRespondentId);
            }
        }
        public string TextOfAvailability
        {
            get
            {
                return OnlineManager.Instance.GetUserOnlineString(GetUserRespondentId);
            }
        }
        public Color GetCellBGColor
        {
            get
            {
                // A null or empty seenStatus falls through and counts as not seen.
                if (!String.IsNullOrEmpty(seenStatus))
                {
                    if (seenStatus.Contains(CurrentUser.User.AuthID))
                        return Constant.ColorNotificationSeen;
                }

                return Constant.ColorNotificationNotSeen;
            }
        }
        public string GetRespondentImageURL
        {
            get
            {
                // Returns null until RespondentUser is assigned; the cached RespondentImageURL is
                // not used as a fallback here.
                return RespondentUser == null ? null : RespondentUser.getImageURL;
            }
        }
        public string GetUserRespondentId
        {
            get
            {
                if (CurrentUser.User.AuthID == UserOwnerId)
                    return UserRespondentId;
                else
                    return UserOwnerId;
            }
        }


        public static Page getCurrentPage()
        {
            // The page on top of the main page's navigation stack; if the stack is empty, the main
            // page itself is returned.
            if (Application.Current.MainPage.Navigation.NavigationStack.Count > 0)
            {
                var lastIndex = Application.Current.MainPage.Navigation.NavigationStack.Count - 1;
                return Application.Current.MainPage.Navigation.NavigationStack[lastIndex];
            }
            return Application.Current.MainPage;
        }
        public static void StartMeChatWith(UserObject respondentUser, Action readyCallback)
        {
            if (respondentUser != null)
            {
                var me = CurrentUser.User;
                string ownerUserId = me.AuthID;
                string respondentUserId = respondentUser.AuthID;

                CurrentUser.FirebaseServices.GetChats(ownerUserId, async (List<Chat> list) =>
                {
                    // this will return the chat thread if exists
                    Chat chat = list.FirstOrDefault(i => i.UserOwnerId == respondentUserId || i.UserRespondentId == respondentUserId);

                    if (chat == null)
                    {
                        // In a new chat the current user is always the owner; ChatId and both FCM
                        // tokens are not set here.
                        Chat newChat = new Chat()
                        {
                            RespondentName = respondentUser.Name,
                            OwnerName = me.Name,
                            RespondentImageURL = respondentUser.ImageURL,
                            OwnerImageURL = me.ImageURL,
                            UserOwnerId = ownerUserId,
                            UserRespondentId = respondentUserId,
                        };

                        // CreateChat returns an error string, and its callback receives the
                        // created chat. The page is opened with the local newChat rather than the
                        // obj passed to the callback.
                        string error = await CurrentUser.FirebaseServices.CreateChat(newChat, async (Chat obj) =>
                        {
                            if (obj != null)
                            {
                                //go to chat page
                                if (!(getCurrentPage() is ChatPage))
                                {
                                    await Application.Current.MainPage.Navigation.PushAsync(new ChatPage(newChat));
                                }

                                readyCallback?.Invoke();
                            }
                        });

                        if (error != null)
                        {
                            // On failure the user sees the error, and readyCallback is still run
                            // so the caller is notified on this path too.
                            await Application.Current.MainPage.DisplayAlert("Error", error, "OK");

                            if (readyCallback!=null)
                            {
                                readyCallback();
                            }
                        }


                    }
                    else
                    {

                        // We are in chat thread with user 'chat'
                        // get it and open chat page;
                        if (!(getCurrentPage() is ChatPage))
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new ChatPage(chat));
                        }
                        readyCallback?.Invoke();
                    }
                });
            }
            else
            {
                // With no respondent nothing is opened, but the callback still runs.
                if (readyCallback != null)
                    readyCallback();
            }
        }
    }
}

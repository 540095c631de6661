/*
 * Backs one chat screen by loading that chat's messages from the Firebase service, replacing them
 * whenever a message list arrives over MessagingCenter, and sending typed text. New messages go in
 * at index 0, so the list runs newest first. The appearing and disappearing commands track whether
 * the newest rows are on screen, and they move queued messages into the list when those rows come
 * into view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

using BrataTec.Models;
using BrataTec.Helpers;
using BrataTec.Views;

namespace BrataTec.ViewModels
{
    public class ChatPageViewModel : INotifyPropertyChanged
    {
        #region Events Firing 
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion 

        private IFirebaseServices _firebaseService;
        public string TextToSend { get; set; }
        public ICommand OnSendCommand { get; set; }


        public ICommand MessageAppearingCommand { get; set; }
        public ICommand MessageDisappearingCommand { get; set; }
        public bool LastMessageVisible { get; set; } = true;
        public Queue<Message> DelayedMessages { get; set; } = new Queue<Message>();


        public ObservableCollection<Message> Messages { get; set; } = new ObservableCollection<Message>();

        /// <summary>
        /// Read once when the view model is built, so the send command keeps using that user
        /// object.
        /// </summary>
        private UserObject user = CurrentUser.User;

        public ChatPageViewModel(Chat chat)
        {
            _firebaseService = DependencyService.Get<IFirebaseServices>();
            // The callback replaces the whole collection, and a null result leaves the current
            // messages in place.
            _firebaseService.GetChatMessages(chat.ChatId, messages =>
            {
                if (messages != null)
                {
                    Messages.Clear();
                    foreach (var message in messages)
                    {
                        Messages.Add(message);
                    }
                }
            });

            // Any List<Message> published under App.KEY_MESSAGE replaces the shown messages, since
            // the handler does not check which chat the list belongs to.
            MessagingCenter.Subscribe<List<Message>>(this, App.KEY_MESSAGE, (obj) =>
            {
                if (obj != null)
                {
                    Messages.Clear();
                    foreach (var message in obj)
                    {
                        Messages.Add(message);
                    }
                }
            });

            MessageAppearingCommand = new Command<Message>(OnMessageAppearing);
            MessageDisappearingCommand = new Command<Message>(OnMessageDisappearing);

            OnSendCommand = new Command(() =>
            {

                if (!string.IsNullOrEmpty(TextToSend))
                {
                    var message = new Message()
                    {
                        Text = TextToSend,
                        OwnerName = user.Name,
                        OwnerId = user.AuthID,
                        Created = RoutineManager.UnixTimestamp().ToString()
                    };
                    // The message is shown locally first; sending it and notifying the respondent
                    // then run on a worker thread after a yield.
                    Messages.Insert(0, message);
                    System.Threading.Tasks.Task.Run(async () =>
                    {
                        await System.Threading.Tasks.Task.Yield();
                        _firebaseService.SendMessage(chat, message);
                        // The notification title is built from the sender's name, and its body is
                        // the message text.
                        RoutineManager.Instance.NotifyAboutMessage(chat?.GetUserRespondentId, "Message from: " + user.Name, message.Text);
                    });
                }
            });


        }

        private void OnMessageAppearing(Message message)
        {
            // Index 0 holds the newest message, so a row at index 6 or lower appearing means the
            // view is near the newest end; queued messages are then inserted one by one, each at
            // the top.
            if (Messages.IndexOf(message) <= 6)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    while (DelayedMessages.Count > 0)
                    {
                        Messages.Insert(0, DelayedMessages.Dequeue());
                    }
                    LastMessageVisible = true;
                });
            }
        }

        private void OnMessageDisappearing(Message message)
        {
            // When a row at index 6 or beyond leaves view, the newest messages are treated as out
            // of sight.
            if (Messages.IndexOf(message) >= 6)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    LastMessageVisible = false;
                });
            }
        }
    }
}

/*
 * Exposes the chat list held by the ListsManager singleton as the bindable Chats collection,
 * storing no chats of its own.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using BrataTec.Helpers;
using BrataTec.Models;

namespace BrataTec.ViewModels
{
    public class AllChatsPageViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<Chat> Chats
        {
            get
            {
                return ListsManager.Instance.MyChatList;
            }
        } 

        public AllChatsPageViewModel()
        {
            
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

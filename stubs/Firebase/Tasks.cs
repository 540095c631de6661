// Stand-in for Android.Gms.Tasks (Xamarin.GooglePlayServices.Tasks): the result of a Firebase
// call. The stand-in's calls are done when they return, so a task is created finished and its
// listeners are called at once (on the main thread when there is one).
using System;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener
    {
        void OnSuccess(Java.Lang.Object result);
    }

    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    public class Task : Java.Lang.Object
    {
        internal Task(Java.Lang.Object result, Exception exception = null) { Result = result; Exception = exception; }

        public bool IsSuccessful => Exception == null;
        public Exception Exception { get; }
        public Java.Lang.Object Result { get; }

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            if (IsSuccessful)
                Firebase.Store.Post(() => listener.OnSuccess(Result));
            return this;
        }

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            Firebase.Store.Post(() => listener.OnComplete(this));
            return this;
        }
    }
}

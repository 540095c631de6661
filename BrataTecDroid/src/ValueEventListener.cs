/*
 * Adapts a C# delegate to Firebase's IValueEventListener, handing each data-change snapshot to the
 * callback. Cancellation errors are dropped, so the callback never hears of them.
 */
using Android.Runtime;
using Firebase.Database;
using System;

namespace BrataTec.Droid
{
    public class ValueEventListener : Java.Lang.Object, IValueEventListener
    {
        System.Action<DataSnapshot> callback;
        public ValueEventListener(System.Action<DataSnapshot> callback)
        {
            this.callback = callback;
        }
        public void OnCancelled(DatabaseError error)
        {
        }

        public void OnDataChange(DataSnapshot snapshot)
        {
            callback(snapshot);
        }
    }

}

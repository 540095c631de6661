/*
 * Converts between model objects and Firebase data by reflection, matching public member names to
 * keys. The constructor flattens an object's public fields into a Java HashMap of strings, for
 * writing. The static factories go the other way: each creates an empty model and fills it by name
 * from a Realtime Database snapshot's children or, in one overload, from a Firestore document.
 * Every value travels as text, and a missing value becomes an empty string.
 */
using System;
using System.Reflection;
using Android.Content;
using Android.Runtime;
using Firebase.Database;
using Firebase.Iid;
using BrataTec.Models;
using Firebase.Firestore;

namespace BrataTec.Droid
{
    public class JavaObjectWrapper : Java.Util.HashMap
    {

        public JavaObjectWrapper(object obj)
        {
            Type type = obj.GetType();
            // GetFields returns public fields only, so properties and private fields never reach
            // the map.
            FieldInfo[] fs = type.GetFields();
            foreach (var f in fs)
            {
                Java.Lang.String name = new Java.Lang.String(f.Name);
                object objectvalue = f.GetValue(obj);
                // A null value is stored as an empty string, and anything else goes through
                // ToString; a field holding 5 is written as "5".
                Java.Lang.String objVlaue = objectvalue == null ? new Java.Lang.String("") : new Java.Lang.String(objectvalue.ToString());
                this.Put(name, objVlaue);
            }
        }

        /// <summary>
        /// Each public field name is looked up as a child key, and the value is always set as a
        /// string, so this works only while every public field of the model is a string; a field of
        /// another type would make SetValue throw.
        /// </summary>
        internal static UserPrirchasesObject UserPrurchasesObject(DataSnapshot snapshot)
        {
            UserPrirchasesObject obj = new UserPrirchasesObject();
            Type type = obj.GetType();
            FieldInfo[] fs = type.GetFields();
            foreach (var f in fs)
            {
                var name = f.Name;
                var objectvalue = snapshot.Child(name).Value;
                // A missing child has a null Value, so a snapshot without, say, a "name" child
                // leaves that field as "" rather than null.
                var objVlaue = objectvalue == null ? "" : objectvalue.ToString();
                f.SetValue(obj, objVlaue);
            }
            return obj;
        }

        internal static UserObject UserObject(DataSnapshot snapshot)
        {
            UserObject obj = new UserObject();
            Type type = obj.GetType();
            FieldInfo[] fs = type.GetFields();
            foreach (var f in fs)
            {
                var name = f.Name;
                var objectvalue = snapshot.Child(name).Value;
                var objVlaue = objectvalue == null ? "" : objectvalue.ToString();
                f.SetValue(obj, objVlaue);
            }
            return obj;
        }

        /// <summary>
        /// The Firestore overload reads properties rather than fields and fills only the
        /// string-typed ones; other properties keep their default values.
        /// </summary>
        internal static ProtoUserObject UserObject(DocumentSnapshot snapshot)
        {
            ProtoUserObject obj = new ProtoUserObject();
            Type type = obj.GetType();
            PropertyInfo[] ps = type.GetProperties();
            foreach (var f in ps)
            {
                if (f.PropertyType == typeof(string))
                {
                    var name = f.Name;
                    // Get looks up the document field with exactly the property's name, so names
                    // must match case for case.
                    var objectvalue = snapshot.Get(name);
                    var objVlaue = objectvalue == null ? "" : objectvalue.ToString();
                    f.SetValue(obj, objVlaue);
                }
            }
            return obj;
        }

        internal static BrataTec.Models.Chat ChatObject(DataSnapshot snapshot)
        {
            Chat obj = new Chat();
            Type type = obj.GetType();
            FieldInfo[] fs = type.GetFields();
            foreach (var f in fs)
            {
                var name = f.Name;
                var objectvalue = snapshot.Child(name).Value;
                var objVlaue = objectvalue == null ? "" : objectvalue.ToString();
                f.SetValue(obj, objVlaue);
            }
            return obj;
        }

        internal static Message MessageObject(DataSnapshot snapshot)
        {
            Message obj = new Message();
            Type type = obj.GetType();
            FieldInfo[] fs = type.GetFields();
            foreach (var f in fs)
            {
                var name = f.Name;
                var objectvalue = snapshot.Child(name).Value;
                var objVlaue = objectvalue == null ? "" : objectvalue.ToString();
                f.SetValue(obj, objVlaue);
            }
            return obj;
        }

        internal static LevelDescription LevelDescriptionObject(DataSnapshot snapshot)
        {
            BrataTec.Models.LevelDescription obj = new BrataTec.Models.LevelDescription();
            Type type = obj.GetType();
            FieldInfo[] fs = type.GetFields();
            foreach (var f in fs)
            {
                var name = f.Name;
                // Unlike most of the factories here, this one skips non-string fields, so a
                // LevelDescription may carry other field types, which keep their defaults.
                if (f.FieldType == typeof(string))
                {
                    var objectvalue = snapshot.Child(name).Value;
                    var objVlaue = objectvalue == null ? "" : objectvalue.ToString();
                    f.SetValue(obj, objVlaue);
                }
            }
            return obj;
        }

        internal static NotificationObject notificationObject(DataSnapshot snapshot)
        {
            BrataTec.Models.NotificationObject obj = new BrataTec.Models.NotificationObject();
            Type type = obj.GetType();
            FieldInfo[] fs = type.GetFields();
            foreach (var f in fs)
            {
                var name = f.Name;
                var objectvalue = snapshot.Child(name).Value;
                var objVlaue = objectvalue == null ? "" : objectvalue.ToString();
                f.SetValue(obj, objVlaue);
            }
            return obj;
        }

        internal static GiftObject giftObject(DataSnapshot snapshot)
        {
            BrataTec.Models.GiftObject obj = new BrataTec.Models.GiftObject();
            Type type = obj.GetType();
            FieldInfo[] fs = type.GetFields();
            foreach (var f in fs)
            {
                var name = f.Name;
                var objectvalue = snapshot.Child(name).Value;
                var objVlaue = objectvalue == null ? "" : objectvalue.ToString();
                f.SetValue(obj, objVlaue);
            }
            return obj;
        }
    }

}

// Stand-in for Firebase.FirebaseApp and FirebaseOptions (Xamarin.Firebase.Common): the app
// instances of this process.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        static readonly List<FirebaseApp> apps = new List<FirebaseApp>();

        FirebaseApp(string name) { Name = name; }

        public string Name { get; }

        public static IList<FirebaseApp> GetApps(Context context)
        {
            lock (apps)
                return apps.ToList();
        }

        public static FirebaseApp InitializeApp(Context context, FirebaseOptions options)
        {
            lock (apps)
            {
                if (apps.Any(a => a.Name == "[DEFAULT]"))
                    throw new InvalidOperationException("FirebaseApp name [DEFAULT] already exists!");
                var app = new FirebaseApp("[DEFAULT]");
                apps.Add(app);
                return app;
            }
        }
    }

    public class FirebaseOptions : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The setters ignore their argument in this stub and Build gives empty options, unlike
            /// Firebase's builder, which keeps each value.
            /// </summary>
            public Builder SetApplicationId(string applicationId) => this;
            public Builder SetApiKey(string apiKey) => this;
            public Builder SetDatabaseUrl(string databaseUrl) => this;
            public FirebaseOptions Build() => new FirebaseOptions();
        }
    }
}

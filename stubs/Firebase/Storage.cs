// Stand-in for Firebase.Storage (Xamarin.Firebase.Storage): uploaded files are copied into the
// folder "<FIREBASE_STUB_DATA>.storage" beside the data file (a folder of this process in the
// temp folder when it is unset), at their storage path; a download URL is the file:// address
// of that copy.
using System;
using System.IO;

namespace Firebase.Storage
{
    public class FirebaseStorage : Java.Lang.Object
    {
        public static FirebaseStorage Instance { get; } = new FirebaseStorage();

        public StorageReference Reference { get; } = new StorageReference("");
    }

    public class StorageReference : Java.Lang.Object
    {
        static readonly string root = Store.File != null ? Store.File + ".storage" : Path.Combine(Path.GetTempPath(), "firebase-stub-storage-" + Environment.ProcessId);
        readonly string path;

        internal StorageReference(string path) { this.path = path; }

        string FilePath => Path.Combine(root, path);

        public StorageReference Child(string pathString) => new StorageReference(Path.Combine(path, pathString.Trim('/')));

        public async System.Threading.Tasks.Task PutStreamAsync(Stream stream)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            using (var file = File.Create(FilePath))
                await stream.CopyToAsync(file);
        }

        public async System.Threading.Tasks.Task<Android.Net.Uri> GetDownloadUrlAsync()
        {
            if (!File.Exists(FilePath))
                throw new FirebaseException("Object does not exist at location.");
            return Android.Net.Uri.Parse(new Uri(FilePath).AbsoluteUri);
        }
    }
}

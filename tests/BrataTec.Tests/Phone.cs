// A phone for one test: the device host (stubs/DroidHost) started as its own process on a fresh HOME
// and Firebase data file, as the README starts it, with the test's commands on its standard input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace BrataTec.Tests
{
    public sealed class Phone
    {
        public string Home { get; } = Directory.CreateTempSubdirectory("phone").FullName;
        public string DataFile => Path.Combine(Home, "firebase.json");
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        /// <summary>Starts the app, runs the commands, quits; returns all the host printed.</summary>
        public string Run(params string[] commands) => Run((IEnumerable<string>)commands);

        public string Run(IEnumerable<string> commands)
        {
            var host = Path.Combine(AppContext.BaseDirectory, "DroidHost.dll");
            var start = new ProcessStartInfo("dotnet", $"\"{host}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Home,
            };
            start.Environment["HOME"] = Home;
            start.Environment["FIREBASE_STUB_DATA"] = DataFile;
            foreach (var setting in Settings)
                start.Environment[setting.Key] = setting.Value;
            using var process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            foreach (var command in commands)
                process.StandardInput.WriteLine(command);
            process.StandardInput.WriteLine("quit");
            var output = process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(TimeSpan.FromMinutes(4)))
                process.Kill(true);
            return output.Result + error.Result;
        }

        /// <summary>A new phone holding this one's files (app folder, Firebase data, picture) and settings.</summary>
        public Phone Copy()
        {
            var phone = new Phone();
            foreach (var file in Directory.GetFiles(Home, "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(phone.Home, Path.GetRelativePath(Home, file));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            foreach (var setting in Settings)
                phone.Settings[setting.Key] = setting.Value.Replace(Home, phone.Home);
            return phone;
        }

        /// <summary>The Firebase stand-in's data as the app left it.</summary>
        public JObject Firebase => JObject.Parse(File.ReadAllText(DataFile));

        /// <summary>The account id (Firebase uid) of an e-mail.</summary>
        public string UserId(string email) =>
            ((JObject)Firebase["accounts"]).Properties().First(p => (string)p.Value["email"] == email).Name;

        /// <summary>A user's profile as Firestore holds it.</summary>
        public JToken Profile(string email) => Firebase["firestore"]["Votemee/main/Users/" + UserId(email)];

        /// <summary>A value of the realtime database, or null.</summary>
        public JToken Database(string path) => Firebase["database"]?.SelectToken(path.Replace('/', '.'));

        /// <summary>Makes the gallery and the camera return a JPEG of the given size.</summary>
        public void HasPicture(int width = 800, int height = 600)
        {
            var file = Path.Combine(Home, "picture.jpg");
            using (var bitmap = new SKBitmap(width, height))
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Coral);
                canvas.Flush();
                using var stream = File.Create(file);
                bitmap.Encode(stream, SKEncodedImageFormat.Jpeg, 90);
            }
            Settings["MEDIA_STUB_PICTURE"] = file;
        }

        /// <summary>From the login page: signs up a new user (1995-04-02, password secret12) and lands on ProfilePage.</summary>
        public static string[] SignUp(string name, string email, bool woman) => new[]
        {
            "waitfor Create New Account", "tap Create New Account", $"type nameEntry {name}", $"type emailEntry {email}",
            "type passwordEntry secret12", "date birthdayPicker 1995-04-02", $"pick genderPicker {(woman ? 1 : 0)}",
            "tap signupButton", "waitfor PAGE ProfilePage"
        };

        /// <summary>From ProfilePage: uploads the phone's picture as the user's photo (needs HasPicture).</summary>
        public static readonly string[] AddPhoto = { "tap addphoto", "tap imgPic", "tap uploadButton", "waitfor PAGE ProfilePage" };

        /// <summary>From ProfilePage: logs out back to the login page.</summary>
        public static readonly string[] LogOut = { "tap logout", "waitfor Create New Account" };

        /// <summary>From the login page: signs in with e-mail (password secret12).</summary>
        public static string[] SignIn(string email) => new[]
        {
            "waitfor Create New Account", "tap Login with Email", $"type emailEntry {email}", "type passEntry secret12", "tap loginButton"
        };

        /// <summary>Puts a branch that the server fills into the realtime database.</summary>
        public void PutServerData(string path, JToken value)
        {
            var data = File.Exists(DataFile) ? Firebase : new JObject();
            var node = (JObject)(data["database"] ??= new JObject());
            var keys = path.Split('/');
            for (var i = 0; i < keys.Length - 1; i++)
                node = (JObject)(node[keys[i]] ??= new JObject());
            node[keys[^1]] = value;
            File.WriteAllText(DataFile, data.ToString());
        }
    }
}

// A phone for one test: the device host (stubs/DroidHost) started as its own process on a fresh HOME
// and Firebase data file, as the README starts it, with the test's commands on its standard input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;

namespace BrataTec.Tests
{
    public sealed class Phone
    {
        public string Home { get; } = Directory.CreateTempSubdirectory("phone").FullName;
        public string DataFile => Path.Combine(Home, "firebase.json");
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        /// <summary>Starts the app, runs the commands, quits; returns all the host printed.</summary>
        public string Run(params string[] commands)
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

        /// <summary>The Firebase stand-in's data as the app left it.</summary>
        public JObject Firebase => JObject.Parse(File.ReadAllText(DataFile));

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

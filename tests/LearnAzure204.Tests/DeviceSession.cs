using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LearnAzure204.ApiServer;
using SQLite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LearnAzure204.Tests
{
    /// <summary>
    /// The app on the device stand-in, in a process of its own with a fresh data folder: commands
    /// in, screens out, as a person at the phone would use it.
    /// </summary>
    sealed class DeviceSession : IDisposable
    {
        readonly Process _process;
        readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

        /// <summary>Every line the device printed (screens, log, telemetry).</summary>
        public List<string> Output { get; } = new List<string>();
        public string DataFolder { get; } = Directory.CreateTempSubdirectory("learnazure204-job-").FullName;
        public string Screen { get; private set; }

        public DeviceSession(BackendServer backend, string platform = "Android")
        {
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Device.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.Environment["LEARNAZURE204_DATA"] = DataFolder;
            info.Environment["LEARNAZURE204_API_URL"] = backend.Url;
            info.Environment["LEARNAZURE204_PLATFORM"] = platform;
            _process = Process.Start(info);
            _process.OutputDataReceived += (_, e) =>
            {
                if (e.Data != null) _lines.Add(e.Data);
                else _lines.CompleteAdding();
            };
            _process.ErrorDataReceived += (_, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            ReadScreen();
        }

        /// <summary>Runs one command and returns the screen it leaves: the header line and the
        /// elements. An error the device notes (nothing to tap, an exception) fails the test.</summary>
        public string Run(string command)
        {
            _process.StandardInput.WriteLine(command);
            return ReadScreen();
        }

        /// <summary>Shows the screen again until it holds the text (work off the main thread).</summary>
        public string WaitFor(string text, int seconds = 15)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!Screen.Contains(text) && DateTime.UtcNow < end)
            {
                Thread.Sleep(200);
                Run("");
            }
            Assert.Contains(text, Screen);
            return Screen;
        }

        /// <summary>The app's database, read-only, as the DAL maps it.</summary>
        public SQLiteConnection Database() =>
            new SQLiteConnection(new SQLiteConnectionString(Path.Combine(DataFolder, "main.db"), SQLiteOpenFlags.ReadOnly, true));

        string ReadScreen()
        {
            var screen = new List<string>();
            var errors = new List<string>();
            while (true)
            {
                if (!_lines.TryTake(out var line, TimeSpan.FromSeconds(60)))
                {
                    throw new InvalidOperationException("The device stopped answering:\n" + string.Join("\n", Output.TakeLast(30)));
                }
                Output.Add(line);
                if (line == LearnAzure204.Device.Program.End) break;
                if (line.StartsWith("error: ")) errors.Add(line);
                if (line.StartsWith("---- ") && line.EndsWith(" ----")) screen.Clear();
                screen.Add(line);
            }
            Screen = string.Join("\n", screen);
            Assert.True(errors.Count == 0, string.Join("\n", errors) + "\n" + Screen);
            return Screen;
        }

        public void Dispose()
        {
            try
            {
                _process.StandardInput.WriteLine("quit");
                _process.StandardInput.Close();
            }
            catch (IOException)
            {
            }
            if (!_process.WaitForExit(10000)) _process.Kill(true);
            _process.Dispose();
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}

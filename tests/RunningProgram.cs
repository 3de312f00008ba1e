using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A built program started as a user starts it: its environment, lines typed on its standard
    /// input, its standard output read; ended when the test is done with it.
    /// </summary>
    sealed class RunningProgram : IDisposable
    {
        readonly Process _process;
        readonly StringBuilder _output = new StringBuilder();

        public RunningProgram(string assemblyName, bool loopback = false, string ready = null)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, assemblyName + ".dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            start.Environment["LOOPBACK"] = loopback ? "1" : "0";
            _process = Process.Start(start);
            _process.OutputDataReceived += (sender, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            // A Netduino program prints nothing once its devices are set up: give it the time.
            if (ready == null)
                Thread.Sleep(500);
            else
                WaitFor(ready);
        }

        public void Type(string line)
        {
            _process.StandardInput.WriteLine(line);
            _process.StandardInput.Flush();
        }

        /// <summary>The output so far, once it holds the text (or after the time-out, for the assertion to show).</summary>
        public string WaitFor(string text, int seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!Output.Contains(text) && watch.Elapsed.TotalSeconds < seconds)
                Thread.Sleep(20);
            return Output;
        }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }
}

/*
 * Each test runs the built program end to end against a fresh temporary XDG_CONFIG_HOME, under
 * script so it has a terminal, and answers its closing prompt with one key. Run returns everything
 * printed. A first Run lets the program create the ini file, so a test learns its path before
 * overwriting or replacing it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace ResetConfiguratoreIni.Tests
{
    public class ProgramTests
    {
        // XDG_CONFIG_HOME is a new folder; the ini file is the one file beside it, named by Program.cs.
        private readonly string config = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "config")).FullName;

        /// <summary>
        /// Runs the program in a terminal (script gives it a pty), presses a key once it asks for one.
        /// </summary>
        private string Run()
        {
            // Under script, -q suppresses its start and end messages, -e returns the child's exit
            // status, -c gives the command, and /dev/null discards the saved typescript.
            var start = new ProcessStartInfo("script", new[] { "-qec", "dotnet " + Path.Combine(AppContext.BaseDirectory, "ResetConfiguratoreIni.dll"), "/dev/null" })
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.Environment["XDG_CONFIG_HOME"] = config;
            using var process = Process.Start(start)!;
            var output = new StringBuilder();
            var prompted = new ManualResetEventSlim();
            process.OutputDataReceived += (_, e) =>
            {
                // Output events arrive on another thread while the assertion messages read the
                // builder, hence the lock.
                lock (output) output.AppendLine(e.Data);
                if (e.Data?.Contains("Premere un tasto per chiudere") == true) prompted.Set();
            };
            process.BeginOutputReadLine();
            try
            {
                Assert.True(prompted.Wait(TimeSpan.FromSeconds(60)), "no prompt: " + output);
                // The pause makes the next check catch a program that exits without waiting for a
                // key.
                Thread.Sleep(500);
                Assert.False(process.HasExited, "ended before the key");
                process.StandardInput.Write('x');
                process.StandardInput.Flush();
                Assert.True(process.WaitForExit(30000), "still waiting after the key");
            }
            finally
            {
                // Kill(true) ends both script and dotnet after a failed assertion.
                if (!process.HasExited) process.Kill(true);
            }
            lock (output) return output.ToString();
        }

        /// <summary>
        /// Single() fails unless exactly one file exists beside the config folder.
        /// </summary>
        private string IniFile() => Directory.GetFiles(Path.GetDirectoryName(config)!).Single();

        [Fact]
        public void ResetKeepsTheThreeValuesAndAddsUpdate()
        {
            Run();
            File.WriteAllText(IniFile(), "[Settings]\nMINECod=C1\nExtra=1\nMDILPox=L2\nMDITPox=T3\n\n[Other]\nX=y\n");

            var output = Run();

            Assert.Contains("Reset configurazione avvenuto con successo!", output);
            // Extra and all of [Other] are dropped, and C1, L2 and T3 keep their order.
            Assert.Equal("[Settings]\nMINECod=C1\nMDILPox=L2\nMDITPox=T3\nUpdate=True\n", File.ReadAllText(IniFile()));
        }

        [Fact]
        public void WithNoFileWritesEmptyValues()
        {
            var output = Run();

            Assert.Contains("Reset configurazione avvenuto con successo!", output);
            Assert.Equal("[Settings]\nMINECod=\nMDILPox=\nMDITPox=\nUpdate=True\n", File.ReadAllText(IniFile()));
        }

        [Fact]
        public void AFolderInPlaceOfTheFileFails()
        {
            Run();
            var path = IniFile();
            File.Delete(path);
            Directory.CreateDirectory(path);

            var output = Run();

            Assert.Contains("Reset configurazione fallito", output);
            Assert.Contains(path, output);
        }
    }
}

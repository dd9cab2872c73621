/*
 * Starts the built player in a child process on a freshly written sample case, pointed at local
 * servers. The test then checks the process's exit code and the lines it wrote. Output from both
 * streams is collected until a given marker appears, the process exits, or time runs out. After
 * that the player is told to quit, and it is killed if it does not.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using NUnit.Framework;

namespace Talmero.Tests.Start
{
    /// <summary>
    /// The program started as the README says: the player runs AppEntryPoint on a case file, with
    /// local servers that know no case.
    /// Run with the parameter caseFile (dotnet test ... -- TestRunParameters.Parameter(name=\"caseFile\",
    /// value=\"/path/case.wk\")) to keep the case it writes.
    /// </summary>
    public class StartTests
    {
        private static string WriteCase()
        {
            // A fresh temp folder per run; the caseFile test parameter, when given, overrides
            // where the zipped case goes.
            var dir = Directory.CreateTempSubdirectory("talmero-case").FullName;
            return SampleCase.WriteFile(Path.Combine(dir, "case"), TestContext.Parameters.Get("caseFile", Path.Combine(dir, "case.wk")));
        }

        private static (int exitCode, string output) RunPlayer(string arguments, string waitFor)
        {
            var player = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll") + " " + arguments)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            // Points the config folder at an empty temp folder, so the player reads and writes no
            // settings left by other runs.
            player.Environment["XDG_CONFIG_HOME"] = Directory.CreateTempSubdirectory("talmero-home").FullName;
            using var process = Process.Start(player);
            var output = new StringBuilder();
            // The handlers run on other threads, so every append and read of the buffer holds its
            // lock.
            process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            var deadline = DateTime.Now.AddSeconds(90);
            // Polls every 100 ms for up to 90 seconds; the loop ends early once the marker is in
            // the output or the player has exited.
            while (!process.HasExited && DateTime.Now < deadline)
            {
                lock (output)
                {
                    if (output.ToString().Contains(waitFor)) break;
                }
                System.Threading.Thread.Sleep(100);
            }
            // Asks a still-running player to quit through standard input, then allows 20 seconds
            // before killing it.
            if (!process.HasExited) process.StandardInput.WriteLine("quit");
            if (!process.WaitForExit(20000)) process.Kill();
            // Waiting with no timeout also lets the asynchronous output handlers finish, so the
            // returned log is complete.
            process.WaitForExit();
            lock (output) return (process.ExitCode, output.ToString());
        }

        [Test]
        public void StartupRunsToItsEndOnACase()
        {
            var servers = Logic.ProgramSetup.StartServers(Directory.CreateTempSubdirectory("talmero-server").FullName);
            // The run ends when the string the test waits for appears.
            var (exitCode, log) = RunPlayer($"--apiVariant OMS --standardApiName case1 --targetFile {WriteCase()} --serverBase {servers.App.Urls.First()}", "LazyStringTable.18");
            servers.App.StopAsync().GetAwaiter().GetResult();

            Assert.That(exitCode, Is.EqualTo(0));
            // Settings read, canvases opened, the case loaded, a step shown, the camera fitted.
            Assert.That(log, Does.Contain("CanvasChange MainFrame result: Success"));
            Assert.That(log, Does.Contain("Plans loaded: 2"));
            Assert.That(log, Does.Contain("EncodedStrings.91"));
            Assert.That(log, Does.Contain("LazyStringTable.18"));
        }
    }
}

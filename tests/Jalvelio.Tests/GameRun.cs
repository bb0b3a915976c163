/*
 * Runs the game in a child process for end-to-end tests. Play writes the script to a temp file and
 * starts the built GameDriver through dotnet, passing the content folder and the script path. It
 * returns the child's output and error text followed by its exit code. Each GameRun has its own
 * save folder, given to the child through JALVELIO_SAVE_DIR, so successive Play calls on one
 * instance see each other's saves, and Read loads a file from that folder's data subfolder.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace JalvelioTests
{
    // Runs a job in a child process: tests/GameDriver starts the game's own Jalvelio on a virtual
    // pad and plays the script; the save folder is the test's own.
    public class GameRun
    {
        /// <summary>
        /// A new GUID for each instance keeps the saves of different runs apart; this line does not
        /// create the folder.
        /// </summary>
        public string SaveDir { get; } = Path.Combine(Path.GetTempPath(), "jalvelio-job-" + Guid.NewGuid());
        public string DataDir { get { return Path.Combine(SaveDir, "Jalvelio Tactics Data"); } }

        public string Play(string script, bool fullVersion = false)
        {
            string scriptFile = Path.GetTempFileName();
            File.WriteAllText(scriptFile, script);
            string driver = Path.Combine(GameFixture.Root, "tests/GameDriver/bin/Debug/net10.0/GameDriver.dll");
            var info = new ProcessStartInfo("dotnet", $"\"{driver}\" \"{GameFixture.ContentDir}\" \"{scriptFile}\"" + (fullVersion ? " --full-version" : ""))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.Environment["JALVELIO_SAVE_DIR"] = SaveDir;
            // Setting ALSOFT_DRIVERS to "null" selects OpenAL Soft's null backend, so the child
            // needs no audio device.
            info.Environment["ALSOFT_DRIVERS"] = "null";
            using (Process p = Process.Start(info))
            {
                // Both streams are read asynchronously before waiting. Reading them only after
                // WaitForExit could deadlock once a pipe buffer filled and the child blocked on
                // writing.
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEndAsync();
                // After ten minutes the whole process tree is killed, and the exception carries
                // the standard output read by then.
                if (!p.WaitForExit(10 * 60 * 1000)) { p.Kill(true); throw new TimeoutException(output.Result); }
                // Callers look for "exit: 0" in this text.
                return output.Result + err.Result + "exit: " + p.ExitCode + "\n";
            }
        }

        public string Read(string file) { return File.ReadAllText(Path.Combine(DataDir, file)); }
    }
}

/*
 * Starts child processes with only standard output redirected and returns their exit codes. The
 * shorter overload builds a mono call on AcroPdfEventBridge.exe, and an optional folder lets a
 * test run its own copy of the program.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>
    /// Runs the built program under mono as the README's start command does.
    /// </summary>
    static class ExeRun
    {
        private static readonly string TestDirectory = Path.GetDirectoryName(typeof(ExeRun).Assembly.Location);

        /// <summary>
        /// The path goes four levels up from the test output folder and then into the program's bin
        /// folder, using the same configuration folder name as the tests (the parent of the test
        /// folder) and net48.
        /// </summary>
        internal static readonly string ExeDirectory = Path.GetFullPath(Path.Combine(TestDirectory,
            "../../../../src/AcroPdfEventBridge/bin", new DirectoryInfo(TestDirectory).Parent.Name, "net48"));

        internal static readonly string ThreePagePdf = Path.Combine(TestDirectory, "data", "three-pages.pdf");

        internal static int Run(string arguments, out string output, string exeDirectory = null)
        {
            return Run("mono", "\"" + Path.Combine(exeDirectory ?? ExeDirectory, "AcroPdfEventBridge.exe") + "\" " + arguments, out output);
        }

        internal static int Run(string program, string arguments, out string output)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            // DISPLAY=:99 points Windows Forms at an X display that must already be running.
            // MONO_IOMAP=all lets Mono resolve paths without regard to case and with backslashes.
            startInfo.EnvironmentVariables["DISPLAY"] = ":99";
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(startInfo))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot stall the
                // child.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}

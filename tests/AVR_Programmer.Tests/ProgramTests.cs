using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace AVR_Programmer.Tests
{
    public class ProgramTests
    {
        static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        // Starts a command in the test output folder, where the built program and the FTD2XX
        // stand-in lie. The stand-in writes its flash image to the file that FTD2XX_FLASH names.
        internal static Process Start(string file, string args, string flashImage = "")
        {
            var start = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["FTD2XX_FLASH"] = flashImage;
            return Process.Start(start);
        }

        // Starts the built program under mono as a user does.
        internal static Process Start(string args)
        {
            return Start("mono", "AVR_Programmer.exe " + args);
        }

        // Waits for the program to end; one that does not is killed, so that no run is left behind.
        internal static bool Ends(Process program, int milliseconds)
        {
            if (program.WaitForExit(milliseconds))
                return true;
            program.Kill();
            return false;
        }

        [Fact]
        public void BadCommandLineShowsHelpBoxAndExitsWith1()
        {
            using (Process program = Start("-p FT000001"))
            {
                // The message box blocks until it is closed; its OK button shows that it is up.
                using (Process search = Start("xdotool", "search --sync --onlyvisible --name ^OK$"))
                    Assert.True(Ends(search, 30000), "no message box");
                Assert.False(program.HasExited);
                Start("xdotool", "key Return").WaitForExit();
                Assert.True(Ends(program, 10000));
                Assert.Equal(1, program.ExitCode);
            }
        }

        [Fact]
        public void MissingHexFileExitsWith2()
        {
            using (Process program = Start("-p FT000001 -f missing.hex"))
            {
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                Assert.Contains("HEx-File missing.hex nicht gefunden!", output);
                Assert.Equal(2, program.ExitCode);
            }
        }

        [Fact]
        public void DeviceThatDoesNotOpenExitsWith1()
        {
            // A serial number that no adapter has, and a folder without the FTD2XX driver.
            string noDriver = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            File.Copy(Path.Combine(Dir, "AVR_Programmer.exe"), Path.Combine(noDriver, "AVR_Programmer.exe"));
            string hex = " -f " + Path.Combine("data", "example.hex");
            foreach (string args in new[] { "AVR_Programmer.exe -p FT999999" + hex, Path.Combine(noDriver, "AVR_Programmer.exe") + " -p FT000001" + hex })
                using (Process program = Start("mono", args))
                {
                    Assert.True(Ends(program, 10000), "the run did not end");
                    Assert.Equal(1, program.ExitCode);
                }
        }
    }
}

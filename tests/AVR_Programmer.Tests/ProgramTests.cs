using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace AVR_Programmer.Tests
{
    public class ProgramTests
    {
        static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        // Starts the built program under mono as a user does, from the test output folder.
        internal static Process Start(string file, string args)
        {
            var start = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            return Process.Start(start);
        }

        internal static Process Start(string args)
        {
            return Start("mono", "AVR_Programmer.exe " + args);
        }

        [Fact]
        public void BadCommandLineShowsHelpBoxAndExitsWith1()
        {
            using (Process program = Start("-p FT000001"))
            {
                // The message box blocks until it is closed; its OK button shows that it is up.
                using (Process search = Start("xdotool", "search --sync --onlyvisible --name ^OK$"))
                    Assert.True(search.WaitForExit(30000), "no message box");
                Assert.False(program.HasExited);
                Start("xdotool", "key Return").WaitForExit();
                Assert.True(program.WaitForExit(10000));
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
    }
}

using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace AVR_Programmer.Tests
{
    // Flash runs of the built program on the FTD2XX stand-in (serial number FT000001).
    public class FlashTests
    {
        // Flashes the hex text and returns the exit code, what the program printed and the flash image.
        static int Flash(string hex, out string output, out byte[] image)
        {
            // The image file sits beside the hex file, under its name plus .flash.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, hex);
            using (Process program = ProgramTests.Start("mono", "AVR_Programmer.exe -p FT000001 -f " + file, file + ".flash"))
            {
                // Ends kills a run that lasts past 30 seconds and returns false.
                Assert.True(ProgramTests.Ends(program, 30000), "the run did not end");
                output = program.StandardOutput.ReadToEnd();
                image = File.ReadAllBytes(file + ".flash");
                return program.ExitCode;
            }
        }

        static byte[] Erased()
        {
            // 0x8000 is 32768 bytes, all 0xFF; each expected image starts from this and changes
            // only the written bytes.
            return Enumerable.Repeat((byte)0xFF, 0x8000).ToArray();
        }

        [Fact]
        public void ValidFileIsFlashed()
        {
            string output;
            byte[] image;
            Assert.Equal(0, Flash(File.ReadAllText(Path.Combine("data", "example.hex")), out output, out image));
            Assert.Contains("Update successfull", output);
            byte[] expected = Erased();
            // Range(0x0C, 16) gives the bytes 0x0C through 0x1B, placed from address 0.
            Enumerable.Range(0x0C, 16).Select(b => (byte)b).ToArray().CopyTo(expected, 0x00);
            new byte[] { 0xDE, 0xAD, 0xBE, 0xEF, 0x01, 0x02 }.CopyTo(expected, 0x10);
            new byte[] { 0x55, 0xAA, 0x00, 0x11 }.CopyTo(expected, 0x100);
            Assert.Equal(expected, image);
        }

        [Theory]
        [InlineData(":0400000001020304F1\n", 5, "Checksum Error, restart Update")]
        [InlineData(":106FF800000102030405060708090A0B0C0D0E0F11\n", 6, "Bootbereich")]
        [InlineData(":04000000010203\n", 4, "Error, restart Update")]
        public void DeviceErrorEndsTheRunWithItsCode(string hex, int exitCode, string message)
        {
            string output;
            byte[] image;
            // Each case sits between a valid 2-byte record at address 0 (02+12+34 = 0x48, checksum
            // 0xB8) and the end record. The first record sums to 0x0E, so its checksum should be
            // 0xF2, not 0xF1; the second writes 16 bytes from 0x6FF8 to 0x7007, across 0x7000; the
            // third declares 4 bytes but holds only 3 and no checksum.
            Assert.Equal(exitCode, Flash(":020000001234B8\n" + hex + ":00000001FF\n", out output, out image));
            Assert.Contains(message, output);
            // The time used is printed even when the run ends on an error.
            Assert.Contains("time used", output);
        }

        [Fact]
        public void FileWithoutEndRecordEndsWhenItRunsOut()
        {
            string output;
            byte[] image;
            // One 4-byte record at 0x20 (checksum 0xD2) with no end record: the run ends with 0
            // and the time used, but prints no success message.
            Assert.Equal(0, Flash(":0400200001020304D2\n", out output, out image));
            Assert.Contains("time used", output);
            Assert.DoesNotContain("Update successfull", output);
            byte[] expected = Erased();
            new byte[] { 1, 2, 3, 4 }.CopyTo(expected, 0x20);
            Assert.Equal(expected, image);
        }

        [Fact]
        public void EscapeEndsTheRun()
        {
            string file = Path.GetTempFileName();
            // 5000 empty data records keep the run busy long enough to still be running after 4
            // seconds.
            File.WriteAllLines(file, Enumerable.Repeat(":0000000000", 5000));
            // script gives the program a terminal, so that Escape reaches its console.
            using (Process program = ProgramTests.Start("script", "-qec \"mono AVR_Programmer.exe -p FT000001 -f " + file + "\" /dev/null"))
            {
                Assert.False(program.WaitForExit(4000), "the run ended before Escape");
                // \x1b is the Escape character.
                program.StandardInput.Write("\x1b");
                program.StandardInput.Flush();
                Assert.True(ProgramTests.Ends(program, 10000), "Escape did not end the run");
            }
        }
    }
}

using System.Threading;
using FTDIUSB;
using Xunit;

namespace AVR_Programmer.Tests
{
    // The FTDI wrapper's calls in this process, on the FTD2XX stand-in.
    public class FTDIClassTests
    {
        [Fact]
        public void WrapperCallsWorkOnTheStandIn()
        {
            FTDIClass ftdi = FTDIClass.Instance;
            FTDIClass.DeviceInformation[] devices;
            uint count;
            // ListDevices fills both out values and returns true on success.
            Assert.True(ftdi.ListDevices(out devices, out count));
            Assert.Equal(1u, count);
            Assert.Equal("FT000001", devices[0].SerialNumber);
            Assert.Equal("FT232R USB UART", devices[0].Description);
            Assert.Equal("00.01.02.00", ftdi.getLibraryVersion());

            // The answer B only comes after GU; has been sent at 9600 and the rate raised to
            // 57600.
            Assert.True(ftdi.OpenDevice("FT000001"));
            ftdi.setDeviceValues(9600, 8, 0, 0, 0, false);
            ftdi.Write("GU;");
            ftdi.setDeviceValues(57600, 8, 0, 0, 0, false);
            ftdi.Write("b");
            Assert.Equal(new[] { (byte)'B' }, ftdi.read(-1));
            ftdi.readeeprom();
            ftdi.CloseDevice();

            // The handler is added after CloseDevice, so only the failed write below can set
            // error; that write returns 0 instead of throwing.
            string error = null;
            ftdi.OnWriteError += (sender, e, code, message) => error = message;
            Assert.Equal(0, ftdi.Write("b"));
            Assert.NotNull(error);
        }

        [Fact]
        public void TurningTheReaderOffStopsEveryReader()
        {
            FTDIClass ftdi = FTDIClass.Instance;
            Assert.True(ftdi.OpenDevice("FT000001"));
            ftdi.setDeviceValues(9600, 8, 0, 0, 0, false);
            ftdi.Write("GU;");
            // The second true call must not leave an extra reader behind that the false call below
            // cannot stop.
            ftdi.setDeviceValues(57600, 8, 0, 0, 0, true);
            ftdi.setDeviceValues(57600, 8, 0, 0, 0, true);
            // The reader now sleeps between its polls.
            Thread.Sleep(100);
            ftdi.setDeviceValues(57600, 8, 0, 0, 0, false);
            Thread.Sleep(100);
            ftdi.Write("b");
            Thread.Sleep(200);
            // A reader left running would have taken the answer.
            Assert.Equal(new[] { (byte)'B' }, ftdi.read(-1));
            ftdi.CloseDevice();
        }
    }
}

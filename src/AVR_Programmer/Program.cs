using System;
using System.Threading;
using System.IO;
using CMDLine;
using System.Windows.Forms;
using FTDIUSB;

namespace AVR_Programmer
{
// Commandos
    // -p Port
    // -f Path  
    // /p Port
    // /f Path  


    class Program
    {
        static FTDIClass USBConnect = FTDIClass.Instance;

        static void Main(string[] args)
        {
            CMDLineParser p = new CMDLineParser();
            CMDLineParser.Option port = p.AddStringParameter("-p", "legt den Port fest", true);
            port.AddAlias("/p");
            CMDLineParser.Option hexfile = p.AddStringParameter("-f", "Hexfile festlegen", true);
            hexfile.AddAlias("/f");
            try
            {
                p.Parse(args);
            }
            catch (CMDLineParser.CMDLineParserException e)
            {
                MessageBox.Show(p.HelpMessage() + "\r\n" + "Error: " + e.Message);
                Environment.ExitCode = 1;
                return;
            }
            // Exit code 0 is set before the flash run so that the error cases in UpdateClass can
            // overwrite it with 1, 4, 5 or 6.
            Environment.ExitCode = 0;
            if (!File.Exists(hexfile.Value.ToString()))
            {
                Console.WriteLine("HEx-File " + hexfile.Value + " nicht gefunden!");
                Environment.ExitCode = 2;
                return;
            }
            try
            {
                // The file is opened before the port so that a missing or unreadable file fails
                // before the device is woken.
                UpdateClass.getInstance().openFile(hexfile.Value.ToString());
                USBConnect.OpenDevice(port.Value.ToString());
                USBConnect.setDeviceValues(FTDIClass.FT_BAUD_9600, FTDIClass.FT_BITS_8, FTDIClass.FT_STOP_BITS_1, FTDIClass.FT_PARITY_NONE, FTDIClass.FT_FLOW_NONE, false);
                // This "GU;" wakes the device at 9600 baud; the bootloader handshake then runs at
                // 57600 on the same port.
                USBConnect.Write("GU;");
                Console.WriteLine("Bitte Warten, es wird versucht eine Verbindung her zu stellen");
                // Wait 500ms before changing baudrate
                Thread.Sleep(500);
                // This blocks until the update ends or Escape is pressed; exceptions are printed
                // and end the run with exit code 1.
                UpdateClass.getInstance().Connect(port.Value.ToString(), FTDIClass.FT_BAUD_57600);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Environment.ExitCode = 1;
            }

        }

    }
}

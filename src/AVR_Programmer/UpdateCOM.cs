/*
 * Wraps the shared FTDI device instance for the update. Connect opens the port at the requested
 * baud rate and hooks the read event, and every received buffer is then passed unchanged to
 * UpdateClass.Check_Protocol. Send and DisConnect write strings to the device and close it.
 */
using System;
using FTDIUSB;

namespace AVR_Programmer
{
    class UpdateCOM
    {
        private static readonly object padlock = new object();
        private static volatile UpdateCOM instance = null;

        private static string strUsedPort = string.Empty;
        static FTDIClass USBConnect = FTDIClass.Instance;

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from creating two instances.
        /// </summary>
        public static UpdateCOM getInstance()
        {
            if (instance == null)
                lock (padlock)
                    if (instance == null)
                        instance = new UpdateCOM();
            return instance;
        }
        private UpdateCOM()
        {
        }

        /// <summary>
        /// Port open errors are printed, and a port that is still not open afterwards ends the
        /// update with an exception.
        /// </summary>
        public static void Connect(string strPort, uint baudrate)
        {
            // Initialize the device
            try
            {
                // A failure here is only printed; the Connected check below decides whether the
                // update can go on.
                USBConnect.OpenDevice(strPort);
                USBConnect.setDeviceValues(baudrate, FTDIClass.FT_BITS_8, FTDIClass.FT_STOP_BITS_1, FTDIClass.FT_PARITY_NONE, FTDIClass.FT_FLOW_NONE, true);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            if (!USBConnect.Connected)
                throw new Exception("Error opening port " + strPort);
            // The handler is added only after the port is confirmed open, so a failed open throws
            // before any data can reach the protocol.
            USBConnect.OnRead += new FTDIClass.OnReadEventHandler(BTCOM_OnSerPortDataReceived);
        }

        public static void DisConnect()
        {
            USBConnect.CloseDevice();
        }

        /// <summary>
        /// dwRet is not used; the whole buffer goes to Check_Protocol, whose state changes are what
        /// end the polling loop in UpdateClass.Connect.
        /// </summary>
        private static void BTCOM_OnSerPortDataReceived(object sender, EventArgs e, UInt32 dwRet, byte[] cBuf)
        {
            UpdateClass.getInstance().Check_Protocol(cBuf);
        }


        public static void Send(string strData)
        {
            USBConnect.Write(strData);
        }


    }
}

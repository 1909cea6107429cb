/*
 * Wraps the FTD2XX native library so the process shares one FTDI USB device through the lazily
 * created Instance. OpenDevice opens a device by serial number and stores its handle in m_hPort.
 * Every other device call uses that handle, and Connected simply tests it. setDeviceValues must
 * come next: it sets the line parameters and can start a background reader that polls the receive
 * queue and raises OnRead, while read pulls data on demand instead. Write sends bytes and raises
 * OnWriteError on failure. CloseDevice stops the reader before closing the handle, and ListDevices
 * and getLibraryVersion work without an open handle.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

namespace FTDIUSB
{
    public sealed class FTDIClass
    {
        #region CONSTANTS

        // Baud Rates
        public const uint FT_BAUD_300 = 300;
        public const uint FT_BAUD_600 = 600;
        public const uint FT_BAUD_1200 = 1200;
        public const uint FT_BAUD_2400 = 2400;
        public const uint FT_BAUD_4800 = 4800;
        public const uint FT_BAUD_9600 = 9600;
        public const uint FT_BAUD_14400 = 14400;
        public const uint FT_BAUD_19200 = 19200;
        public const uint FT_BAUD_38400 = 38400;
        public const uint FT_BAUD_57000 = 57000;
        public const uint FT_BAUD_57600 = 57600;
        public const uint FT_BAUD_115200 = 115200;
        public const uint FT_BAUD_230400 = 230400;
        public const uint FT_BAUD_460800 = 460800;
        public const uint FT_BAUD_921600 = 921600;

        // FT_ListDevices uiFlags
        public const uint FT_LIST_NUMBER_ONLY = 0x80000000;
        public const uint FT_LIST_BY_INDEX = 0x40000000;
        public const uint FT_LIST_ALL = 0x20000000;

        // Open Mode
        public const uint FT_OPEN_BY_SERIAL_NUMBER = 1;
        public const uint FT_OPEN_BY_DESCRIPTION = 2;

        // Bit size
        public const byte FT_BITS_8 = 8;
        public const byte FT_BITS_7 = 7;
        public const byte FT_BITS_6 = 6;
        public const byte FT_BITS_5 = 5;

        // Stop bit
        public const byte FT_STOP_BITS_1 = 0;
        public const byte FT_STOP_BITS_1_5 = 1;
        public const byte FT_STOP_BITS_2 = 2;

        // Parity
        public const byte FT_PARITY_NONE = 0;
        public const byte FT_PARITY_ODD = 1;
        public const byte FT_PARITY_EVEN = 2;
        public const byte FT_PARITY_MARK = 3;
        public const byte FT_PARITY_SPACE = 4;

        // Flow Control
        public const ushort FT_FLOW_NONE = 0x0000;
        public const ushort FT_FLOW_RTS_CTS = 0x0100;
        public const ushort FT_FLOW_DTR_DSR = 0x0200;
        public const ushort FT_FLOW_XON_XOFF = 0x0400;

        /// <summary>
        /// setDeviceValues ORs the two purge bits, so it passes 0x03 and clears both the receive
        /// and transmit buffers in one call.
        /// </summary>
        const byte FT_PURGE_RX = 0x01;
        const byte FT_PURGE_TX = 0x02;


        const uint FT_EVENT_RXCHAR = 0x0001;
        const uint FT_EVENT_MODEM_STATUS = 0x0002;

        /// <summary>
        /// The native functions return a plain int that is mapped onto this enum by value, so the
        /// members must stay in this order starting at 0. For example, a return of 4 reads as
        /// FT_IO_ERROR, and reordering the members would mislabel every status.
        /// </summary>
        enum FT_STATUS : int
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,
            FT_DEVICE_NOT_OPENED_FOR_ERASE,
            FT_DEVICE_NOT_OPENED_FOR_WRITE,
            FT_FAILED_TO_WRITE_DEVICE,
            FT_EEPROM_READ_FAILED,
            FT_EEPROM_WRITE_FAILED,
            FT_EEPROM_ERASE_FAILED,
            FT_EEPROM_NOT_PRESENT,
            FT_EEPROM_NOT_PROGRAMMED,
            FT_INVALID_ARGS,
            FT_OTHER_ERROR
        };
        #endregion
        #region DLLImports

        //Create FTDI_API object to support singleton pattern
        private static readonly object padlock = new object();
        private static FTDIClass instance = null;

        [DllImport("FTD2XX.dll")]
        private static extern unsafe FT_STATUS FT_ListDevices(void* pvArg1, void* pvArg2, uint dwFlags);

        /// <summary>
        /// Same native entry point as the overload above, but the first argument is passed as a
        /// plain number instead of a pointer.
        /// </summary>
        [DllImport("FTD2XX.dll")]
        private static extern unsafe FT_STATUS FT_ListDevices(uint pvArg1, void* pvArg2, uint dwFlags);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_Open(uint uiPort, ref uint ftHandle);

        [DllImport("FTD2XX.dll")]
        private static extern unsafe FT_STATUS FT_OpenEx(void* pvArg1, uint dwFlags, ref uint ftHandle);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_Close(uint ftHandle);

        [DllImport("FTD2XX.dll")]
        private static extern unsafe FT_STATUS FT_Read(uint ftHandle, void* lpBuffer, uint dwBytesToRead, ref uint lpdwBytesReturned);

        [DllImport("FTD2XX.dll")]
        private static extern unsafe FT_STATUS FT_Write(uint ftHandle, void* lpBuffer, uint dwBytesToRead, ref uint lpdwBytesWritten);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetBaudRate(uint ftHandle, uint dwBaudRate);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetDataCharacteristics(uint ftHandle, byte uWordLength, byte uStopBits, byte uParity);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetFlowControl(uint ftHandle, ushort usFlowControl, byte uXon, byte uXoff);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetDtr(uint ftHandle);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_ClrDtr(uint ftHandle);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetRts(uint ftHandle);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_ClrRts(uint ftHandle);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_GetModemStatus(uint ftHandle, ref uint lpdwModemStatus);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetChars(uint ftHandle, byte uEventCh, byte uEventChEn, byte uErrorCh, byte uErrorChEn);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_Purge(uint ftHandle, uint dwMask);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetTimeouts(uint ftHandle, uint dwReadTimeout, uint dwWriteTimeout);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_GetQueueStatus(uint ftHandle, ref uint lpdwAmountInRxQueue);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetBreakOn(uint ftHandle);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetBreakOff(uint ftHandle);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_GetStatus(uint ftHandle, ref uint lpdwAmountInRxQueue, ref uint lpdwAmountInTxQueue, ref uint lpdwEventStatus);

        [DllImport("FTD2XX.dll")]
        private static extern unsafe FT_STATUS FT_SetEventNotification(uint ftHandle, uint dwEventMask, void* pvArg);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_ResetDevice(uint ftHandle);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetDivisor(uint ftHandle, char usDivisor);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_GetLatencyTimer(uint ftHandle, ref byte pucTimer);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetLatencyTimer(uint ftHandle, byte ucTimer);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_GetBitMode(uint ftHandle, ref byte pucMode);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetBitMode(uint ftHandle, byte ucMask, byte ucEnable);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_SetUSBParameters(uint ftHandle, uint dwInTransferSize, uint dwOutTransferSize);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_StopInTask(uint ftHandle);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_CreateDeviceInfoList(out uint lpdwNumDevs);

        /// <summary>
        /// Sequential layout with Pack = 1 keeps the fields in declaration order with no padding,
        /// so order and sizes must match what the native list function writes. ByValTStr stores
        /// each string inline as a fixed block of 16 or 64 characters, not as a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceInformation
        {
            public uint Flags;
            public uint Type;
            public uint ID;
            public uint LocationID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string SerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string Description;
            public uint ftHandle;
        };

        /// <summary>
        /// EntryPoint binds to the native FT_GetDeviceInfoList under a different managed name. In,
        /// Out makes the marshaller copy the array the native side fills back into devInfo.
        /// </summary>
        [DllImport("FTD2XX.dll", EntryPoint = "FT_GetDeviceInfoList")]
        private static extern FT_STATUS GetDeviceInfoList([In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)] DeviceInformation[] pDest, out uint lpdwNumDevs);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_EE_Read(uint ftHandle, [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 1)] ProgramData[] pData);

        /// <summary>
        /// The four byte arrays are raw buffers that the native call fills with the EEPROM strings,
        /// alongside the ProgramData array it fills.
        /// </summary>
        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_EE_ReadEx(uint ftHandle, [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 1)] ProgramData[] pData, [MarshalAs(UnmanagedType.LPArray)] Byte[] Manufacturer, [MarshalAs(UnmanagedType.LPArray)] Byte[] ManufacturerId, [MarshalAs(UnmanagedType.LPArray)] Byte[] Description, [MarshalAs(UnmanagedType.LPArray)] Byte[] SerialNumber);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_GetLibraryVersion(out uint lpdwDLLVersion);

        [DllImport("FTD2XX.dll")]
        private static extern FT_STATUS FT_GetDriverVersion(uint ftHandle, out uint lpdwDriverVersion);

        #endregion

        /// <summary>
        /// The constructor is private, so the only way to get an object is the Instance property.
        /// </summary>
        private FTDIClass()
        { }

        public string getLibraryVersion()
        {
            VersionUnion sLib = new VersionUnion();
            FT_GetLibraryVersion(out sLib.uiDLLVersion);
            return string.Format("{0:X2}.{1:X2}.{2:X2}.{3:X2}", sLib.Byte3, sLib.Byte2, sLib.Byte1, sLib.Byte0);
        }

        public static FTDIClass Instance
        {
            get
            {
                // Every access takes the lock, even after creation, so concurrent first callers
                // cannot create two instances.
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new FTDIClass();
                    }
                    return instance;
                }
            }
        }

        #region EVENTS

        /// <summary>
        /// dwRet is the number of bytes the driver reported, and cBuf is a fresh array per event
        /// whose length is the queued count polled just before the read.
        /// </summary>
        public delegate void OnReadEventHandler(object sender, System.EventArgs e, uint dwRet, byte[] cBuf);
        public event OnReadEventHandler OnRead;

        public delegate void OnErrorEventHandler(object sender, System.EventArgs e, int ECode, string strError);
        public event OnErrorEventHandler OnWriteError;

        #endregion

        #region MEMBERS
        /// <summary>
        /// Zero means no device is open. OpenDevice sets it, CloseDevice clears it, and ReadThread
        /// exits once it sees zero.
        /// </summary>
        uint m_hPort = 0;
        bool m_fContinue = false;
        Thread m_pThreadRead = null;
        #endregion

        #region PROPERTIES
        public bool Connected
        {
            get { return m_hPort != 0; }
        }

        #endregion

        #region WRAPPER METHODS

        /// <summary>
        /// Runs on its own thread, so OnRead handlers run there and not on the caller's thread.
        /// Every 10 ms it asks how many bytes are queued, reads exactly that many into a new array,
        /// and raises OnRead only when the read succeeds with at least one byte. A new array per
        /// batch means a handler can keep cBuf without it being overwritten.
        /// </summary>
        unsafe void ReadThread()
        {
            byte[] cBuf = new byte[1];
            uint cbRead = 0;
            uint nBuf = 0;
            FT_STATUS ftRet = FT_STATUS.FT_OTHER_ERROR;

            try
            {
                while (true)
                {
                    // Checked on every pass, so CloseDevice clearing the handle ends the loop even
                    // if the thread is not aborted.
                    if (m_hPort == 0)
                        return;
                    ftRet = FT_GetQueueStatus(m_hPort, ref nBuf);

                    if ((ftRet == FT_STATUS.FT_OK) && (nBuf > 0))
                    {
                        cBuf = new byte[nBuf];

                        fixed (byte* pointer = cBuf)
                        {
                            ftRet = FT_Read(m_hPort, pointer, nBuf, ref cbRead);
                        }


                        if ((ftRet == FT_STATUS.FT_OK) && (cbRead > 0))
                        {
                            EventArgs e = new EventArgs();
                            if (OnRead != null) OnRead(this, e, cbRead, cBuf);
                        }

                    }

                    Thread.Sleep(10);
                }
            }
            catch (ThreadAbortException)
            {
                return;
            }
        }

        /// <summary>
        /// Opens only when no handle is held. If a device is already open, ftRet stays
        /// FT_OTHER_ERROR and the method returns false without touching the existing handle.
        /// </summary>
        public unsafe bool OpenDevice(string strSerialNumber)
        {

            uint dwFlags = FT_OPEN_BY_SERIAL_NUMBER;
            FT_STATUS ftRet = FT_STATUS.FT_OTHER_ERROR;

            if (m_hPort == 0)
            {
                // FT_OpenEx expects a NUL-terminated C string. GetBytes adds no terminator, so one
                // is appended to the serial number.
                byte[] btstrSerialNumber = Encoding.ASCII.GetBytes(strSerialNumber + "\0");
                fixed (void* pDevNum = btstrSerialNumber)
                {
                    ftRet = FT_OpenEx(pDevNum, dwFlags, ref m_hPort);
                }
                // The handle is forced back to 0 on failure so Connected and the other methods,
                // which treat any nonzero value as open, see no device.
                if (ftRet != FT_STATUS.FT_OK)
                    m_hPort = 0;
            }

            return (ftRet == FT_STATUS.FT_OK);
        }

        /// <summary>
        /// Fills a ProgramData header and four 40-byte buffers, calls FT_EE_ReadEx on the current
        /// handle, and converts each buffer with ByteArrayToString. The native status is not
        /// checked.
        /// </summary>
        public void readeeprom()
        {
            ProgramData[] prog = new ProgramData[1];
            prog[0].Signature1 = 0;
            prog[0].Signature2 = 0xffffffff;
            prog[0].Version = 2;
            Byte[] Man = new Byte[40];
            Byte[] ManId = new Byte[40];
            Byte[] Des = new Byte[40];
            Byte[] SerNum = new Byte[40];
            FT_EE_ReadEx(m_hPort, prog, Man, ManId, Des, SerNum);
            string ssman = Man.ByteArrayToString();
            string ssManId = ManId.ByteArrayToString();
            string ssDes = Des.ByteArrayToString();
            string ssSerNum = SerNum.ByteArrayToString();
         }

        /// <summary>
        /// Applies baud rate, data bits, stop bits, parity and flow control, then purges both
        /// buffers and sets 3000 ms read and write timeouts. It returns false only when no device
        /// is open. Otherwise it returns true whatever the individual driver calls report.
        /// </summary>
        public bool setDeviceValues(uint uiBaudrate, byte byBits, byte byStopBits,
                      byte byParity, ushort usFlowControl, bool useThread)
        {
            if (m_hPort == 0)
                return false;

            FT_SetBaudRate(m_hPort, uiBaudrate);
            FT_SetDataCharacteristics(m_hPort, byBits, byStopBits, byParity);
            FT_SetFlowControl(m_hPort, usFlowControl, 0, 0);
            FT_Purge(m_hPort, (FT_PURGE_RX | FT_PURGE_TX));
            FT_SetTimeouts(m_hPort, 3000, 3000);

            // Each true call stops the reader tracked in m_pThreadRead before it starts another, so
            // only one thread reads.
            if (useThread)
            {
                // The order matters: the old reader is aborted and joined before the new one
                // starts.
                m_fContinue = true;
                StopReadThread();
                m_pThreadRead = new Thread(ReadThread);
                m_pThreadRead.Start();
            }
            // The reader spends most of its time asleep between polls, so any live reader is stopped.
            else if (m_pThreadRead != null && m_pThreadRead.IsAlive)
            {
                m_fContinue = false;
                m_pThreadRead.Abort();
            }
            return true;
        }

        /// <summary>
        /// Stops the reader tracked in m_pThreadRead. Join waits at most 100 ms.
        /// </summary>
        void StopReadThread()
        {
            if (m_pThreadRead != null)
            {
                m_pThreadRead.Abort();
                m_pThreadRead.Join(100);
            }
        }

        /// <summary>
        /// Close Device
        /// </summary>
        public void CloseDevice()
        {
            // Nothing happens when no device is open, so calling this twice is harmless.
            if (m_hPort != 0)
            {
                // Every close of an open device takes at least 200 ms, plus up to 100 ms in
                // StopReadThread's join.
                Thread.Sleep(200);
                // The reader is stopped before FT_Close so it never calls FT_Read on a closed
                // handle.
                StopReadThread();
                FT_Close(m_hPort);
                // Clearing the handle makes Connected false and lets OpenDevice open a device
                // again.
                m_hPort = 0;
            }
        }

        /// <summary>
        /// Works in two steps: FT_CreateDeviceInfoList reports the count, an array of that size is
        /// allocated, and GetDeviceInfoList fills it. With no devices or a failed count, devInfo is
        /// null and the result is false. If the second call fails, devInfo keeps the allocated
        /// array of default entries and the result is still false.
        /// </summary>
        public bool ListDevices(out DeviceInformation[] devInfo, out uint nDevNum)
        {
            if (FT_CreateDeviceInfoList(out nDevNum) != FT_STATUS.FT_OK || nDevNum == 0)
            {
                devInfo = null;
                return false;
            }

            devInfo = new DeviceInformation[nDevNum];
            // nDevNum is overwritten by the second call, so it reflects the number of entries the
            // driver actually filled.
            if (GetDeviceInfoList(devInfo, out nDevNum) != FT_STATUS.FT_OK)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The string is turned into bytes by StringToByteArray and then sent by the byte overload,
        /// so its return codes and error event apply.
        /// </summary>
        public int Write(string strBuf)
        {
            return Write(strBuf.StringToByteArray());
        }

        /// <summary>
        /// Write to Port
        /// </summary>
        /// <param name="cBuf">Byte Data</param>
        /// <returns>0: Io Error, 1: Ok</returns>
        public unsafe int Write(byte[] cBuf)
        {
            uint cbWritten = 0;
            FT_STATUS ftRet = FT_STATUS.FT_OTHER_ERROR;
            // A null buffer throws NullReferenceException here, before any native call.
            int nCount = cBuf.Length;


            fixed (byte* pointer = cBuf)
            {
                ftRet = FT_Write(m_hPort, pointer, (uint)nCount, ref cbWritten);
            }

            // Only the returned status is checked, not cbWritten, so a short write that reports
            // FT_OK still returns 1. On failure, the event carries code 1 and the status name from
            // Convert.ToString, for example "Failed To Write FT_IO_ERROR".
            if (ftRet != FT_STATUS.FT_OK)
            {
                EventArgs e = new EventArgs();
                if (OnWriteError != null) OnWriteError(this, e, 1, "Failed To Write " + Convert.ToString(ftRet));
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Returns null when no device is open, when nothing is queued, or when the read fails or
        /// returns no bytes. Passing -1 reads exactly the queued count. Any other nCount requests
        /// that many bytes, and the driver may wait up to the read timeout for them.
        /// </summary>
        public unsafe byte[] read(int nCount)
        {
            byte[] cBuf = new byte[1];
            uint cbRead = 0;


            uint nBuf = 0;
            FT_STATUS ftRet = FT_STATUS.FT_OTHER_ERROR;
            if (m_hPort == 0)
                return null;
            ftRet = FT_GetQueueStatus(m_hPort, ref nBuf);

            if ((ftRet == FT_STATUS.FT_OK) && (nBuf > 0))
            {
                // With an explicit nCount, the returned array has nCount elements whatever cbRead
                // is. For example, nCount 8 with 3 bytes read returns 8 bytes whose last 5 are
                // zero.
                if (nCount != -1)
                    cBuf = new byte[nCount];
                else
                    cBuf = new byte[nBuf];

                fixed (byte* pointer = cBuf)
                {
                    if (nCount != -1)
                        ftRet = FT_Read(m_hPort, pointer, (uint)nCount, ref cbRead);
                    else
                        ftRet = FT_Read(m_hPort, pointer, nBuf, ref cbRead);
                }
                if ((ftRet == FT_STATUS.FT_OK) && (cbRead > 0))
                {
                    return cBuf;
                }
            }
            return null;
        }
        #endregion


        #region Versionsinformation
        /// <summary>
        /// Object used to hold Version Number
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct VersionUnion
        {
            [FieldOffset(0)]
            public uint uiDLLVersion;
            [FieldOffset(3)]
            public byte Byte3;
            [FieldOffset(2)]
            public byte Byte2;
            [FieldOffset(1)]
            public byte Byte1;
            [FieldOffset(0)]
            public byte Byte0;

        }

        //*******  The EEPROM Structure ******************************************
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ProgramData
        {
            public uint Signature1;
            public uint Signature2;
            public uint Version;        // 0 = original, 1 = without serial no., 2 = FT232R extensions
            public short VendorId;
            public short ProductId;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string Manufacturer;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string ManufacturerId;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string Description;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string SerialNumber;

            public short MaxPower;
            public short PnP;
            public short SelfPowered;
            public short RemoteWakeup;
            //Rev4 extensions
            public byte Rev4;
            public byte IsoIn;
            public byte IsoOut;
            public byte PullDownEnable;

            public byte SerNumEnable;
            public byte USBVersionEnable;
            public short USBVersion;

            //Rev5 extensions
            public byte Rev5;
            public byte IsoInA;
            public byte IsoInB;
            public byte IsoOutA;

            public byte IsoOutB;
            public byte PullDownEnable5;
            public byte SerNumEnable5;
            public byte USBVersionEnable5;
            public short USBVersion5;
            public byte AIsHighCurrent;
            public byte BIsHighCurrent;
            public byte IFAIsFifo;
            public byte IFAIsFifoTar;
            public byte IFAIsFastSer;
            public byte AIsVCP;
            public byte IFBIsFifo;
            public byte IFBIsFifoTar;
            public byte IFBIsFastSer;
            public byte BIsVCP;

            //FT232R extensions
            public byte UseExtOsc;
            public byte HighDriveIOs;
            public byte EndpointSize;
            public byte PullDownEnableR;
            public byte SerNumEnableR;

            public byte InvertTXD;
            public byte InvertRXD;
            public byte InvertRTS;
            public byte InvertCTS;
            public byte InvertDTR;
            public byte InvertDSR;
            public byte InvertDCD;
            public byte InvertRI;

            public byte Cbus0;
            public byte Cbus1;
            public byte Cbus2;
            public byte Cbus3;
            public byte Cbus4;
            public byte RIsVCP;
        }
        #endregion
    }
}

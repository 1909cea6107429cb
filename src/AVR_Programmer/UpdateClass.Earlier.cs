/*
 * Drives a firmware update over a serial link as a single shared instance. openFile opens a text
 * file of lines, and Connect opens the port through UpdateCOM and sends "b" every half second
 * until the device answers. Check_Protocol runs received bytes one at a time through a state
 * machine: 'B' starts a timer and sends "u", 'U' sends the first line, and each '.' sends the
 * next. Connect blocks until Check_Protocol clears running after success, an error code or the end
 * of the file, and Environment.ExitCode carries the outcome. openFile must run before the 'U'
 * reply, because sending reads from its stream.
 */
namespace AVR_Programmer
{
    using System;
    using System.Text;
    using System.Threading;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Hauptteil der Update-Programm. Baut Kommunikation auf, empfängt Protokollantwort u. steuert den Update-Prozess
    /// </summary>
    class UpdateClass
    {
        // static Variablen und Hilfsfuntionen

        private static readonly object padlock = new object();
        /// <summary>
        /// volatile keeps the unlocked first read in getInstance from seeing a stale value.
        /// </summary>
        private static volatile UpdateClass instance = null;

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops a thread that waited on padlock from creating a second one.
        /// </summary>
        public static UpdateClass getInstance()
        {
            if (instance == null)
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new UpdateClass();
                    }
                }
            }
            return instance;
        }

        // Member / Instanz Variablen
        private int wackelpos;
        /// <summary>
        /// The mask wraps the spinner index only because the size is a power of two; with size 4
        /// the mask is 3, so position 3 plus one gives 4 &amp; 3 = 0.
        /// </summary>
        private const int wackel_SIZE = 4;
        private const int wackel_MASK = wackel_SIZE - 1;
        /// <summary>
        /// Each entry starts with a backspace, so printing the next one overwrites the previous
        /// spinner character on the console in place.
        /// </summary>
        private String[] wackel = { "\x08|", "\x08/", "\x08-", "\x08\\" };

        /// <summary>
        /// States of Check_Protocol in the order a run passes through them; PROGRAM_IDLE is also
        /// the state before and after a run, and in it received bytes are ignored.
        /// </summary>
        private enum eUpdate_Protocol
        {
            WAIT_FOR_BL = 0,
            WAIT_FOR_ERASE,
            WAIT_FOR_PROGRAMEND,
            PROGRAM_END,
            PROGRAM_IDLE
        };
        /// <summary>
        /// Shared state: Connect sends wake-up requests only while this is WAIT_FOR_BL, and
        /// Check_Protocol and sendLine advance it.
        /// </summary>
        private eUpdate_Protocol Update_Statecounter;
        /// <summary>
        /// Starts true; Check_Protocol clears it on success, on an error code and in PROGRAM_END,
        /// which ends the wait loop in Connect.
        /// </summary>
        private bool running = true;
        /// <summary>
        /// Opened by openFile and read one line per sendLine call.
        /// </summary>
        private StreamReader stream;
        private Stopwatch stopWatch = new Stopwatch();

        // Member / Instanz Funktionen

        private UpdateClass() { }

        /// <summary>
        /// Blocks the calling thread until running becomes false, so received bytes have to reach
        /// Check_Protocol from elsewhere while this runs.
        /// </summary>
        public void Connect(string strPort, uint baudrate)
        {
            // Idle first, so bytes handed to Check_Protocol while the port opens and settles hit
            // its default case and are ignored.
            Update_Statecounter = eUpdate_Protocol.PROGRAM_IDLE;

            try
            {
                UpdateCOM.Connect(strPort, baudrate);

                Thread.Sleep(1000);

                Update_Statecounter = eUpdate_Protocol.WAIT_FOR_BL;
                do
                {
                    // Repeats "b" every 500 ms until the 'B' reply moves the state on; after that
                    // the loop only yields with Sleep(0) until running is cleared.
                    if (Update_Statecounter == eUpdate_Protocol.WAIT_FOR_BL)
                    {
                        UpdateCOM.Send("b");
                        Thread.Sleep(500);
                    }
                    else
                        Thread.Sleep(0);
                } while (running);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // Exit code 1 marks a failure to connect or send; Check_Protocol uses 4 to 6 for
                // errors reported by the device.
                Environment.ExitCode = 1;
            }
        }

        public static String aByteToStr(byte[] abyte, int index, int size)
        {
            // Both converters use Encoding.Default, the same encoding openFile reads with, so
            // bytes and strings map back consistently.
            return Encoding.Default.GetString(abyte, index, size);
        }
        public static byte[] StrToaByte(String str)
        {
            return Encoding.Default.GetBytes(str);
        }

        /// <summary>
        /// Throws after printing the name if the file is missing, and wraps any failure to create
        /// the reader with the original as the inner exception.
        /// </summary>
        public void openFile(String fname)
        {
            //funktion überprüft ob Datei existiert
            if (!File.Exists(fname))
            {
                Console.Write("Error opening infile: " + fname + "\n");
                throw new Exception("Error opening file");
            }

            //Datei zum lesen offnen
            try
            {
                stream = new StreamReader(fname, Encoding.Default);
            }
            catch (Exception e)
            {
                Console.Write("Error opening infile: " + fname + e.Message + "\n");
                throw new Exception("Error opening file", e);
            }
        }


        private delegate void UpdateControl(String str);

        /// <summary>
        /// Reads the next line and puts ':' at byte 0, then parses byte i from characters 2i-1 and
        /// 2i and ends with a newline. On end of file or an empty line it sets PROGRAM_END and
        /// returns the zero-filled 22-byte buffer.
        /// </summary>
        private byte[] convert()
        {
            byte[] msg = new byte[22];

            string line = stream.ReadLine();

            if (!string.IsNullOrEmpty(line))
            {
                msg = new byte[line.Length / 2];

                msg[0] = Convert.ToByte(':');

                int i;
                for (i=1; i * 2 < line.Length; i++)
                    msg[i] = Convert.ToByte(line.Substring(i * 2 - 1, 2), 16);
                msg[i] = Convert.ToByte('\n');
            }
            else
                Update_Statecounter = eUpdate_Protocol.PROGRAM_END;

            return msg;
        }

        /// <summary>
        /// Parses consecutive two-character hex pairs. An odd trailing character is dropped because
        /// cnt rounds down, so "0A1" gives the single byte 0x0A. Returns null for a null or empty
        /// string.
        /// </summary>
        private byte[] asciihex2byte(string hexText)
        {
            byte[] bRetBuffer = null;
            string strValue = null;

            if (!string.IsNullOrEmpty(hexText))
            {
                int cnt = hexText.Length / 2;
                bRetBuffer = new byte[cnt];

                int startIndex = 0;
                for (int i = 0; i < cnt; i++)
                {
                    strValue = hexText.Substring(startIndex, 2);

                    //どこの値から区切れば適切か求める
                    startIndex = startIndex + 2;

                    //16進数に変換する
                    bRetBuffer[i] = Convert.ToByte(strValue, 16);
                }
            }
            return bRetBuffer;
        }

        /// <summary>
        /// ReadLine returns null at end of file; that or an empty line switches to PROGRAM_END, so
        /// the next received byte is handled there instead of as an acknowledgement.
        /// </summary>
        private void sendLine()
        {
            string line = stream.ReadLine();

            if (!string.IsNullOrEmpty(line))
            {
                UpdateCOM.Send(line);
                UpdateCOM.Send("\n");
            }
            else
                Update_Statecounter = eUpdate_Protocol.PROGRAM_END;
        }

        public void GUI_Output(string str)
        {

        }

        /// <summary>
        /// Eigentliche Steuerung des Update-Programms
        /// </summary>
        public void Check_Protocol(byte[] Data_Bytes)
        {
            TimeSpan eventTime = new TimeSpan();

            // Bytes are handled in order, so several replies arriving in one buffer each advance
            // the state; a byte that matches no case for the current state is ignored.
            foreach (byte c in Data_Bytes)
            {
                switch (Update_Statecounter)
                {
                    case eUpdate_Protocol.WAIT_FOR_BL:
                        if (Convert.ToChar(c) == 'B')
                        {
                            Update_Statecounter = eUpdate_Protocol.WAIT_FOR_ERASE;
                            Console.Write("Update starting: ");
                            GUI_Output("Update starting: ");
                            // Timing starts at the bootloader's answer, not in Connect, so the
                            // printed time covers only the exchange that follows.
                            stopWatch = Stopwatch.StartNew();
                            // The state changes before "u" is sent, so a 'U' reply arriving in the
                            // same buffer is already matched.
                            UpdateCOM.Send("u");
                        }
                        break;

                    case eUpdate_Protocol.WAIT_FOR_ERASE:
                        if (Convert.ToChar(c) == 'U')
                        {
                            Update_Statecounter = eUpdate_Protocol.WAIT_FOR_PROGRAMEND;
                            sendLine();
                        }
                        break;

                    case eUpdate_Protocol.WAIT_FOR_PROGRAMEND:
                        switch (Convert.ToChar(c))
                        {
                            // 'D' is accepted and ignored, neither sending a line nor changing
                            // state.
                            case 'D':
                                break;

                            // The codes 'E', 'C' and 'F' set exit codes 4, 5 and 6 and end the run
                            // at once; PROGRAM_END then only prints the time on a later byte.
                            case 'E':
                                Update_Statecounter = eUpdate_Protocol.PROGRAM_END;
                                Console.Write("\nError, restart Update: ");
                                GUI_Output("\nError, restart Update: ");
                                Environment.ExitCode = 4;
                                running = false;
                                break;

                            case 'C':
                                Update_Statecounter = eUpdate_Protocol.PROGRAM_END;
                                Console.Write("\nChecksum Error, restart Update: ");
                                GUI_Output("\nChecksum Error, restart Update: ");
                                Environment.ExitCode = 5;
                                running = false;
                                break;

                            case 'F':
                                Update_Statecounter = eUpdate_Protocol.PROGRAM_END;
                                Console.Write("\nError, es wurde versucht den Bootbereich zu Überschrieben: ");
                                GUI_Output("\nError, es wurde versucht den Bootbereich zu Überschrieben: ");
                                Environment.ExitCode = 6;
                                running = false;
                                break;

                            case '.':
                                // Each '.' acknowledges a line: the spinner advances one step from
                                // index 0, so the first symbol shown is "/", and then the next
                                // line goes out.
                                wackelpos = (wackelpos + 1) & wackel_MASK;
                                Console.Write(wackel[wackelpos]);
                                GUI_Output(wackel[wackelpos]);
                                sendLine();
                                break;

                            // On '*' the run succeeds: "x" is sent, the time is printed and the
                            // state goes straight to PROGRAM_IDLE, so later bytes do not print the
                            // time again.
                            case '*':
                                {
                                    Update_Statecounter = eUpdate_Protocol.PROGRAM_END;
                                    stopWatch.Stop();
                                    Console.Write("\nUpdate successfull: \n");
                                    GUI_Output("\nUpdate successfull: \n");
                                    UpdateCOM.Send("x");
                                    eventTime = stopWatch.Elapsed;
                                    // Only minutes, seconds and hundredths are shown: 83,456 ms
                                    // prints as 01:23.45, and any whole hours are dropped.
                                    Console.WriteLine("time used: " + string.Format("{0:00}:{1:00}.{2:00}", eventTime.Minutes, eventTime.Seconds, eventTime.Milliseconds / 10));
                                    GUI_Output("time used: " + string.Format("{0:00}:{1:00}.{2:00}", eventTime.Minutes, eventTime.Seconds, eventTime.Milliseconds / 10));
                                    Update_Statecounter = eUpdate_Protocol.PROGRAM_IDLE;
                                    running = false;
                                    break;
                                }
                        }
                        break;

                    // Reached after an error code or the end of the file. The next byte received
                    // prints the time and, after the end of the file, releases the wait loop in
                    // Connect; an error has released it already.
                    case eUpdate_Protocol.PROGRAM_END:
                        eventTime = stopWatch.Elapsed;
                        Console.WriteLine("time used: " + string.Format("{0:00}:{1:00}.{2:00}", eventTime.Minutes, eventTime.Seconds, eventTime.Milliseconds / 10));
                        GUI_Output("time used: " + string.Format("{0:00}:{1:00}.{2:00}", eventTime.Minutes, eventTime.Seconds, eventTime.Milliseconds / 10));
                        Update_Statecounter = eUpdate_Protocol.PROGRAM_IDLE;
                        running = false;
                        break;

                    // PROGRAM_IDLE lands here, so bytes that arrive before Connect sets
                    // WAIT_FOR_BL or after a finished run change nothing.
                    default:
                        break;
                }
            }
        }
    }
}

/*
 * Runs a bootloader update over the serial link. openFile must come first, because the lines sent
 * later are read from its stream. Connect opens the port and polls, sending "b" every 500 ms until
 * the device answers. Received bytes drive Check_Protocol, a state machine that sends "u" on 'B',
 * then one hex line on 'U' and on each '.'. A '*' reply is success, and 'E', 'C' or 'F' set exit
 * codes 4, 5 or 6. The loop ends when running is cleared by Escape or by Check_Protocol, and then
 * the port is closed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Text;

namespace AVR_Programmer
{
    class UpdateClass
    {
        /// <summary>
        /// The normal order is WAIT_FOR_BL, WAIT_FOR_ERASE, WAIT_FOR_PROGRAMEND, then PROGRAM_END
        /// and PROGRAM_IDLE. PROGRAM_IDLE is also the state before the port is ready, and
        /// Check_Protocol ignores bytes in that state.
        /// </summary>
        private enum eUpdate_Protocol
        {
            WAIT_FOR_BL = 0,
            WAIT_FOR_ERASE,
            WAIT_FOR_PROGRAMEND,
            PROGRAM_END,
            PROGRAM_IDLE
        }

        private static readonly object padlock = new object();
        private static volatile UpdateClass instance = null;
        /// <summary>
        /// Index into the spinner, wrapped with the mask: 3 + 1 = 4, and 4 &amp; 3 = 0.
        /// </summary>
        int wackelpos = 0;
        /// <summary>
        /// Each entry starts with a backspace, so the new character overwrites the previous one in
        /// place.
        /// </summary>
        string[] wackel = new string[] {"\b|", "\b/", "\b-", "\b\\" };
        const int wackel_SIZE = 4;
        const int wackel_MASK = (wackel_SIZE - 1); // should be ok as long as count is power of 2


        /// <summary>
        /// Shared by the polling loop in Connect and Check_Protocol. Clearing it in either place
        /// ends the loop.
        /// </summary>
        bool running = true;
        eUpdate_Protocol Update_Statecounter;
        /// <summary>
        /// Set by openFile; sendLine reads one line from it per request from the device.
        /// </summary>
        StreamReader stream;
        Stopwatch stopWatch = new Stopwatch();
        public static UpdateClass getInstance()
        {
            if (instance == null)
                lock (padlock)
                    if (instance == null)
                        instance = new UpdateClass();
            return instance;
        }


        private UpdateClass()
        {
        }



        public void Connect(string strPort, uint baudrate)
        {
            // Bytes that arrive while the port opens and during the one-second wait fall into the
            // default branch of Check_Protocol and are ignored.
            Update_Statecounter = eUpdate_Protocol.PROGRAM_IDLE;
            try
            {
                UpdateCOM.Connect(strPort, baudrate);
                Thread.Sleep(1000);
                Update_Statecounter = eUpdate_Protocol.WAIT_FOR_BL;
                do
                {
                    // Escape only stops the loop; the state is left as it is, and the port is
                    // closed after the loop.
                    if (Console.KeyAvailable)
                    {
                        if (Console.ReadKey(false).Key == ConsoleKey.Escape)
                        { 
                            running = false;
                        }
                    }

                    // Check_Protocol sets PROGRAM_IDLE only together with clearing running, so the
                    // loop ends right after this close.
                    if(Update_Statecounter == eUpdate_Protocol.PROGRAM_IDLE)
                    {
                        UpdateCOM.DisConnect();
                    }

                    // Keeps probing with "b" every 500 ms until Check_Protocol sees 'B' and
                    // changes the state.
                    if (Update_Statecounter == eUpdate_Protocol.WAIT_FOR_BL)
                    {
                        UpdateCOM.Send("b");
                        Thread.Sleep(500);
                    }
                    else
                    {
                        // In every other state the loop only yields, so it keeps checking the
                        // keyboard and running without waiting.
                        Thread.Sleep(0);
                    }

                } while (running);
            }
            catch (Exception e)
            {
                // Covers a port that could not be opened and any other failure in the loop; these
                // end the run with exit code 1.
                Console.WriteLine(e.Message);
                Environment.ExitCode = 1;
            }
            // Reached after a normal end and after an exception alike.
            UpdateCOM.DisConnect();
        }

        public static string aByteToStr(byte[] abyte, int index, int size)
        {
            return Encoding.Default.GetString(abyte, index, size);
        }

	    public static byte[] StrToaByte(string str)
        {
            return Encoding.Default.GetBytes(str);
        }

        /// <summary>
        /// Both the missing-file case and a reader that fails to open print a message and throw.
        /// Program catches that and sets exit code 1.
        /// </summary>
        public void openFile(string fname)
        {
            if (!File.Exists(fname))
            {
                Console.Write("Error opening infile: " + fname + "\n");
                throw new Exception("Error opening file");   
            }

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

        private byte[] convert()
        {
            byte[] databyte = new byte[22];
            string line = stream.ReadLine();
            if (!String.IsNullOrEmpty(line))
            {
                databyte = new byte[line.Length/2];
                databyte[0] = Convert.ToByte(':');
                int i = 1;
                for (; i * 2 < line.Length; i++)
                {
                    databyte[i] = Convert.ToByte(line.Substring(i * 2 - 1, 2), 16);
                }
                databyte[i] = Convert.ToByte('\n');
            }
            else
            {
                Update_Statecounter = eUpdate_Protocol.PROGRAM_END;
            }
            return databyte;
        }

        private byte[] asciihex2byte(string hexText)
        {
            byte[] dataByte = null;
            string hexPair = null;
            if(!String.IsNullOrEmpty(hexText))
            {
                int dwLen = hexText.Length / 2;
                dataByte = new byte[dwLen];
                int dwPos = 0;
                for (int i = 0; i < dwLen; i++)
                {
                    hexPair = hexText.Substring(dwPos, 2);
                    dwPos = dwPos + 2;
                    dataByte[i] = Convert.ToByte(hexPair, 16);
                }
            }
            return dataByte;
        }

        /// <summary>
        /// Sends the record and its newline as two writes. An empty line or end of file (null)
        /// sends nothing and moves to PROGRAM_END, which is handled on the next byte received.
        /// </summary>
        private void sendLine()
        {
            string line = stream.ReadLine();
            if (!String.IsNullOrEmpty(line))
            {
                UpdateCOM.Send(line);
                UpdateCOM.Send("\n");
            }
            else
            {
                Update_Statecounter = eUpdate_Protocol.PROGRAM_END;
            }
        }

        /// <summary>
        /// The state can change in the middle of a buffer, and later bytes use the new state. For
        /// example, "BU" in one buffer sends "u" on 'B' and then the first line on 'U'.
        /// </summary>
        public void Check_Protocol(Byte [] Data_Bytes)
        {
            TimeSpan ts;
            foreach (Byte cRead in Data_Bytes)
            {
                switch (Update_Statecounter)
                {
                    case eUpdate_Protocol.WAIT_FOR_BL:
                        if (cRead == Convert.ToByte('B'))
                        {
                            Update_Statecounter = eUpdate_Protocol.WAIT_FOR_ERASE;
                            Console.Write("Update starting: ");
                            // Timing starts when the bootloader first answers, so the reported
                            // time excludes the probing phase.
                            stopWatch = Stopwatch.StartNew();
                            UpdateCOM.Send("u");
                        }
                        break;
                    case eUpdate_Protocol.WAIT_FOR_ERASE:
                        if (cRead == Convert.ToByte('U'))
                        {
                           Update_Statecounter = eUpdate_Protocol.WAIT_FOR_PROGRAMEND;
                           sendLine();
                        }
                        break;
                    case eUpdate_Protocol.WAIT_FOR_PROGRAMEND:
                        switch((char)cRead)
                        {
                            case 'D': // is transmit array ready to get new content
                                break;
                            case 'E':
                                 Update_Statecounter = eUpdate_Protocol.PROGRAM_END;
                                 Console.Write("\nError, restart Update: ");
                                 Environment.ExitCode = 4;
                                 running = false;
                                 break;
                            case 'C':
                                 Update_Statecounter = eUpdate_Protocol.PROGRAM_END;
                                 Console.Write("\nChecksum Error, restart Update: ");
                                 Environment.ExitCode = 5;
                                 running = false;
                                 break;
                            case 'F':
                                 Update_Statecounter = eUpdate_Protocol.PROGRAM_END;
                                 Console.Write("\nError, es wurde versucht den Bootbereich zu Überschrieben: ");
                                 Environment.ExitCode = 6;
                                 running = false;
                                 break;
                            // The device asks for the next line: the spinner advances one step,
                            // and the next record is sent.
                            case '.': // get next row
                                 wackelpos = (wackelpos + 1) & wackel_MASK;
                                 Console.Write(wackel[wackelpos]);
                                 sendLine();
                                 break;
                            case '*':
                                Update_Statecounter = eUpdate_Protocol.PROGRAM_END;
                                stopWatch.Stop();
                                Console.Write("\nUpdate successfull: \n");
                                UpdateCOM.Send("x");
                                ts = stopWatch.Elapsed;
                                // Only the minutes part of Elapsed is shown, in hundredths: 1 min
                                // 23.456 s prints "01:23.45", since 456 / 10 = 45.
                                Console.WriteLine( "time used: " + String.Format("{0:00}:{1:00}.{2:00}", ts.Minutes, ts.Seconds, ts.Milliseconds/10));
                                Update_Statecounter = eUpdate_Protocol.PROGRAM_IDLE;
                                running = false;
                                UpdateCOM.DisConnect();
                                break;
                            default:
                                break;
                        }
                        break;
                    // The time is reported on the first byte that arrives after an error or end of
                    // file, not when the state changed. An error has already ended the loop, so
                    // after one the time shows only if a byte comes before the close.
                    case eUpdate_Protocol.PROGRAM_END:
                        // The time is reported on the first byte that arrives after an error or
                        // end of file, not when the state changed. An error has already ended the
                        // loop, so after one the time shows only if a byte comes before the close.
                        ts = stopWatch.Elapsed;
                        Console.WriteLine("time used: " + String.Format("{0:00}:{1:00}.{2:00}", ts.Minutes, ts.Seconds, ts.Milliseconds / 10));
                        Update_Statecounter = eUpdate_Protocol.PROGRAM_IDLE;
                        running = false;
                        break;
                    // PROGRAM_IDLE lands here, so bytes after a finished update are ignored.
                    default:
                        break;
                }
            }


        }
    }
}

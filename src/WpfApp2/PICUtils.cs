/*
 * Runs a bootloader update over UDP. setBootIP opens the listener and the hex file, then sends the
 * first entry of commandSequence; each reply that handleResponse recognises bumps commandIndex and
 * sends the next entry, so the steps run as a chain driven by incoming datagrams. sendCommand
 * builds a payload, appends a CRC from CalculateCrc, escapes SOH, EOT and DLE bytes with DLE and
 * wraps the result in SOH…EOT; BuildRxFrame reverses this into the shared RxData buffer.
 * PROGRAM_FLASH streams hex file lines in batches, and READ_CRC first loads the whole file into
 * VirtualFlash to send the address range and CRC of the image. Status text reaches the flash trace
 * control through the WPF dispatcher.
 */
using GalnoTor;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Net;
using WpfApp3;
using System.Net.Sockets;
using System.Windows;

    namespace WpfApp2
{


    public class PICUtils
    {
        /// <summary>
        /// Command codes are the first payload byte of each frame and the first byte of each reply;
        /// MSG_1, MSG_2 and MSG_3 are handled inside sendCommand, which shows a status line and
        /// moves straight on to the next step.
        /// </summary>
        public enum COMMANDS
        {
            READ_BOOT_INFO = 1,
            ERASE_FLASH,
            PROGRAM_FLASH,
            READ_CRC,
            JMP_TO_APP,
            MSG_1,
            MSG_2,
            MSG_3,
        }
        /// <summary>
        /// Holds the last line read by GetNextHexRecord; calcFlashCRC uses its own local of the
        /// same name.
        /// </summary>
        static string Ascii;
        /// <summary>
        /// Opened by setBootIP from strFileName and read both by PROGRAM_FLASH streaming and by
        /// calcFlashCRC, which rewind it through ResetHexFilePointer; JMP_TO_APP closes it.
        /// </summary>
        public StreamReader HexFilePtr;
        public mdnsListener picListener;
        private MulticastClient mcc;

        public MainWindow _m = null;
        public WpfApp3.ControlUpdate _controlUpdate;

        public string _bootIP;

        const byte SOH = 0x01;
        const byte EOT = 0x04;
        const byte DLE = 0x10;

        /// <summary>
        /// Count of unescaped bytes collected for the current incoming frame; it persists across
        /// calls to BuildRxFrame, so a frame split over several datagrams keeps growing until EOT.
        /// </summary>
        UInt16 RxDataLen;
        /// <summary>
        /// Set by BuildRxFrame on a CRC-checked frame and cleared by the receive handler after
        /// handleResponse, since BuildRxFrame stops reading while it is true.
        /// </summary>
        bool RxFrameValid;
        UInt16 TxPacketLen;

        /// <summary>
        /// RxData holds one unescaped reply including its two CRC bytes; txTempBuff holds the
        /// unescaped payload plus CRC, and TxPacket the escaped SOH…EOT frame that is sent.
        /// </summary>
        byte[] RxData = new byte[255];
        byte[] txTempBuff = new byte[1000];
        byte[] TxPacket = new byte[1000];
        public string strFileName;
        /// <summary>
        /// Byte image of application flash indexed through PA_TO_VFA, covering 0x500000 bytes above
        /// APPLICATION_START; calcFlashCRC fills it from the hex file before computing flashCRC.
        /// </summary>
        byte[] VirtualFlash = new byte[0x500000];
        public const UInt32 BOOT_SECTOR_BEGIN = 0x9FC00000;

        public const UInt32 APPLICATION_START = 0x9D000000; // program memory space at 9D000000
        public UInt16 flashCRC;
        /// <summary>
        /// When true, the next PROGRAM_FLASH rewinds the hex file first; handleResponse clears it
        /// while sending follow-up batches and sets it again afterwards, so a PROGRAM_FLASH started
        /// from commandSequence begins at the top of the file.
        /// </summary>
        public bool ResetHexFilePtr;
        public UInt32 HexCurrLineNo;
        public UInt32 commandIndex;
        /// <summary>
        /// Counts PROGRAM_FLASH frames so that a progress dot is printed on frames 0, 100, 200 and
        /// so on.
        /// </summary>
        public int ProgramTickSkip;

        /// <summary>
        /// Example: 0x9D000100 maps to offset 0x100 in VirtualFlash.
        /// </summary>
        public UInt32 PA_TO_VFA(UInt32 x)  //map physical address to virtual flash address = physial address - 0x9D000000
        {
            return x - APPLICATION_START;
        }
        /// <summary>
        /// Example: a hex record at 0x1D000100 becomes 0x9D000100, which is then compared with
        /// BOOT_SECTOR_BEGIN and mapped by PA_TO_VFA.
        /// </summary>
        public UInt32 PA_TO_KVA0(UInt32 x) // map physical address to cached kernel address
        {
            return x | 0x80000000;
        }

        /// <summary>
        /// Sixteen-entry lookup used by CalculateCrc, which consumes one 4-bit nibble per table
        /// step.
        /// </summary>
        UInt16[] crc_table = { 0x0000, 0x1021, 0x2042, 0x3063, 0x4084, 0x50a5, 0x60c6, 0x70e7,
                                 0x8108, 0x9129, 0xa14a, 0xb16b, 0xc18c, 0xd1ad, 0xe1ce, 0xf1ef,
                                 };

        /// <summary>
        /// Steps run in this order, one per reply: PROGRAM_FLASH appears twice, before and after
        /// ERASE_FLASH, and each time it streams the file from its first line before READ_CRC sends
        /// the expected range and CRC.
        /// </summary>
        public COMMANDS[] commandSequence = {PICUtils.COMMANDS.READ_BOOT_INFO,
        PICUtils.COMMANDS.PROGRAM_FLASH,
        PICUtils.COMMANDS.ERASE_FLASH,
        PICUtils.COMMANDS.PROGRAM_FLASH,
        PICUtils.COMMANDS.READ_CRC,
        PICUtils.COMMANDS.MSG_3,
        PICUtils.COMMANDS.JMP_TO_APP};

        FlashTrace _f;
        /// <summary>
        /// Finds the open MainWindow, if any; setBootIP looks it up again on the UI thread.
        /// </summary>
        public PICUtils()
        {
            _m = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
        }

        /// <summary>
        /// Starts an update, so strFileName and _controlUpdate must be set first. The listener is
        /// opened before the first command is sent so that the reply to READ_BOOT_INFO has a
        /// handler, and commandIndex is reset so the sequence starts from its first step.
        /// </summary>
        public void setBootIP(string bootIP)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                _m = System.Windows.Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            }
));
            _bootIP = bootIP;
            Console.WriteLine("Hello "+ _bootIP);
            openPicListener();
            Console.WriteLine("Hello openned listener");
            commandIndex = 0;
            // A new reader starts at the top of the file, which lets the first PROGRAM_FLASH run
            // without a rewind.
            HexFilePtr = new StreamReader(strFileName);
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                FlashTrace mw = System.Windows.Application.Current.Windows.OfType<FlashTrace>().FirstOrDefault();
                appendFlashTrace("Boot Loader Ready...",true);

            }));


               Console.WriteLine("Hello " + strFileName);
            sendCommand(commandSequence[commandIndex]);
            Console.WriteLine("Channel Open");
        }
        /// <summary>
        /// Builds and sends one frame for cmd and returns true; returns false without sending when
        /// PROGRAM_FLASH finds no record to send or cannot rewind the file, which handleResponse
        /// treats as the end of programming.
        /// </summary>
        public bool sendCommand(COMMANDS cmd)
        {
            UInt16 crc;
            byte[] flashDataBuf = new byte[0xff];
            UInt16 txDataindex = 0;
            UInt32 len;
            // One frame carries at most ten hex lines.
            UInt32 maxNumChunks = 10;

            // Reset per call because TxPacket is reused for every frame.
            TxPacketLen = 0;

            switch (cmd)
            {
                case COMMANDS.MSG_1:
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        appendFlashTrace("Programming Step One",true);

                    }));
                    // No reply arrives for the local message steps, so the index is advanced here
                    // and the next step is started directly.
                    commandIndex++;
                    if (commandIndex < commandSequence.Length)
                    {
                        sendCommand(commandSequence[commandIndex]);
                    }
                    break;
                case COMMANDS.MSG_2:
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        appendFlashTrace("Programming Step Two",true);

                    }));
                    commandIndex++;
                    if (commandIndex < commandSequence.Length)
                    {
                        sendCommand(commandSequence[commandIndex]);
                    }
                    break;
                case COMMANDS.MSG_3:
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        appendFlashTrace("Restarting Unit",true);


                    }));
                    commandIndex++;
                    if (commandIndex < commandSequence.Length)
                    {
                        sendCommand(commandSequence[commandIndex]);
                    }
                    break;
                case COMMANDS.READ_BOOT_INFO:
                    Console.WriteLine("Sending {0:X}", cmd);
                    txTempBuff[txDataindex++] = (byte)cmd; //cmd code
                    break;
                case COMMANDS.ERASE_FLASH:
                    Console.WriteLine("Sending {0:X}", cmd);
                    txTempBuff[txDataindex++] = (byte)cmd; //cmd code
                    break;
                case COMMANDS.JMP_TO_APP:
                    Console.WriteLine("Sending {0:X}", cmd);
                    txTempBuff[txDataindex++] = (byte)cmd; //cmd code
                    // The hex file is closed here, so a later update needs setBootIP to open it
                    // again.
                    HexFilePtr.Close();
                    _m.wait4upgradeMAC = "";
                    break;
                case COMMANDS.READ_CRC:
                    // calcFlashCRC must run first: it sets HexRecordSt.MinAddress, MaxAddress and
                    // flashCRC, which the lines below pack into the payload.
                    calcFlashCRC(strFileName);
                    txTempBuff[txDataindex++] = (byte)cmd; //cmd code
                    // Payload layout is the command byte, the start address in four bytes low byte
                    // first, the length in four bytes low byte first, then the CRC low and high
                    // bytes, eleven bytes in all.
                    txTempBuff[txDataindex++] = (byte)(HexRecordSt.MinAddress & 0xff);
                    txTempBuff[txDataindex++] = (byte)((HexRecordSt.MinAddress >> 8) & 0xff);
                    txTempBuff[txDataindex++] = (byte)(HexRecordSt.MinAddress >> 16);
                    txTempBuff[txDataindex++] = (byte)(HexRecordSt.MinAddress >> 24);

                    UInt32 data_len = HexRecordSt.MaxAddress - HexRecordSt.MinAddress;
                    txTempBuff[txDataindex++] = (byte)data_len;
                    txTempBuff[txDataindex++] = (byte)(data_len >> 8);
                    txTempBuff[txDataindex++] = (byte)(data_len >> 16);
                    txTempBuff[txDataindex++] = (byte)(data_len >> 24);

                    txTempBuff[txDataindex++] = (byte)(flashCRC & 0xff);
                    txTempBuff[txDataindex++] = (byte)((flashCRC >> 8));
                    break;
                case COMMANDS.PROGRAM_FLASH:
                    txTempBuff[txDataindex++] = (byte)cmd; //cmd code
                    // ResetHexFilePtr is true only for the first batch of a PROGRAM_FLASH step;
                    // follow-up batches sent from handleResponse continue where the previous batch
                    // stopped.
                    if (ResetHexFilePtr)
                    {
                        if (ResetHexFilePointer() == false)
                        {
                            return false;
                        }
                    }

                    // Each record is copied as its raw decoded bytes, from the length byte through
                    // the checksum; for example a line with 16 data bytes adds 1+2+1+16+1 = 21
                    // bytes to the payload.
                    len = GetNextHexRecord(ref flashDataBuf, 0xff);
                    Array.Copy(flashDataBuf, 0, txTempBuff, txDataindex, len);
                    txDataindex += (UInt16)len;
                    maxNumChunks--;
                    // An empty first record means the file is exhausted, so nothing is sent and
                    // the caller moves on to the next step.
                    if (len == 0) //end of file
                    {

                        return false;
                    }
                    // The remaining nine reads add zero bytes once the file ends, so a final batch
                    // may hold fewer than ten records.
                    while (maxNumChunks > 0)
                    {
                        len = GetNextHexRecord(ref flashDataBuf, 0xff);
                        Array.Copy(flashDataBuf, 0, txTempBuff, txDataindex, len);
                        txDataindex += (UInt16)len;
                        maxNumChunks--;
                    }
                    if (ProgramTickSkip++ % 100 == 0)
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            appendFlashTrace(" .", false);

                        }));
                    break;
            }

            //add crc
            crc = CalculateCrc(txTempBuff, txDataindex);
            // The CRC covers the command byte and payload and is appended low byte first;
            // BuildRxFrame checks replies the same way.
            txTempBuff[txDataindex++] = (byte)(crc); //crclo
            txTempBuff[txDataindex++] = (byte)(crc >> 8); //crchi

            // Any payload or CRC byte equal to SOH, EOT or DLE is sent with a DLE in front, so
            // inside the frame those values appear only escaped; for example a payload byte 0x01
            // goes out as 0x10 0x01.
            TxPacket[TxPacketLen++] = SOH; //SOH
            for (int i = 0; i < txDataindex; i++)
            {
                if (txTempBuff[i] == EOT || txTempBuff[i] == SOH || txTempBuff[i] == DLE)
                {
                    TxPacket[TxPacketLen++] = DLE;
                }
                TxPacket[TxPacketLen++] = txTempBuff[i];
            }
            TxPacket[TxPacketLen++] = EOT;

            // The frame goes to the bootloader address on a fixed UDP port through the listener's
            // socket.
            picListener.client.Send(TxPacket, TxPacketLen, new IPEndPoint(IPAddress.Parse(_bootIP), 6234));

            return true;
        }
        /// <summary>
        /// Touches a WPF control, so callers wrap it in Dispatcher.Invoke when running off the UI
        /// thread, as the receive handler does.
        /// </summary>
        public void appendFlashTrace(string msg, bool newln)
        {   
            _controlUpdate.flashTrace.Text = _controlUpdate.flashTrace.Text + msg + (newln==true? Environment.NewLine:"");
        }
        /// <summary>
        /// Closes the first open FlashTrace window on the UI thread.
        /// </summary>
        public void closeFlashTrace()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                FlashTrace mw = System.Windows.Application.Current.Windows.OfType<FlashTrace>().FirstOrDefault();
                mw.Close();

            }));
        }
        /// <summary>
        /// Each datagram runs BuildRxFrame and, when it completes a valid frame, handleResponse,
        /// which may send the next command from inside this handler.
        /// </summary>
        public void openPicListener()
        {
            picListener = new mdnsListener("192.168.0.225", 0, false, " ");
            mcc = new MulticastClient("225.0.0.225", 6234, true, false, System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces());

            picListener.startListen();
            picListener.msgReceived += (s, ex) =>
            {
                String Displayindex = ex.RemoteEndPoint.Address.ToString();
                Console.Write(" received  {0} bytes: ", ex.Message.Length);
                for (int i = 0; i < ex.Message.Length; i++)
                    Console.Write("{0:X2} ", ex.Message[i]);
                 Console.WriteLine("");

                BuildRxFrame(ex.Message, ex.Message.Length);
                if (RxFrameValid)
                    handleResponse();
                Console.Write(" rxvalid:{0} rxdata:length:{1} : ", RxFrameValid, RxDataLen);
                // Cleared after every datagram because BuildRxFrame's loop only runs while
                // RxFrameValid is false.
                RxFrameValid = false;
                // Prints RxData up to its first zero byte.
                for (int i = 0; RxData[i] != 0; i++)
                {
                    Console.Write("{0:X2} ", RxData[i]);
                }
                Console.WriteLine(" ");

            };


        }


        /// <summary>
        /// Dispatches on the echoed command code in RxData[0]; apart from PROGRAM_FLASH, each known
        /// reply advances commandIndex and sends the next step, and nothing else moves the sequence
        /// forward.
        /// </summary>
        public void handleResponse()
        {
            byte respType = RxData[0];
            byte operation = RxData[3];
            byte status = RxData[4];

            switch (respType)
            {

                case (byte)COMMANDS.READ_BOOT_INFO: //read boot info
                    // For this reply RxData[1] and RxData[2] are the two bytes shown as the
                    // version.
                    Console.WriteLine("  Bootloader {0}.{1} ready.", RxData[1], RxData[2]);

                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        appendFlashTrace("Bootloader v" + RxData[1] + "." + RxData[2] + " ready.", true);
                    }));

                    commandIndex++;

                    if (commandIndex < commandSequence.Length)
                    {
                        sendCommand(commandSequence[commandIndex]);
                    }

                    break;

                case (byte)COMMANDS.ERASE_FLASH: //erase flash

                    commandIndex++;

                    if (commandIndex < commandSequence.Length)
                    {
                        sendCommand(commandSequence[commandIndex]);
                    }

                    Console.WriteLine("Flash Erased");

                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        appendFlashTrace("Flash Erased", true);
                    }));

                    break;
                case (byte)COMMANDS.READ_CRC: //read crc
                    // Printed with RxData[2] as the high byte, matching the low-byte-first order
                    // used for CRCs in frames.
                    Console.WriteLine("  crc {0:X2}{1:X2} .", RxData[2], RxData[1]);
                    commandIndex++;
                    if (commandIndex < commandSequence.Length)
                    {
                        sendCommand(commandSequence[commandIndex]);
                    }

                    break;

                // Each PROGRAM_FLASH reply triggers the next batch; only when sendCommand returns
                // false does the sequence move on.
                case (byte)COMMANDS.PROGRAM_FLASH: //program flash

                    // Cleared so the follow-up batch continues from the current file position
                    // instead of rewinding.
                    ResetHexFilePtr = false;
                    if (false == sendCommand(COMMANDS.PROGRAM_FLASH))
                    {

                        Console.WriteLine("Flash Programming Done");

                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            appendFlashTrace(" Complete", true);
                        }));
                        commandIndex++;

                        if (commandIndex < commandSequence.Length)
                        {
                            sendCommand(commandSequence[commandIndex]);
                        }

                    }
                    // Set again so the next PROGRAM_FLASH step in commandSequence starts from the
                    // top of the file.
                    ResetHexFilePtr = true;
                    break;

                default:
                    break;
            }


        }
        /// <summary>
        /// Unescapes msg into RxData: an unescaped SOH restarts the frame, DLE marks the next byte
        /// as literal, and an unescaped EOT checks the last two collected bytes, low byte first,
        /// against CalculateCrc over the rest. A frame needs at least one data byte; once one is
        /// valid the remaining bytes of msg are not read. The escape flag is local, so it does not
        /// carry into the next call.
        /// </summary>
        public void BuildRxFrame(Byte[] msg, int buffLen)
        {
            bool recByteIsEscaped = false;
            UInt16 rxCrc;
            int msgIndex = 0;
            Console.WriteLine("  unpacking frame...{0}", RxDataLen);
            while (buffLen > 0 && RxFrameValid == false)
            {
                buffLen--;
                // Restarts collection when RxData is two bytes from full; each pass writes at most
                // one byte, so writes stay inside the 255-byte buffer.
                if (RxDataLen >= (RxData.Length - 2))
                {
                    RxDataLen = 0;
                }

                switch (msg[msgIndex])
                {
                    case SOH: //0x01
                        if (recByteIsEscaped == true)
                        {
                            RxData[RxDataLen++] = msg[msgIndex];
                            recByteIsEscaped = false;
                        }
                        else
                        {
                            RxDataLen = 0;
                        }
                        break;
                    case EOT: //0x04
                        if (recByteIsEscaped == true)
                        {
                            RxData[RxDataLen++] = msg[msgIndex];
                            recByteIsEscaped = false;
                        }
                        else
                        {
                            if (RxDataLen > 1) // two bytes for crc 
                            {
                                rxCrc = (ushort)(RxData[RxDataLen - 2] & 0x00FF);
                                rxCrc = (ushort)(rxCrc | (ushort)((RxData[RxDataLen - 1] << 8) & 0xFF00));
                                if (CalculateCrc(RxData, RxDataLen - 2u) == rxCrc)
                                {
                                    if (RxDataLen > 2) // valid frame should have atleast 1 byte of data + 2 bytes of crc
                                    {
                                        RxFrameValid = true;
                                    }
                                }
                            }
                        }
                        break;
                    case DLE: //0x10
                        if (recByteIsEscaped == true)
                        {
                            RxData[RxDataLen++] = msg[msgIndex];
                            recByteIsEscaped = false;
                        }
                        else
                        {
                            recByteIsEscaped = true;
                        }
                        break;
                    default:
                        RxData[RxDataLen++] = msg[msgIndex];
                        recByteIsEscaped = false;
                        break;
                }
                msgIndex++;
            }
        }

        /// <summary>
        /// Starts from zero and folds in each byte high nibble first, then low nibble: the top four
        /// bits of the running value XOR the nibble pick a table entry, which is XORed with the
        /// value shifted left four bits. counter is the start index in data, which lets
        /// calcFlashCRC checksum a slice of VirtualFlash; len zero gives 0.
        /// </summary>
        public ushort CalculateCrc(byte[] data, UInt32 len, UInt32 counter = 0)
        {
            UInt32 indx;
            UInt16 crc = 0;
            while (len-- > 0)
            {
                indx = (UInt32)((ushort)(crc >> 12) ^ ((ushort)(data[counter] >> 4)));
                crc = ((ushort)(crc_table[(ushort)(indx & 0x0F)] ^ (ushort)(crc << 4)));
                indx = (UInt32)((ushort)(crc >> 12) ^ ((ushort)(data[counter])));
                crc = ((ushort)(crc_table[indx & 0x0F] ^ (ushort)(crc << 4)));
                counter++;
            }
            return ((ushort)(crc & 0x0000FFFF));
        }

        /// <summary>
        /// Shows a file dialog defaulting to hex files and returns the chosen path, or an empty
        /// string when none is chosen.
        /// </summary>
        public string openFile()
        {
            string filename = String.Empty;
            string filename2 = String.Empty;
            Microsoft.Win32.OpenFileDialog  dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.InitialDirectory = "c:\\";
            dlg.Filter = "txt files (*.txt)|*.txt|Hex Files (*.hex)|*.hex";
            dlg.FilterIndex = 2;
            dlg.RestoreDirectory = true;

            // Process open file dialog box results
            dlg.ShowDialog();


            return dlg.FileName;
        }


        /// <summary>
        /// Shared between calcFlashCRC and the READ_CRC case of sendCommand, which reads the
        /// MinAddress and MaxAddress left here.
        /// </summary>
        public T_HEX_RECORD HexRecordSt = new T_HEX_RECORD();
        /// <summary>
        /// Rebuilds the expected flash image from the whole hex file and computes flashCRC over it.
        /// Every byte starts as 0xFF, so addresses the file does not cover count as 0xFF in the
        /// CRC.
        /// </summary>
        private void calcFlashCRC(string fn)
        {
            int HexCurrLineNo = 0;
            string Ascii;

            byte[] HexRec = new byte[255];
            UInt32 addr;
            UInt32 physAddr = 0;
            //reset flash
            for (int i = 0; i < VirtualFlash.Length; i++)
            {
                VirtualFlash[i] = 0xff;
            }
            HexRecordSt.MaxAddress = 0;
            HexRecordSt.MinAddress = 0xffffffff;
            // The reader is rewound and read to the end, so the file position is left at end of
            // file afterwards.
            ResetHexFilePointer();
            while ((Ascii = HexFilePtr.ReadLine()) != null)
            {
                // HexRec holds the record decoded from the text after ':': byte 0 is the length,
                // bytes 1–2 the address offset high byte first, byte 3 the type, and data starts
                // at byte 4.
                ConvertAsciiToHex(Ascii.Substring(1), HexRec);

                HexRecordSt.RecDataLen = HexRec[0];
                HexRecordSt.RecType = HexRec[3];
                Array.Copy(HexRec, 4, HexRecordSt.Data, 0, HexRecordSt.RecDataLen);

                switch (HexRecordSt.RecType)
                {
                    case 0x00: //Data Record
                        // Example: offset bytes 0x01 0x00 with an extended linear address of
                        // 0x1D000000 give 0x1D000100, which PA_TO_KVA0 turns into 0x9D000100.
                        HexRecordSt.Address = (((((UInt32)HexRec[1] << 8) & 0xff00) | (HexRec[2] & 0x00ffu)) & 0xffff);
                        HexRecordSt.Address += HexRecordSt.ExtLinAddress + HexRecordSt.ExtSegAddress;
                        physAddr = PA_TO_KVA0(HexRecordSt.Address);
                        // Records at or above BOOT_SECTOR_BEGIN are left out of the range, the
                        // image and the CRC.
                        if (physAddr < PICUtils.BOOT_SECTOR_BEGIN) // dont include boot sectors
                        {


                            // MaxAddress ends up one past the last byte seen and MinAddress at the
                            // lowest start address.
                            if (HexRecordSt.MaxAddress < (UInt32)(physAddr + HexRecordSt.RecDataLen))
                            {
                                HexRecordSt.MaxAddress = physAddr + HexRecordSt.RecDataLen;
                            }
                            if (HexRecordSt.MinAddress > physAddr)
                            {
                                HexRecordSt.MinAddress = physAddr;
                            }
                            addr = PA_TO_VFA(physAddr);

                            // The mapped address must lie within the 0x500000 bytes of
                            // VirtualFlash.
                            Array.Copy(HexRec, 4, VirtualFlash, (Int32)addr, HexRecordSt.RecDataLen); // store in virtual flash
                       }
                        break;
                    // Extended offsets persist until the next address record and are added to
                    // every data record that follows; setting one clears the other.
                    case 0x02: //Extended Segment Address Record
                        HexRecordSt.ExtSegAddress = ((((UInt32)HexRecordSt.Data[0]) << 16) & 0xff0000) | ((((UInt32)HexRecordSt.Data[1]) << 8) & 0xff00);
                        HexRecordSt.ExtLinAddress = 0;
                        break;
                    case 0x04: //Extended linear Address Record
                        HexRecordSt.ExtLinAddress = (((((UInt32)HexRecordSt.Data[0]) << 24) & 0xff000000) | ((((UInt32)HexRecordSt.Data[1]) << 16) & 0xff0000));

                        HexRecordSt.ExtSegAddress = 0;
                        break;
                    // Any other record type, such as end-of-file, clears both offsets.
                    default:
                        HexRecordSt.ExtSegAddress = 0;
                        HexRecordSt.ExtLinAddress = 0;
                        break;
                }
                HexCurrLineNo++;
            }

            // Widens the range to 4-byte boundaries: MinAddress 0x9D000002 becomes 0x9D000000 and
            // MaxAddress 0x9D000013 becomes 0x9D000014, while aligned values stay unchanged.
            HexRecordSt.MinAddress -= (HexRecordSt.MinAddress % 4); // make 4 bytes aligned
            HexRecordSt.MaxAddress += (4 - HexRecordSt.MaxAddress % 4) % 4;
            UInt32 data_len = HexRecordSt.MaxAddress - HexRecordSt.MinAddress;
           
            addr = PA_TO_VFA(HexRecordSt.MinAddress);
            // The CRC starts at MinAddress's offset in VirtualFlash and covers data_len bytes, the
            // same length sendCommand sends for READ_CRC.
            flashCRC = this.CalculateCrc(VirtualFlash, data_len, addr);
            Console.WriteLine("addr1 {0:X} {1:X} {2:X}, {3:X}", HexRecordSt.MaxAddress, HexRecordSt.MinAddress, data_len, flashCRC);
        }


        /// <summary>
        /// Decodes pairs of hex digits into VdHexRec and returns the byte count; an odd-length
        /// string gets a leading 0, so "ABC" decodes as 0x0A 0xBC. A non-hex character makes
        /// Convert.ToInt32 throw.
        /// </summary>
        public uint ConvertAsciiToHex(string VdAscii, byte[] VdHexRec)
        {
            char ClearChar = '\0';
            char[] ConvHexChar = { ClearChar, ClearChar };
            Int32 Index = 0;
            Int32 HexIndex = 0;

            if (VdAscii.Length % 2 != 0)
            {
                VdAscii = "0" + VdAscii;
            }
            while (Index < VdAscii.Length)
            {
                ConvHexChar[0] = (VdAscii.Substring(Index++, 1)).ToCharArray()[0];
                ConvHexChar[1] = (VdAscii.Substring(Index++, 1)).ToCharArray()[0];

                if (ConvHexChar[0] == ClearChar || ConvHexChar[1] == ClearChar)
                {
                    // Steps back over the pair that stopped the loop so the returned count covers
                    // only decoded bytes.
                    Index -= 2;
                    break;
                }
                Int32 ConvHex = System.Convert.ToInt32(new string(ConvHexChar), 16);
                VdHexRec[HexIndex++] = System.Convert.ToByte(ConvHex);
            }
            return (uint)Index / 2;
        }

        /// <summary>
        /// Reads one line, copies its decoded bytes into HexRec and returns their count; it returns
        /// 0 for a line not starting with ':' and for any exception, which includes reading past
        /// the end of the file because ReadLine then yields null.
        /// </summary>
        public UInt32 GetNextHexRecord(ref byte[] HexRec, UInt32 BuffLen)
        {
            UInt32 RecLen = 0;
            byte[] tmb = new byte[255];
            try
            {

                Ascii = (HexFilePtr.ReadLine());
                if (Ascii[0] != ':')
                {
                    return 0;
                }
                RecLen = ConvertAsciiToHex(Ascii.Substring(1), tmb);
                Array.Copy(tmb, HexRec, RecLen);

                HexCurrLineNo++;
            }
            catch (Exception e)
            {
                return 0;
            }
            return RecLen;
        }

        /// <summary>
        /// Seeks to the start and also discards the reader's buffered text; without
        /// DiscardBufferedData, ReadLine would keep returning lines already buffered from the old
        /// position. Returns false only when no reader is open.
        /// </summary>
        public bool ResetHexFilePointer()
        {
            if (HexFilePtr == null)
            {
                return false;
            }
            HexFilePtr.BaseStream.Position = 0;
            HexFilePtr.DiscardBufferedData();
            HexCurrLineNo = 0;
            return true;
        }
    }

    /// <summary>
    /// Fields of the record being parsed plus state kept across records: the extended segment and
    /// linear offsets added to later data records, and the running address range.
    /// </summary>
    public class T_HEX_RECORD
    {
        public byte RecDataLen;
        public UInt32 Address;       //Next gen machines have 32 bit addressing
        public UInt32 MaxAddress;
        public UInt32 MinAddress;       //Next gen machines have 32 bit addressing
        public byte RecType;
        public byte[] Data = new byte[255];
        public byte CheckSum;

        public UInt32 ExtSegAddress;
        public UInt32 ExtLinAddress;

    }
}

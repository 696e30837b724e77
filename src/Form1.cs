/*
 * Drives a USB HID reader from a Windows Forms window through functions imported from a native
 * DLL. Each Operation menu command is a hex string, either fixed in its handler or left in Buffer
 * by a dialog. SendData turns that string into bytes, wraps them in a packet with a four-byte
 * header and a two-byte XOR check, and writes the packet in 16-byte reports. SendData then starts
 * a 50 ms timer whose ticks read 16-byte reports into receiveBuffer until a whole packet is there;
 * DisplayReceived then prints it in hex and decodes some known replies. IsConnected is the shared
 * connection flag: ConnectDevice sets it, and it is cleared on Disconnect or when WndProc sees the
 * device removed through the WM_DEVICECHANGE notifications registered in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;    //needed for the attributes like DLLimport


namespace USB_HID_1
{
    /// <summary>
    /// Holds the connection flag, the receive buffer with its fill index and the poll timer, which
    /// SendData, timer1_Tick and DisplayReceived share in that order for each command.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        /************************************************************************
        DLL IMPORTS
        ************************************************************************/
        [DllImport(@"c:\VcSharp\USB_HID_1\USB_HID_1\DLL_Holder\AtUsbHid.dll")]
        public static extern bool findHidDevice(
                                                UInt32 VendorID,        /* [in] vendor ID */
                                                UInt32 ProductID        /* [in] product ID */
                                                );

        /// <summary>
        /// Called when Disconnect is chosen, when our device is removed, and when the form closes,
        /// each time only while IsConnected is true.
        /// </summary>
        [DllImport(@"c:\VcSharp\USB_HID_1\USB_HID_1\DLL_Holder\AtUsbHid.dll", EntryPoint = "closeDevice")]
        public static extern void closeDevice();

        // System level expects an array of 16 bytes
        [DllImport(@"c:\VcSharp\USB_HID_1\USB_HID_1\DLL_Holder\AtUsbHid.dll")]
        private static extern bool writeData(
            byte[] buf             /* [out] data buffer for write */
        );

        //readdata is only 16 bytes
        [DllImport(@"c:\VcSharp\USB_HID_1\USB_HID_1\DLL_Holder\AtUsbHid.dll")]
        private static extern bool readData(
            byte[] buffer         /* [in]data buffer for read */
        );

        [DllImport(@"c:\VcSharp\USB_HID_1\USB_HID_1\DLL_Holder\AtUsbHid.dll")]
        private static extern int hidRegisterDeviceNotification(
                IntPtr hWnd               /* [in]window handle */
        );

        [DllImport(@"c:\VcSharp\USB_HID_1\USB_HID_1\DLL_Holder\AtUsbHid.dll")]
        private static extern void hidUnregisterDeviceNotification(
                IntPtr hWnd              /* [in] window handle */
        );

        /// <summary>
        /// WndProc passes the LParam of a WM_DEVICECHANGE message, cut to 32 bits; any nonzero
        /// result is treated as "this notification is about our device".
        /// </summary>
        [DllImport(@"c:\VcSharp\USB_HID_1\USB_HID_1\DLL_Holder\AtUsbHid.dll")]
        private static extern int isMyDeviceNotification(
                UInt32 dwData             /* [in] windows notification */
                );

        [DllImport("c:\\VcSharp\\USB_HID_1\\USB_HID_1\\DLL_Holder\\AtUsbHid.dll")]
        private static extern Boolean setFeature(
            Byte   type,        // one for each type of read or write,used in header format
            Byte   direction,  //0=read,1=write
            uint length);     //# of bytes in buffer



        // End of the Dll Imports

        // Start of Class Globals

        static string strBuffer = null;
        /// <summary>
        /// Also caps reception: timer1_Tick stops filling receiveBuffer at index 250.
        /// </summary>
        private const int RECBUFMAX = 255; //USB packet is 255 byte long
        private Boolean IsConnected; // is the USB device connected
        byte[] receiveBuffer = new byte[RECBUFMAX];
        /// <summary>
        /// Counts the ticks whose read failed since the last SendData; only failed reads raise it.
        /// </summary>
        int guiTimerCount;
        /// <summary>
        /// Next free slot in receiveBuffer. SendData resets it to 0, so each reply is assembled
        /// from the start of the buffer.
        /// </summary>
        int receiveIndex;
        /// <summary>
        /// Filled from WM_CREATE in WndProc and later passed to hidUnregisterDeviceNotification on
        /// close.
        /// </summary>
        IntPtr hWndParent = IntPtr.Zero;
        IntPtr deviceNotificationHandle; // from RegisterDeviceNotification, released in OnCancel
        private System.ComponentModel.IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem connectToolStripMenuItem;
        private ToolStripMenuItem disconnectToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private Timer timer1;
        private TextBox textBoxStatus;
        private Label labelStatus;
        private TextBox textBoxReceive;
        private Label labelReceive;
        private ToolStripMenuItem operationToolStripMenuItem;
        private ToolStripMenuItem readSingleBlockToolStripMenuItem;
        private ToolStripMenuItem inventoryToolStripMenuItem;
        private ToolStripMenuItem writeBlockToolStripMenuItem;
        private ToolStripMenuItem readMultiBlockToolStripMenuItem;
        private ToolStripMenuItem writeMultiBlockToolStripMenuItem;
        private ToolStripMenuItem readerVersionToolStripMenuItem;
        private ToolStripMenuItem audioLEDSettingsToolStripMenuItem;
        private ToolStripMenuItem ledActivateToolStripMenuItem;
        private ToolStripMenuItem audioActivateToolStripMenuItem;

        /// <summary>
        /// InitializeComponent must run first, because RegisterHidNotification may write to
        /// textBoxStatus and reads this.Handle, which creates the window.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            RegisterHidNotification();

        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Tries to open the device with the given IDs and copies the result into IsConnected. It
        /// does so even if a device was already open, so a failed call here clears the flag.
        /// </summary>
        private void ConnectDevice()

        {
            Boolean rtc;
            rtc = findHidDevice(0x03EB, 0x2013); // try to open the Device
            if (rtc == true)
            {
                textBoxStatus.Text = "ConnectDevice: Device found";
            }
            else
            {
                textBoxStatus.Text = "ConnectDevice: Device not found";
            }
            IsConnected = rtc;

        }

        /// <summary>
        /// Sends one hex-text command. It connects on demand, converts the text to bytes, builds a
        /// packet and writes it in 16-byte reports, then leaves the reply to the timer.
        /// </summary>
        private void SendData(String sendData)
        {

            // The fixed buffers bound the input: sendData may hold at most 100 characters, which
            // give at most 50 bytes and so a packet of at most 56 bytes.
            int i, j, cmdlen, pktlen, len;
            byte[] sendCmd = new byte[50];		  // temp array for command
            byte[] tempBuf = new byte[100];		  // temp buffer
            byte[] pktBuf = new byte[60];		  // final packet buffer
            byte[] tempBuffer = new byte[16]; // buffer for 16 bytes we send to driver

            receiveIndex = 0; // as characters come in they will be placed starting here index in buffer.

            // If the device is not open, one connect attempt is made; if that fails, nothing is
            // sent and no timer is started.
            if (IsConnected == false)
            {
                ConnectDevice(); // if the device is not connected try to connect.
                if (IsConnected == false)
                {
                    textBoxStatus.Text = "Error: the system is not connected";
                    textBoxReceive.Text += "Error: the system is not connected" + "\r\n";
                    return;
                }
            }
            textBoxReceive.Text += "SendData" + "\r\n";
            // Restarts the failed-read count, so each command gets its own budget of empty polls.
            guiTimerCount = 0;

            memcpy(ref tempBuf, sendData, sendData.Length); // copy data to temp buffer
            cmdlen = ConvertAsciiHexToBin(ref sendCmd, ref tempBuf, sendData.Length); // convert to HID Bin
            pktlen = CreatePacket(ref pktBuf, ref sendCmd, cmdlen);			// put into USB packet
            // From here on cmdlen is reused as the offset of the next 16-byte chunk in pktBuf, and
            // len keeps the full packet length.
            cmdlen = 0;
            len = pktlen;

                do
                {									// send user command data
                    // Bytes past the end of the packet are sent as zero, so the last report is
                    // padded out to 16 bytes.
                    for (j = 0; j < 16; j++)
                    {
                        i = j + cmdlen;
                        tempBuffer[j] = len > i ? pktBuf[i] : (byte)0x00;
                    }
                    writeData(tempBuffer);		// send all 16 bytes

                    // Example: a 20-byte packet is sent as bytes 0 to 15, then bytes 16 to 19
                    // followed by twelve zero bytes. A 9-byte packet goes out in a single report.
                    if (pktlen > 16)
                    {
                        cmdlen += 16;
                        pktlen -= 16;		// check if more than one line
                    }
                    else
                    {
                        pktlen = 0;
                    }

                }
                while (pktlen != 0);	// keep doing until all data sent

            // now poll for receive data.
            MyStartTimer(); // timer that wakes up on time to see if any receive data received.
        }


        /*---------------------------------------------------------------------/
        / function:   readSingleBlockToolStripMenuItem_Click
        / Description: read one block
        / input:      void
        / output:     void
        /---------------------------------------------------------------------*/
        private void readSingleBlockToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The dialog is shown modally, and only what is in Buffer after it closes is used.
            DlgRdSngBlk DlgReadSingle = new DlgRdSngBlk();
            
           
            // Buffer is cleared before the dialog opens, so if it is still empty afterwards, for
            // example when the dialog is closed without input, nothing is sent.
            Buffer = "";
            DlgReadSingle.ShowDialog();
            DlgReadSingle.Dispose();
            if (Buffer.Length == 0)
            {
                return;
            }
            // Assignment rather than append: starting a command clears the earlier log in the
            // receive box.
            textBoxReceive.Text = "Read Block" + "\r\n";
            SendData(Buffer);

        }


        /*---------------------------------------------------------------------/
        / function:   readMultiBlockToolStripMenuItem_Click
        / Description: read multiple blocks
        / input:      void
        / output:     void
        /---------------------------------------------------------------------*/
        private void readMultiBlockToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same pattern as the single-block read: clear Buffer, show the dialog modally, and
            // send only if Buffer is no longer empty.
            DlgRdMul DlgRdMultiple = new DlgRdMul();

            Buffer = "";
            DlgRdMultiple.ShowDialog();
            DlgRdMultiple.Dispose();
            if (Buffer.Length == 0)
            {
                return;
            }
            textBoxReceive.Text = "Read Multi-Block" + "\r\n";
            SendData(Buffer);
        }


        private void writeBlockToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same dialog-then-send pattern as the read handlers.
            DlgWrtBlk DlgWriteSingle = new DlgWrtBlk();
            Buffer = "";
            DlgWriteSingle.ShowDialog();
            DlgWriteSingle.Dispose();
            if (Buffer.Length == 0)
            {
                return;
            }
            textBoxReceive.Text = "Write Block" + "\r\n";
            SendData(Buffer);
        }

        /*---------------------------------------------------------------------/
        / function:   writeMultiBlockToolStripMenuItem_Click
        / Description: write multiple blocks
        / input:      void
        / output:     void
        /---------------------------------------------------------------------*/
        private void writeMultiBlockToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same dialog-then-send pattern as the other block handlers.
            DlgWrtMul DlgWrtMultiple = new DlgWrtMul();

            Buffer = "";
            DlgWrtMultiple.ShowDialog();
            DlgWrtMultiple.Dispose();
            if (Buffer.Length == 0)
            {
                return;
            }
            textBoxReceive.Text = "Write Multi-Block" + "\r\n";
            SendData(Buffer);

        }


        /*---------------------------------------------------------------------/
        / function:   inventoryToolStripMenuItem_Click
        / Description: collision detection on the antenna
        / input:      void
        / output:     void
        /---------------------------------------------------------------------*/
        private void inventoryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The resulting "830100" becomes the bytes 83 01 00 and the packet 01 09 00 10 83 01
            // 00 9A 65. The header length byte is 9, 9A is the XOR of the first seven bytes, and
            // 65 is its complement.
            String command = "83";
            String flag = "01";
            String antennaselect = "00";
            String sendData = command + flag + antennaselect;
            textBoxReceive.Text = "Inventory" + "\r\n";
            SendData(sendData);
        }


        /*---------------------------------------------------------------------/
        / function:   audioLEDSettingsToolStripMenuItem_Click
        / Description: read the reader's LED and buzzer settings
        / input:      void
        / output:     void
        /---------------------------------------------------------------------*/
        private void audioLEDSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The command byte 80 is shared by these reader commands; the second byte chooses the
            // action.
            String command = "80";
            String flag = "E1";
            String sendData = command + flag;
            textBoxReceive.Text = "Audio/LED Settings" + "\r\n";
            SendData(sendData);
        }

        /*---------------------------------------------------------------------/
        / function:   ledActivateToolStripMenuItem_Click
        / Description: light the reader's LED
        / input:      void
        / output:     void
        /---------------------------------------------------------------------*/
        private void ledActivateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            String command = "80";
            String flag = "E2";
            String sendData = command + flag;
            textBoxReceive.Text = "Led Activate" + "\r\n";
            SendData(sendData);
        }

        /*---------------------------------------------------------------------/
        / function:   audioActivateToolStripMenuItem_Click
        / Description: sound the reader's buzzer
        / input:      void
        / output:     void
        /---------------------------------------------------------------------*/
        private void audioActivateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            String command = "80";
            String flag = "E3";
            String sendData = command + flag;
            textBoxReceive.Text = "Audio Activate" + "\r\n";
            SendData(sendData);
        }
        /*---------------------------------------------------------------------/
        / function:   readerVersionToolStripMenuItem_Click
        / Description: get the version number of THE reader
        / input:      void
        / output:     void
        /---------------------------------------------------------------------*/
        private void readerVersionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // For example, "80E0" gives the 8-byte packet 01 08 00 10 80 E0 79 86, sent in one
            // padded report.
            String command = "80";
            String flag = "E0";
            String sendData = command + flag;
            textBoxReceive.Text = "Reader Version" + "\r\n";
            SendData(sendData);

        }


        // timer routines
        private void MyStartTimer()
        {

            // A 50 ms interval means about six failed reads, roughly 300 ms, are allowed before
            // timer1_Tick reports that nothing arrived.
            timer1.Enabled = true;
            timer1.Interval = 50;
            timer1.Start();
        }

        /// <summary>
        /// Ends polling. It is called when a whole packet has arrived, on timeout, on Disconnect
        /// and on close while connected.
        /// </summary>
        private void MyKillTimer()
        {
            timer1.Stop();
            timer1.Enabled = false;
             
        }

        /// <summary>
        /// Keeps only the low 8 bits of each char, so the input is expected to be ASCII. Length
        /// must not exceed either the string or the buffer.
        /// </summary>
        private void memcpy(ref byte[] sbuffer, String strAscii, int length)
        {
            for (int i = 0; i < length; i++)
            {
                char c = strAscii[i];
                sbuffer[i] = (byte)c;
            }
        }
        /***********************************************************************
        convert a string of Acsii characters into binary format
        sBuffer format is a to F
          ptrIn is the array of characters
          ptrOut is the output array of converted binary data
        ***********************************************************************/
        private int ConvertAsciiHexToBin(ref byte[] ptrOut, ref byte[] ptrIn, int length)
        {
            // Packs two hex characters into each output byte, high nibble first, and returns the
            // number of bytes written. Example: "830100" gives 83 01 00 and returns 3.
            int i = 0;
            byte high;
            byte low;
            byte number;	    // input to convert function
            int index = 0;

            while (length != 0)
            {
                length--;
                number = ptrIn[index++];
                high = ConvertAsciiToHex(number);
                // With an odd length the last byte takes its low nibble from the byte after the
                // input. In SendData's new buffer that byte is 0, so "ABC" gives AB C0.
                if (length != 0) length--;
                number = ptrIn[index++];
                low = ConvertAsciiToHex(number);
                high = (byte)(high << 4);
                high &= 0xF0;
                high |= low;
                ptrOut[i++] = high;
            }
            return i;
        }

        /***********************************************************************
        convert one ASCII hex character into its value, anything else gives 0
        "0" = 00
        "1" = 01
        "2" = 02
        "3" = 03
        "4" = 04
        "5" = 05
        "6" = 06
        "7" = 07
        "8" = 08
        "9" = 09
        "A" = 0a
        "B" = 0b
        "C" = 0c
        "D" = 0d
        "E" = 0e
        "F" = 0f
        ***********************************************************************/
        private byte ConvertAsciiToHex(byte lucInput)
        {
            // Lower- and upper-case letters are both accepted, so 'b' and 'B' each give 11. Any
            // other byte, such as 'G' or 0, gives 0 without error.
            if (('0' <= lucInput) && (lucInput <= '9'))
                return (byte)(lucInput - '0');
            if (('a' <= lucInput) && (lucInput <= 'f'))
                return (byte)(lucInput - 'a' + 10);
            if (('A' <= lucInput) && (lucInput <= 'F'))
                return (byte)(lucInput - 'A' + 10);
            return 0;
        }


        /// <summary>
        /// Builds header byte 0 = 1, byte 1 = total length, byte 2 = 0 and byte 3 = 0x10, then the
        /// command bytes, then the two check bytes. It returns the full packet length, which is the
        /// command length plus 6.
        /// </summary>
        int CreatePacket(ref byte[] pktBuf, ref byte[] tempBuf, int pktLen)
        {
            ushort msglrc;
            byte msg_h, msg_l;


            // building message header
            pktBuf[0] = 1;
            pktBuf[2] = 0;
            pktBuf[3] = 0x10; // use ACCII command length

            for (int i = 0; i < pktLen; i++)
            {
                pktBuf[i + 4] = tempBuf[i];
            }
            pktLen = pktLen + 4;
            // The length byte counts the whole packet, header and check bytes included, and is set
            // before lrc runs so the check covers it. Example: 3 command bytes give 7 + 2 = 9.
            pktBuf[1] = (byte)(pktLen + 2); // number of bytes including 2 bytes for LRC

            // append LRC word byte by byte
            msglrc = lrc(ref pktBuf, pktLen);
            // lrc puts the XOR byte in the low half and its complement in the high half, so the
            // XOR byte is written first and its complement second.
            msg_h = (byte)((0xFF00 & msglrc) >> 8);
            msg_l = (byte)(0xFF & msglrc);
            pktBuf[pktLen++] = msg_l;
            pktBuf[pktLen++] = msg_h;
            
            return pktLen;
        }


        /***********************************************************************
        LRC (Longitudinal Redundancy Check) message for error checking.
            leaves buffer alone
         ***********************************************************************/
        private ushort lrc(ref byte[] message, int length)
        {
            // XORs the first length bytes into the low byte, and puts that value XOR 0xFF in the
            // high byte. Example: XOR 0x9A gives 0x659A.
            Int32 index;
            ushort lrcl = 0;
            ushort lrch = 0;

            for (index = 0; index < length; index++)
            {
                lrch = (ushort)(lrch ^ (message[index]));
            }

            lrcl = (ushort)(lrch ^ 0xFF);
            return ((ushort)((lrcl << 8) | lrch));

        }

        /// <summary>
        /// Each tick reads one report. It appends 16 bytes to receiveBuffer, or counts a miss if
        /// the read fails.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            byte[] buffer = new byte[RECBUFMAX];
            UInt32 indx = 0;
            int count = 16;
            // buffer is new on every tick, but only its first 16 bytes are copied.
            if (readData(buffer) != false)
            {// take read data and move into receive buffer
                // Copying stops at index 250, so a long reply never writes past receiveBuffer.
                while (count != 0 & receiveIndex < 250)
                { // while there is room in receiving buffer.
                    receiveBuffer[receiveIndex++] = buffer[indx++];
                    count--;
                }

                // At least four bytes are needed before the header can be checked.
                if (receiveIndex > 3)
                {
                    // A packet counts as complete when it starts with 01, has 00 in byte 2, and
                    // the length in byte 1 fits within the bytes received. Example: a 9-byte reply
                    // is complete once 16 bytes are in.
                    if (receiveBuffer[0] == 0x01 & receiveBuffer[2] == 0x00 && receiveBuffer[1] <= receiveIndex)
                    { // test for good HID data packet
                        DisplayReceived();
                        MyKillTimer();
                    }
                }
            }
            else
            {
                guiTimerCount++;
                // The sixth failed read ends polling with a note in the receive box. Failed reads
                // spread between successful ones count toward the same limit.
                if (guiTimerCount > 5)
                {
                    textBoxReceive.Text += " nothing received";
                    MyKillTimer();
                }
            }
        }


        /**************************************************************
        / function: DisplayReceived
        / Description: show the received packet in hex and decode
        /              the known responses
        / input: void
        / output: void
        /**************************************************************/
        private void DisplayReceived()
        {

            // A local string, separate from the static field behind Buffer.
            String strBuffer = "";
            UInt16 data0, data1;
            UInt16 index = 0;
            // Dumps every byte the packet's length byte covers as a two-digit uppercase hex value
            // followed by a space.
            while (index < receiveBuffer[1])
            {
                if (receiveBuffer[index] < 0x10)
                    strBuffer += String.Format("0{0:X} ", receiveBuffer[index]);
                else
                    strBuffer += String.Format("{0:X} ", receiveBuffer[index]);

                index++;
            }
            // Byte 4 is read as a status byte and byte 5 as the reply kind. Only when the status
            // is 0 is the reply decoded; otherwise just the hex dump is shown.
            data1 = receiveBuffer[4];
            data0 = receiveBuffer[5];

            UInt16 length = receiveBuffer[1];
            int i = 0;

            if (data1 == 0) // low byte status is okay
            {

                switch (data0)
                {
                    // The 8 UID bytes are printed from byte 15 down to byte 8, reversing their
                    // order in the packet.
                    case (0x01): // this was a inventory command for one card
                        strBuffer += "\r\nUID: ";
                        i = 8;
                        index = 15;
                        while (i != 0)
                        {
                            if (receiveBuffer[index] < 0x10)
                                strBuffer += String.Format("0{0:X} ", receiveBuffer[index]);
                            else
                                strBuffer += String.Format("{0:X} ", receiveBuffer[index]);

                            index--;
                            i--;
                        }
                        break;
                    // Prints the four data bytes at positions 6 to 9, then the block number held
                    // in byte 11.
                    case (0x20): // this was a read block command
                        i = 4;
                        index = 6;
                        strBuffer += "\r\nData: ";
                        while (i != 0)
                        {
                            if (receiveBuffer[index] < 0x10)
                                strBuffer += String.Format("0{0:X} ", receiveBuffer[index]);
                            else
                                strBuffer += String.Format("{0:X} ", receiveBuffer[index]);
                            index++;
                            i--;
                        }
                        strBuffer += "\r\nBlock: ";
                        index = 11;
                        if (receiveBuffer[index] < 0x10)
                            strBuffer += String.Format("0{0:X} ", receiveBuffer[index]);
                        else
                            strBuffer += String.Format("{0:X} ", receiveBuffer[index]);
                        break;
                    case (0x23): // this is a return from reading multiple blocks
                        // we print data from byte 9 til length-3
                        strBuffer += "\r\nread multi-block:\r\n";
                        // The loop stops before the last two bytes, which are the check bytes. A
                        // line break is added after every fifth byte.
                        index = 8;
                        byte count = 0;
                        while (index < length - 2)
                        {
                            if (receiveBuffer[index] < 0x10)
                                strBuffer += String.Format("0{0:X} ", receiveBuffer[index]);
                            else
                                strBuffer += String.Format("{0:X} ", receiveBuffer[index]);
                            index++;
                            count++;
                            if (count == 5)
                            {
                                strBuffer += "\r\n";
                                count = 0;
                            }
                        }
                        break;
                    // Shown as byte 7, ".0", then byte 6, both in decimal. Example: bytes 6 = 5
                    // and 7 = 2 give "2.05".
                    case (0xE0): // this is a reading the version number for the reader
                        strBuffer += "\r\nVersion: ";
                        strBuffer = strBuffer + receiveBuffer[7].ToString() + ".0" + receiveBuffer[6].ToString();
                        break;
                }


            }
            // Appended, so the header line written by the menu handler stays above the dump. Reply
            // kinds not listed in the switch show only the hex dump.
            textBoxReceive.Text += strBuffer;


        }

        /// <summary>
        /// Catches window creation and device-change messages, and always passes every message on
        /// to base.WndProc afterwards.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch ((uint)m.Msg)
            {
                // WM_CREATE arrives when the window handle is first created, at the latest when
                // RegisterHidNotification reads this.Handle.
                case 1: // WM_CREATE
                    OnInitDialog(ref m);
                    break;
                case Win32.WM_DEVICECHANGE:
                    // For WM_DEVICECHANGE, WParam holds the event type and LParam points at the
                    // notification data.
                    switch ((uint)(Int32)m.WParam)
                    {
                        case Win32.DBT_DEVICEARRIVAL:
                            {
                                int rtc = 0;
                                rtc = isMyDeviceNotification((uint)(Int32)m.LParam);
                                // Any arrival other than our device while already connected,
                                // including our device while disconnected, leads to a fresh
                                // connect attempt.
                                if ((rtc != 0) && (IsConnected == true))
                                {
                                    textBoxStatus.Text = "Our Device Already Connected.";
                                    IsConnected = true;
                                }
                                else
                                {
                                    textBoxStatus.Text = "A device has been inserted and is now available.";
                                    ConnectDevice();
                                }
                            }
                            break;
                        case Win32.DBT_DEVICEREMOVECOMPLETE:
                            {
                                int rtc;
                                rtc = isMyDeviceNotification((uint)(Int32)m.LParam);
                                // The device is closed only when the removal is ours and a
                                // connection is open. Any other removal only changes the status
                                // text.
                                if ((rtc != 0) && (IsConnected == true))
                                {
                                    closeDevice();
                                    textBoxStatus.Text = "A device has been removed.";
                                    IsConnected = false;
                                }
                                else
                                {
                                    textBoxStatus.Text = "Device may have been removed without closing.";
                                }
                            }
                            break;
                        default:
                            // Every other device-change event overwrites the status text with this
                            // message.
                            textBoxStatus.Text = "OnDeviceChange : default";
                            break;
                    }
                    break;
            }
            base.WndProc(ref m);
        }


        /// <summary>
        /// Saves the window handle from the WM_CREATE message.
        /// </summary>
        private void OnInitDialog(ref Message m)
        {
            hWndParent = m.HWnd;
        }


        private void Form1_FormClosing(System.Object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            OnCancel();
        }

        /// <summary>
        /// Cleanup on close. The device is closed and polling stopped only when connected, while
        /// both notification registrations are released in every case.
        /// </summary>
        private void OnCancel()
        {
            if (IsConnected)
            {
                closeDevice();
                MyKillTimer();
            }
            hidUnregisterDeviceNotification(hWndParent);
            Win32.UnregisterDeviceNotification(deviceNotificationHandle);
        }

        /***********************************************************************
         *  RegisterHidNotification - Registers the HID Device Notification
         *  Calls Win32 API.
         *  Pamameters - None
         */
        private void RegisterHidNotification()
        {
            // Describes a registration for device-interface events of the HID class, with
            // dbcc_size set to the marshalled size.
            Win32.DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new Win32.DEV_BROADCAST_DEVICEINTERFACE();

            Int32 size = Marshal.SizeOf(devBroadcastDeviceInterface);
            devBroadcastDeviceInterface.dbcc_size = size;
            devBroadcastDeviceInterface.dbcc_devicetype = Win32.DBT_DEVTYP_DEVICEINTERFACE;
            devBroadcastDeviceInterface.dbcc_reserved = 0;
            devBroadcastDeviceInterface.dbcc_classguid = Win32.GUID_DEVINTERFACE_HID;
            devBroadcastDeviceInterface.dbcc_name = 0;

            // RegisterDeviceNotification reads the filter from unmanaged memory, so the structure
            // is copied into a block allocated here.
            IntPtr devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);

            // Flag 0 asks for the notifications as window messages to this form, which WndProc
            // handles.
            deviceNotificationHandle = Win32.RegisterDeviceNotification(this.Handle, devBroadcastDeviceInterfaceBuffer, 0);
            if (deviceNotificationHandle == IntPtr.Zero)
                textBoxStatus.Text = Win32.GetLastError().ToString();
            // Freed only after the error is read, because freeing can replace the saved error.
            Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
        }


        /// <summary>
        /// Backed by a static field, so every Form1 instance shares the same value.
        /// </summary>
        public string Buffer
        {
            get
            {
                return Form1.strBuffer;
            }
            set
            {
                Form1.strBuffer = value;
            }
        }

        private void connectToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            ConnectDevice();
        }

        /// <summary>
        /// Does nothing if no device is open, and otherwise closes it and stops any pending poll
        /// before clearing the flag.
        /// </summary>
        private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (IsConnected)
            {
                closeDevice();
                MyKillTimer();
                textBoxStatus.Text = "Disconnect";
                IsConnected = false;
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns timer1.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menus and text boxes and wires the Click handlers and the timer's Tick. The
        /// timer starts disabled until MyStartTimer runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.operationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.inventoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.readSingleBlockToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.writeBlockToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.readMultiBlockToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.writeMultiBlockToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.readerVersionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.audioLEDSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ledActivateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.audioActivateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.textBoxStatus = new System.Windows.Forms.TextBox();
            this.labelStatus = new System.Windows.Forms.Label();
            this.textBoxReceive = new System.Windows.Forms.TextBox();
            this.labelReceive = new System.Windows.Forms.Label();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.operationToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(514, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectToolStripMenuItem,
            this.disconnectToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // connectToolStripMenuItem
            // 
            this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
            this.connectToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.connectToolStripMenuItem.Text = "Connect";
            this.connectToolStripMenuItem.Click += new System.EventHandler(this.connectToolStripMenuItem_Click_1);
            // 
            // disconnectToolStripMenuItem
            // 
            this.disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
            this.disconnectToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.disconnectToolStripMenuItem.Text = "Disconnect";
            this.disconnectToolStripMenuItem.Click += new System.EventHandler(this.disconnectToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // operationToolStripMenuItem
            // 
            this.operationToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.inventoryToolStripMenuItem,
            this.readSingleBlockToolStripMenuItem,
            this.writeBlockToolStripMenuItem,
            this.readMultiBlockToolStripMenuItem,
            this.writeMultiBlockToolStripMenuItem,
            this.readerVersionToolStripMenuItem,
            this.audioLEDSettingsToolStripMenuItem,
            this.ledActivateToolStripMenuItem,
            this.audioActivateToolStripMenuItem});
            this.operationToolStripMenuItem.Name = "operationToolStripMenuItem";
            this.operationToolStripMenuItem.Size = new System.Drawing.Size(67, 20);
            this.operationToolStripMenuItem.Text = "Operation";
            // 
            // inventoryToolStripMenuItem
            // 
            this.inventoryToolStripMenuItem.Name = "inventoryToolStripMenuItem";
            this.inventoryToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.inventoryToolStripMenuItem.Text = "Inventory";
            this.inventoryToolStripMenuItem.Click += new System.EventHandler(this.inventoryToolStripMenuItem_Click);
            // 
            // readSingleBlockToolStripMenuItem
            // 
            this.readSingleBlockToolStripMenuItem.Name = "readSingleBlockToolStripMenuItem";
            this.readSingleBlockToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.readSingleBlockToolStripMenuItem.Text = "Read Block";
            this.readSingleBlockToolStripMenuItem.Click += new System.EventHandler(this.readSingleBlockToolStripMenuItem_Click);
            // 
            // writeBlockToolStripMenuItem
            // 
            this.writeBlockToolStripMenuItem.Name = "writeBlockToolStripMenuItem";
            this.writeBlockToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.writeBlockToolStripMenuItem.Text = "Write Block";
            this.writeBlockToolStripMenuItem.Click += new System.EventHandler(this.writeBlockToolStripMenuItem_Click);
            // 
            // readMultiBlockToolStripMenuItem
            // 
            this.readMultiBlockToolStripMenuItem.Name = "readMultiBlockToolStripMenuItem";
            this.readMultiBlockToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.readMultiBlockToolStripMenuItem.Text = "Read Multi-Block";
            this.readMultiBlockToolStripMenuItem.Click += new System.EventHandler(this.readMultiBlockToolStripMenuItem_Click);
            // 
            // writeMultiBlockToolStripMenuItem
            // 
            this.writeMultiBlockToolStripMenuItem.Name = "writeMultiBlockToolStripMenuItem";
            this.writeMultiBlockToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.writeMultiBlockToolStripMenuItem.Text = "Write Multi-Block";
            this.writeMultiBlockToolStripMenuItem.Click += new System.EventHandler(this.writeMultiBlockToolStripMenuItem_Click);
            // 
            // readerVersionToolStripMenuItem
            // 
            this.readerVersionToolStripMenuItem.Name = "readerVersionToolStripMenuItem";
            this.readerVersionToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.readerVersionToolStripMenuItem.Text = "Reader Version";
            this.readerVersionToolStripMenuItem.Click += new System.EventHandler(this.readerVersionToolStripMenuItem_Click);
            // 
            // audioLEDSettingsToolStripMenuItem
            // 
            this.audioLEDSettingsToolStripMenuItem.Name = "audioLEDSettingsToolStripMenuItem";
            this.audioLEDSettingsToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.audioLEDSettingsToolStripMenuItem.Text = "Audio/LED Settings";
            this.audioLEDSettingsToolStripMenuItem.Click += new System.EventHandler(this.audioLEDSettingsToolStripMenuItem_Click);
            // 
            // ledActivateToolStripMenuItem
            // 
            this.ledActivateToolStripMenuItem.Name = "ledActivateToolStripMenuItem";
            this.ledActivateToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.ledActivateToolStripMenuItem.Text = "Led Activate";
            this.ledActivateToolStripMenuItem.Click += new System.EventHandler(this.ledActivateToolStripMenuItem_Click);
            // 
            // audioActivateToolStripMenuItem
            // 
            this.audioActivateToolStripMenuItem.Name = "audioActivateToolStripMenuItem";
            this.audioActivateToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.audioActivateToolStripMenuItem.Text = "Audio Activate";
            this.audioActivateToolStripMenuItem.Click += new System.EventHandler(this.audioActivateToolStripMenuItem_Click);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // textBoxStatus
            // 
            this.textBoxStatus.Location = new System.Drawing.Point(12, 282);
            this.textBoxStatus.Name = "textBoxStatus";
            this.textBoxStatus.Size = new System.Drawing.Size(412, 20);
            this.textBoxStatus.TabIndex = 1;
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Location = new System.Drawing.Point(433, 282);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(37, 13);
            this.labelStatus.TabIndex = 2;
            this.labelStatus.Text = "Status";
            // 
            // textBoxReceive
            // 
            this.textBoxReceive.Location = new System.Drawing.Point(12, 49);
            this.textBoxReceive.Multiline = true;
            this.textBoxReceive.Name = "textBoxReceive";
            this.textBoxReceive.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxReceive.Size = new System.Drawing.Size(412, 227);
            this.textBoxReceive.TabIndex = 3;
            // 
            // labelReceive
            // 
            this.labelReceive.AutoSize = true;
            this.labelReceive.Location = new System.Drawing.Point(436, 49);
            this.labelReceive.Name = "labelReceive";
            this.labelReceive.Size = new System.Drawing.Size(47, 13);
            this.labelReceive.TabIndex = 4;
            this.labelReceive.Text = "Receive";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(514, 314);
            this.Controls.Add(this.labelReceive);
            this.Controls.Add(this.textBoxReceive);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.textBoxStatus);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "Norvelin Key USB HID 1";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }   //end of form1 class
}  // end of name space USB_HID_1

/*
 * Each test drives its own shown Form1 as a user would. Menu and Text find controls by name, and
 * Answer arms a one-shot Application.Idle handler that fills and confirms the modal dialog the
 * next click opens. Run clicks an item and pumps messages until textBoxReceive shows the awaited
 * text, and DeviceChange feeds plug and unplug messages straight to WndProc. Answer must come
 * before Run, since the modal dialog holds the click until it closes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace USB_HID_1.Tests
{
    /// <summary>
    /// Drives Form1 as Program starts it, through its menus, against the reader stand-in in
    /// ../stubs. The stand-in's tag keeps what is written for the whole run, so each test
    /// writes blocks of its own.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of this class for each test, so every test starts with a
        /// fresh form, and Dispose drops it afterwards.
        /// </summary>
        private readonly Form1 form = new Form1();
        private Form answered; // the dialog that Answer last filled

        public Form1Tests()
        {
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        private ToolStripMenuItem Menu(string name)
        {
            MenuStrip menuStrip = (MenuStrip)form.Controls.Find("menuStrip1", true)[0];
            // Looks first at the top-level item's own Name, then one level down in its drop-down.
            // The name indexer gives null when the item is absent, and First throws if no menu
            // holds it.
            return menuStrip.Items.Cast<ToolStripMenuItem>()
                .Select(menu => menu.Name == name ? menu : (ToolStripMenuItem)menu.DropDownItems[name])
                .First(item => item != null);
        }

        private string Text(string name)
        {
            // Find searches child controls too, and indexing [0] throws if no control has that
            // name.
            return form.Controls.Find(name, true)[0].Text;
        }

        // Clicks a menu item and pumps messages, so the timer reads the reply, until
        // textBoxReceive shows the text awaited or a few seconds pass.
        private string Run(string item, string awaited)
        {
            Menu(item).PerformClick();
            // Returns whatever is shown even after the 3000 ms run out, so a failed assertion
            // prints the actual log instead of Run failing.
            Stopwatch watch = Stopwatch.StartNew();
            while (!Text("textBoxReceive").Contains(awaited) && watch.ElapsedMilliseconds < 3000)
            {
                Application.DoEvents();
            }
            return Text("textBoxReceive");
        }

        // Fills the text boxes of the modal dialog that the next click opens and presses OK.
        private void Answer(string dialog, params string[] texts)
        {
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                Form dlg = Application.OpenForms[dialog];
                // Idle can fire before the dialog opens, so the handler stays subscribed and
                // checks again on later idles.
                if (dlg == null)
                {
                    return;
                }
                Application.Idle -= idle;
                answered = dlg;
                // Controls keep the order InitializeComponent added them in, so texts go to the
                // block box first, then to the count or data box; fewer texts leave the later
                // boxes unchanged.
                TextBox[] boxes = dlg.Controls.OfType<TextBox>().ToArray();
                for (int i = 0; i < texts.Length; i++)
                {
                    boxes[i].Text = texts[i];
                }
                ((Button)dlg.Controls["buttonOK"]).PerformClick();
            };
            Application.Idle += idle;
        }

        // Hands the form the message Windows sends when a device arrives or goes; lParam 1
        // stands for the reader, which the stand-in's isMyDeviceNotification then claims.
        private static void DeviceChange(Form1 target, uint deviceEvent)
        {
            Message m = Message.Create(target.Handle, (int)Win32.WM_DEVICECHANGE, (IntPtr)deviceEvent, (IntPtr)1);
            // WndProc is protected, so it is called through reflection; the message is handled
            // before Invoke returns rather than waiting in the queue.
            typeof(Form1).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { m });
        }

        [Fact]
        public void StartsWithItsMenus()
        {
            Assert.Equal(new[] { "Connect", "Disconnect", "Exit" },
                Menu("fileToolStripMenuItem").DropDownItems.Cast<ToolStripItem>().Select(item => item.Text));
            Assert.Equal(new[] { "Inventory", "Read Block", "Write Block", "Read Multi-Block", "Write Multi-Block",
                "Reader Version", "Audio/LED Settings", "Led Activate", "Audio Activate" },
                Menu("operationToolStripMenuItem").DropDownItems.Cast<ToolStripItem>().Select(item => item.Text));
        }

        [Fact]
        public void InventoryShowsTheTagUid()
        {
            string shown = Run("inventoryToolStripMenuItem", "UID");
            Assert.StartsWith("Inventory\r\nSendData\r\n01 12 00 10 00 01 01 00 4D 3C", shown);
            Assert.EndsWith("\r\nUID: E0 07 00 00 1A 2B 3C 4D ", shown);
        }

        [Fact]
        public void ReaderVersionShowsTheVersion()
        {
            Assert.EndsWith("\r\nVersion: 1.03", Run("readerVersionToolStripMenuItem", "Version:"));
        }

        [Fact]
        public void WriteBlockIsReadBack()
        {
            // Block 3 is padded to 03, so Buffer gets 832103A1B2C3D4.
            Answer("DlgWrtBlk", "3", "A1B2C3D4");
            Assert.StartsWith("Write Block\r\nSendData\r\n01 08 00 10 00 21 ", Run("writeBlockToolStripMenuItem", "01 08"));
            Assert.True(answered.IsDisposed);
            Answer("DlgRdSngBlk", "03");
            string shown = Run("readSingleBlockToolStripMenuItem", "Block:");
            Assert.True(answered.IsDisposed);
            Assert.EndsWith("\r\nData: A1 B2 C3 D4 \r\nBlock: 03 ", shown);
        }

        [Fact]
        public void WriteMultiBlockIsReadBack()
        {
            // 24 hex characters make a count of 03, so Buffer gets 83241003 followed by the data.
            Answer("DlgWrtMul", "10", "0102030405060708090A0B0C");
            Assert.Contains("01 08 00 10 00 24 ", Run("writeMultiBlockToolStripMenuItem", "01 08"));
            Assert.True(answered.IsDisposed);
            // Reads back three blocks starting at block 10, so Buffer gets 83231003.
            Answer("DlgRdMul", "10", "3");
            string shown = Run("readMultiBlockToolStripMenuItem", "multi-block:");
            Assert.True(answered.IsDisposed);
            // The twelve written bytes come back, five to a line.
            Assert.EndsWith("\r\nread multi-block:\r\n01 02 03 04 05 \r\n06 07 08 09 0A \r\n0B 0C ", shown);
        }

        [Fact]
        public void BlockOutsideTheTagShowsOnlyTheBytes()
        {
            Answer("DlgRdSngBlk", "20");
            // Waits for the reply bytes; Equal then checks that no Data or Block line follows
            // them.
            string shown = Run("readSingleBlockToolStripMenuItem", "01 08");
            Assert.Equal("Read Block\r\nSendData\r\n01 08 00 10 01 20 38 C7 ", shown);
        }

        [Fact]
        public void EmptyFieldSendsNothing()
        {
            Answer("DlgWrtBlk", "05", "");
            // Nothing is sent, so Run waits out its full 3000 ms for a SendData that never shows
            // and returns the empty log.
            Assert.Equal("", Run("writeBlockToolStripMenuItem", "SendData"));
        }

        [Fact]
        public void UnpluggedReaderIsNotConnected()
        {
            // The variable is process-wide, so it is cleared in finally and later tests do not see
            // it set.
            Environment.SetEnvironmentVariable("HID_READER_UNPLUGGED", "1");
            try
            {
                Assert.Equal("Inventory\r\nError: the system is not connected\r\n", Run("inventoryToolStripMenuItem", "Error"));
                Assert.Equal("Error: the system is not connected", Text("textBoxStatus"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HID_READER_UNPLUGGED", null);
            }
        }

        [Fact]
        public void ConnectFindsTheReaderOnlyWhilePluggedIn()
        {
            Menu("connectToolStripMenuItem").PerformClick();
            Assert.Equal("ConnectDevice: Device found", Text("textBoxStatus"));
            Environment.SetEnvironmentVariable("HID_READER_UNPLUGGED", "1");
            try
            {
                Menu("connectToolStripMenuItem").PerformClick();
                Assert.Equal("ConnectDevice: Device not found", Text("textBoxStatus"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HID_READER_UNPLUGGED", null);
            }
        }

        [Fact]
        public void CommandAfterDisconnectReconnects()
        {
            // Run goes first so the reader is open; after Disconnect, the next command connects
            // again on its own and the status line says so.
            Run("inventoryToolStripMenuItem", "UID");
            Menu("disconnectToolStripMenuItem").PerformClick();
            Assert.Equal("Disconnect", Text("textBoxStatus"));
            Assert.EndsWith("\r\nUID: E0 07 00 00 1A 2B 3C 4D ", Run("inventoryToolStripMenuItem", "UID"));
            Assert.Equal("ConnectDevice: Device found", Text("textBoxStatus"));
        }

        [Fact]
        public void ClosingAFormReleasesTheReader()
        {
            Run("inventoryToolStripMenuItem", "UID");
            // A second Form1 connects on arrival and is then closed, and using disposes it right
            // after.
            using (Form1 other = new Form1())
            {
                other.Show();
                DeviceChange(other, Win32.DBT_DEVICEARRIVAL);
                other.Close();
            }
            // This form still counts the reader as open, so it writes to the closed reader.
            Assert.EndsWith("SendData\r\n nothing received", Run("inventoryToolStripMenuItem", "nothing"));
        }

        [Fact]
        public void ArrivalConnectsUnlessTheReaderIsOpen()
        {
            // On a fresh form the first arrival connects; the second finds the reader already open
            // and only reports it.
            DeviceChange(form, Win32.DBT_DEVICEARRIVAL);
            Assert.Equal("ConnectDevice: Device found", Text("textBoxStatus"));
            DeviceChange(form, Win32.DBT_DEVICEARRIVAL);
            Assert.Equal("Our Device Already Connected.", Text("textBoxStatus"));
        }

        [Fact]
        public void RemovalClosesTheOpenReader()
        {
            // Before any command the reader is not open, so removal gives a different status than
            // it does after Run has opened the reader.
            DeviceChange(form, Win32.DBT_DEVICEREMOVECOMPLETE);
            Assert.Equal("Device may have been removed without closing.", Text("textBoxStatus"));
            Run("inventoryToolStripMenuItem", "UID");
            DeviceChange(form, Win32.DBT_DEVICEREMOVECOMPLETE);
            Assert.Equal("A device has been removed.", Text("textBoxStatus"));
            Assert.EndsWith("\r\nUID: E0 07 00 00 1A 2B 3C 4D ", Run("inventoryToolStripMenuItem", "UID"));
            Assert.Equal("ConnectDevice: Device found", Text("textBoxStatus"));
        }

        [Fact]
        public void AudioLedSettingsShowWhatWasActivated()
        {
            // Each activation changes one of the two bytes that follow E1 in the settings reply:
            // 00 00 at first, then 01 00 after Led Activate, then 01 01 after Audio Activate.
            Assert.StartsWith("Audio/LED Settings\r\nSendData\r\n01 0A 00 10 00 E1 00 00 ", Run("audioLEDSettingsToolStripMenuItem", "01 0A"));
            Assert.StartsWith("Led Activate\r\nSendData\r\n01 08 00 10 00 E2 ", Run("ledActivateToolStripMenuItem", "01 08"));
            Assert.Contains(" E1 01 00 ", Run("audioLEDSettingsToolStripMenuItem", "01 0A"));
            Assert.StartsWith("Audio Activate\r\nSendData\r\n01 08 00 10 00 E3 ", Run("audioActivateToolStripMenuItem", "01 08"));
            Assert.Contains(" E1 01 01 ", Run("audioLEDSettingsToolStripMenuItem", "01 0A"));
        }
    }
}

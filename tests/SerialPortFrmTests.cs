using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace HGLibrary_IOLayer.Tests
{
    public class SerialPortFrmTests
    {
        /// <summary>
        /// Next to the executable and shared by every test, which is why the assembly runs tests
        /// one at a time.
        /// </summary>
        static readonly string ConfigPath = Path.Combine(Application.StartupPath, "SerialPortConfig.xml");

        /// <summary>
        /// Looks the control up by name among the form's top-level controls; a wrong name fails
        /// with an exception.
        /// </summary>
        static void Click(Form frm, string button)
        {
            ((Button)frm.Controls[button]).PerformClick();
        }

        /// <summary>
        /// Show comes first so the form's Load work, such as reading the config, runs before the
        /// controls are set.
        /// </summary>
        static void OpenThroughDialog(HGIO_SerialPortFrm frm)
        {
            frm.Show();
            ((ComboBox)frm.Controls["Combox_Port"]).SelectedItem = Pty.Port;
            // Set through Text, so the baud rate need not be one of the listed items.
            frm.Controls["Combox_Bandrate"].Text = "115200";
            Click(frm, "Button_Open");
        }

        [Fact]
        public void DialogCreatesConfigOpensChosenPortAndSavesIt()
        {
            // Deleting the config forces the form to write its defaults, which the next assertions
            // expect: COM0 at 460800.
            File.Delete(ConfigPath);
            using (new Pty())
            using (var frm = new HGIO_SerialPortFrm())
            {
                frm.Show();
                string config = File.ReadAllText(ConfigPath);
                Assert.Contains("<Port_Name>COM0</Port_Name>", config);
                Assert.Contains("<Bandrate>460800</Bandrate>", config);
                Assert.Equal("未配置", frm.Controls["Serial_Status"].Text);

                // A successful open via the button gives 8 data bits, no parity and one stop bit,
                // sets interfaceChioce as Program checks, and hides the dialog with OK.
                OpenThroughDialog(frm);
                Assert.True(frm.serialPort.IsOpen);
                Assert.Equal(115200, frm.serialPort.BaudRate);
                Assert.Equal(8, frm.serialPort.DataBits);
                Assert.Equal(Parity.None, frm.serialPort.Parity);
                Assert.Equal(StopBits.One, frm.serialPort.StopBits);
                Assert.True(frm.interfaceChioce);
                Assert.Equal(DialogResult.OK, frm.DialogResult);
                Assert.False(frm.Visible);
                // The chosen port and baud are written back to the config.
                config = File.ReadAllText(ConfigPath);
                Assert.Contains("<Port_Name>" + Pty.Port + "</Port_Name>", config);
                Assert.Contains("<Bandrate>115200</Bandrate>", config);
                frm.close();
            }
            // A new instance reads the saved file, so the baud typed earlier reappears.
            using (var again = new HGIO_SerialPortFrm())
            {
                again.Show();
                Assert.Equal("115200", again.Controls["Combox_Bandrate"].Text);
            }
        }

        [Fact]
        public void DialogOverOpenPortShowsItAndClosesIt()
        {
            using (new Pty())
            using (var frm = new HGIO_SerialPortFrm())
            {
                // open takes the port name and the baud rate as strings.
                Assert.True(frm.open(new[] { Pty.Port, "115200" }));
                frm.Show();
                Assert.Equal(Pty.Port, frm.Controls["Combox_Port"].Text);
                Assert.Equal("已打开", frm.Controls["Serial_Status"].Text);

                // Closing through the button closes the port and ends the dialog with No.
                Click(frm, "Button_COM_Close");
                Assert.False(frm.serialPort.IsOpen);
                Assert.Equal(DialogResult.No, frm.DialogResult);
                Assert.False(frm.Visible);
            }
        }

        [Fact]
        public void InterfaceOpensWritesAndRefusesBadCalls()
        {
            byte[] bytes = { 0x55, 0xAA, 0x00, 0x7F };
            using (var pty = new Pty())
            using (var frm = new HGIO_SerialPortFrm())
            {
                // Used through the interface, as Program uses it.
                Interface_HGIO io = frm;
                Assert.True(io.open(new[] { Pty.Port, "115200" }));
                Assert.True(io.write_block(bytes));
                Assert.Equal(bytes, pty.Read(bytes.Length));

                // A one-element argument array is refused, and the port that was open beforehand
                // is then found closed.
                Assert.False(io.open(new[] { Pty.Port }));
                Assert.False(frm.serialPort.IsOpen);
                // A port that does not exist gives false instead of an exception.
                Assert.False(io.open(new[] { "/dev/ttyUSB-missing", "115200" }));
                Assert.True(io.close());
                // After close, writes return false.
                Assert.False(io.write_block(bytes));
            }
        }

        [Fact]
        public void PortOpenedThroughInterfaceReceivesIntoTheBuffer()
        {
            byte[] sent = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            using (var pty = new Pty())
            using (var frm = new HGIO_SerialPortFrm())
            {
                var events = new List<byte[]>();
                frm.Data_Receviced_event += events.Add;
                Assert.True(frm.open(new[] { Pty.Port, "115200" }));
                pty.Peer.Write(sent, 0, sent.Length);
                // Waits until all ten bytes are queued before raising, so a single event carries
                // the whole block.
                Pty.RaiseDataReceived(frm.serialPort, sent.Length);

                // The event gets the block once and the same bytes stay in the buffer. read_block
                // takes from the front: of 10 bytes, reading 4 leaves 6, asking for 100 returns
                // those 6, the next call returns an empty array, and a negative count gives null.
                Assert.Equal(new[] { sent }, events);
                Assert.Equal(10, frm.SerialGetRecBufSize());
                Assert.Equal(sent.Take(4), frm.read_block(4));
                Assert.Equal(6, frm.SerialGetRecBufSize());
                Assert.Equal(sent.Skip(4), frm.read_block(100));
                Assert.Empty(frm.read_block(100));
                Assert.Null(frm.read_block(-1));
            }
        }

        [Fact]
        public void PortOpenedTwiceThroughDialogReceivesOnce()
        {
            byte[] sent = { 0x31, 0x32, 0x33 };
            using (var pty = new Pty())
            using (var frm = new HGIO_SerialPortFrm())
            {
                // Opening a second time must not attach the receive handler twice: one event and
                // three bytes, not a doubled block.
                OpenThroughDialog(frm);
                OpenThroughDialog(frm);
                var events = new List<byte[]>();
                frm.Data_Receviced_event += events.Add;
                pty.Peer.Write(sent, 0, sent.Length);
                Pty.RaiseDataReceived(frm.serialPort, sent.Length);

                Assert.Equal(new[] { sent }, events);
                Assert.Equal(sent, frm.read_block(100));
            }
        }
    }
}

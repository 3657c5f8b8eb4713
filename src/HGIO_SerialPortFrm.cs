/*
 * Lets a user pick a serial port and baud rate in a dialog, opens it with 8 data bits, no parity
 * and one stop bit, and then acts as a byte-stream channel through Interface_HGIO. Bytes arrive on
 * the SerialPort worker thread in serialPort_DataReceived, which appends them to serialRecbuf and
 * also passes them to Data_Receviced_event subscribers; read_block drains the same buffer under
 * its lock. Settings persist in SerialPortConfig.xml beside the executable: when the port is not
 * yet open, Load creates the file if it is missing or restores the baud rate from it, and a
 * successful Open writes port and rate back. open and close control the port without the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace HGLibrary_IOLayer
{
    /// <summary>
    /// Receives the bytes of one DataReceived callback, on the serial worker thread, not the UI
    /// thread.
    /// </summary>
    public delegate void Data_Received_handle(byte[] buff); //数据回调函数

    public interface Interface_HGIO
    {
        /// <summary>
        /// Returns at most MaxSize bytes already buffered; it does not wait for data.
        /// </summary>
        byte[] read_block(int MaxSize);
        bool write_block(byte[] buf);
        bool init();
        bool open(String[] arg);
        bool close();

        event Data_Received_handle Data_Receviced_event;
    }

    public partial class HGIO_SerialPortFrm : Form,Interface_HGIO
    {
        /// <summary>
        /// Folder of the executable; each config path is built from it.
        /// </summary>
        private string AppFilePath = Application.StartupPath;

        /// <summary>
        /// FIFO of received bytes not yet taken by read_block; guarded by locking the list itself.
        /// </summary>
        private List<byte> serialRecbuf = new List<byte>();

        public SerialPort serialPort = new SerialPort();
       
        /// <summary>
        /// Becomes true only when the dialog's Open succeeds, and false again when it fails.
        /// </summary>
        public bool interfaceChioce = false;

        public event Data_Received_handle Data_Receviced_event;

        public HGIO_SerialPortFrm()
        {
            InitializeComponent();
            // With no title-bar close box, the dialog is left only through the Open and Close
            // buttons, which hide it rather than dispose it, so the port and buffer live on.
            this.ControlBox = false;
            serialPort.DataReceived += new SerialDataReceivedEventHandler(serialPort_DataReceived);
        }

        private void SerialPortFrm_Load(object sender, EventArgs e)
        {
            try
            {
                Combox_Port.Items.Clear();
                foreach (string s in SerialPort.GetPortNames())
                    Combox_Port.Items.Add(s);
                if (Combox_Port.Items.Count > 0)
                    Combox_Port.SelectedIndex = 0;

                // Selects the first designer item, 460800, as the default before any saved value
                // replaces it.
                Combox_Bandrate.SelectedIndex = 0;

                // When the port is already open, the combos show its live settings and the config
                // file is neither read nor created.
                if (serialPort.IsOpen)
                {
                    Combox_Port.Text = serialPort.PortName;
                    Combox_Bandrate.Text = serialPort.BaudRate.ToString();
                    Serial_Status.Text = "已打开";
                }
                else
                {
                    Serial_Status.Text = "未配置";
                    loadLastConfigInfo();
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private int loadLastConfigInfo()
        {
            string configPath = AppFilePath + "\\SerialPortConfig.xml";
            // On first run a default file is written and the combos keep their defaults; the file
            // is needed later by updateXMLconfig.
            if (!File.Exists(configPath))
            {
                creatXMLconfig();
                return 0;
            }
      
            XmlTextReader reader =  new XmlTextReader(configPath);
            // With no resolver, external DTDs and entities in the file are not fetched.
            reader.XmlResolver = null;
            try
            {
                while (reader.Read()) 
                {
                    if (reader.NodeType == XmlNodeType.Element) 
                    {
                        // Only the baud rate is restored; Port_Name is stored but the port combo
                        // keeps the first detected port.
                        if (reader.Name == "Bandrate")
                            Combox_Bandrate.Text = reader.ReadInnerXml();
                    }
                }
            }
            finally
            {
                // Closed even when a malformed file makes Read throw.
                if (reader != null)
                    reader.Close();
            }
            return 0;
        }

        private void updateXMLconfig()
        {
            string configPath = AppFilePath + "\\SerialPortConfig.xml";
            XmlDocument doc = new XmlDocument(); 
            doc.XmlResolver = null;
            doc.Load(configPath); 
            // Expects the root and children that creatXMLconfig writes; a missing root makes
            // SelectSingleNode return null and this line throw.
            XmlNodeList nodeList = doc.SelectSingleNode("SerialPortConfig").ChildNodes;
            foreach (XmlNode node in nodeList)
            {
                XmlElement xe = (XmlElement)node;
                if (xe.Name == "Port_Name")
                {
                    xe.InnerText = Combox_Port.Text;
                }
                if (xe.Name == "Bandrate")
                {
                    xe.InnerText = Combox_Bandrate.Text;
                }
            }
            doc.Save(configPath);
        }

        public void creatXMLconfig()
        {
            string configPath = AppFilePath + "\\SerialPortConfig.xml";
            XmlDocument doc = new XmlDocument(); 
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null)); 
            XmlElement root = doc.CreateElement("SerialPortConfig");
            doc.AppendChild(root);
            XmlElement portNameElement = doc.CreateElement("Port_Name");
            portNameElement.InnerText = "COM0";
            root.AppendChild(portNameElement);
            XmlElement bandrateElement = doc.CreateElement("Bandrate");
            bandrateElement.InnerText = "460800";
            root.AppendChild(bandrateElement);
            doc.Save(configPath);
        }

        private void Button_Open_Click(object sender, EventArgs e)
        {
            // Closing first lets the port be reconfigured, since PortName cannot change while it
            // is open.
            if (serialPort.IsOpen)
            {
                serialPort.Close();
            }
            try
            {
                // With no port detected SelectedItem is null and this throws; the catch reports it
                // and sets DialogResult No.
                serialPort.PortName = Combox_Port.SelectedItem.ToString();
                // Parses the combo text, so a typed non-numeric rate fails here with a
                // FormatException.
                serialPort.BaudRate = Int32.Parse(Combox_Bandrate.Text);
                serialPort.Parity = Parity.None;
                serialPort.DataBits = 8;
                serialPort.StopBits = StopBits.One;
                if (!serialPort.IsOpen) serialPort.Open();
                string serialport_index = Combox_Port.SelectedItem.ToString();
                serialport_index = Regex.Replace(serialport_index, "[^0-9]+", "").Trim();

                interfaceChioce = true;
                updateXMLconfig();
                // The caller reads OK or No from DialogResult to learn whether the port is open.
                DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            catch (System.Exception Msg)
            {
                MessageBox.Show(Msg.Message);
                interfaceChioce = false;
                DialogResult = System.Windows.Forms.DialogResult.No;
            }

            this.Hide();
        }

        /// <summary>
        /// Sets DialogResult No only when a port was actually open; otherwise the result is left
        /// unchanged.
        /// </summary>
        private void Button_COM_Close_Click(object sender, EventArgs e)
        {
            if (serialPort.IsOpen)
            {
                serialPort.Close();
                DialogResult = System.Windows.Forms.DialogResult.No;
            }
            this.Hide();
        }

        /// <summary>
        /// Runs on a SerialPort worker thread. serialRecbuf is shared with read_block under its
        /// lock.
        /// </summary>
        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Sizes the buffer to what is pending now; bytes arriving later trigger another
                // callback.
                byte[] buf = new byte[serialPort.BytesToRead];
                serialPort.Read(buf, 0, buf.Length);
                lock (serialRecbuf)
                    serialRecbuf.AddRange(buf);
                // The event is raised outside the lock, so a subscriber that calls read_block does
                // not wait on it; subscribers get a copy of the same bytes that stay in
                // serialRecbuf.
                if (Data_Receviced_event != null)
                    Data_Receviced_event(buf);
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public int SerialGetRecBufSize()
        {
            try
            {
                return serialRecbuf.Count();
            }
            catch
            {
                return 0;
            }
        }

        public bool init()
        {
            try
            {
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// args[0] is the port name and args[1] the baud rate; fewer than two entries, null args,
        /// or a bad rate all give false.
        /// </summary>
        public bool open(String[] args)
        {
            try
            {
                // Closing first means a failed or short call leaves the port closed.
                serialPort.Close();

                if (args.Length >= 2)
                {
                    serialPort.PortName = args[0];
                    serialPort.BaudRate = Convert.ToInt32(args[1]);
                    serialPort.Parity = System.IO.Ports.Parity.None;
                    serialPort.StopBits = System.IO.Ports.StopBits.One;
                    serialPort.DataBits = 8;
                    if (!serialPort.IsOpen)
                    {
                        serialPort.Open();
                        return true;
                    }
                    else
                    {
                        serialPort.Close();
                        serialPort.Open();
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        public bool close()
        {
            if (serialPort.IsOpen)
            {
                serialPort.Close();
            }

            if (Data_Receviced_event != null)
            {
                // Subtracting the delegate from itself leaves it null, detaching every subscriber
                // at once.
                Data_Receviced_event -= Data_Receviced_event;
                    
            }
            return true;
           
        }

        public bool write_block(byte[] buf)
        {
            try
            {
                if (serialPort != null)
                {
                    // Throws on a closed port or null buf; both are caught and reported as false.
                    serialPort.Write(buf, 0, buf.Length);
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return false;
        }

        public byte[] read_block(int MaxSize)
        {
            byte[] buf = null;
            try
            {
                lock (serialRecbuf)
                {
                    // Takes the smaller of MaxSize and the buffered count: with 10 bytes buffered
                    // and MaxSize 4, four bytes are returned and six remain; an empty buffer gives
                    // a zero-length array.
                    int bytesToReadSize = (serialRecbuf.Count >= MaxSize) ? MaxSize : serialRecbuf.Count;

                    // Copy and removal happen under one lock so no bytes are added between them; a
                    // negative MaxSize makes GetRange throw and the method returns null.
                    buf = serialRecbuf.GetRange(0, bytesToReadSize).ToArray();
                    serialRecbuf.RemoveRange(0, bytesToReadSize);
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
          
            return buf;
        }
    }
}

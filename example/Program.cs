/*
 * Bridges a serial port and UDP: the dialog picks and opens the port, then each UDP message is
 * written to the port and each received serial block is broadcast to every UDP client until Enter.
 */
using System;
using System.Text;
using HGLibrary_IOLayer;

namespace HGIO_Example
{
    /// <summary>
    /// 示例：串口与UDP客户端互相转发。Usage: HGIO_Example.exe IP PORT
    /// </summary>
    class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            HGIO_SerialPortFrm serialPortFrm = new HGIO_SerialPortFrm();
            serialPortFrm.ShowDialog();
            // False unless the dialog opened a port, so nothing is bridged.
            if (!serialPortFrm.interfaceChioce)
                return;

            // UDP消息写入串口
            HGIO_UdpServer udpServer = new HGIO_UdpServer(args[0], Convert.ToInt32(args[1]),
                (client, message) => serialPortFrm.write_block(Encoding.Default.GetBytes(message)));
            // 串口数据广播给所有UDP客户端
            serialPortFrm.Data_Receviced_event += buff => udpServer.BoadcastMessage(Encoding.Default.GetString(buff));

            Console.WriteLine("UDP server listening on " + udpServer.Address + ":" + udpServer.Port + ", Enter to stop");
            Console.ReadLine();
            udpServer.stopServer();
            serialPortFrm.close();
        }
    }
}

/*
 * Runs a UDP server bound to one IPv4 address and port, receiving datagrams on its own thread and
 * replying through the same socket. The constructor binds the socket and starts AcceptUDPMsg,
 * which loops on ReceiveFrom, records each new sender endpoint in clientArray and passes the
 * decoded text to the callback given at construction. sendMessage sends to one endpoint and
 * BoadcastMessage to every recorded one; clientArray is shared between the receive thread and
 * callers, so each access locks it. stopServer ends the thread, empties the list and closes the
 * socket, and should be called once when done.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Collections.Generic;

namespace HGLibrary_IOLayer
{
    /// <summary>   
    /// UDP服务器操作类   
    /// </summary>   
    public class HGIO_UdpServer
    {
        /// <summary>   
        /// 功能：监听Udp请求   
        /// </summary>   
        Thread thread_udpRx;

        /// <summary>
        /// Local address and port the socket is bound to.
        /// </summary>
        IPEndPoint serverEndPoint;

        int ServerPort;

        /// <summary>
        /// Placeholder until the constructor replaces it with ServerIP.
        /// </summary>
        private IPAddress MyIP = IPAddress.Parse("127.0.0.1");
        /// <summary>
        /// Known clients, keyed by IPEndPoint equality on address and port, so two ports on one
        /// host are separate entries.
        /// </summary>
        private List<IPEndPoint> clientArray = new List<IPEndPoint>();
        private string msg;
        private Socket udpServer = null;

        /// <summary>
        /// Called on the receive thread, not the caller's thread, for each non-empty datagram.
        /// </summary>
        private processClientMessageHandler processMessage = null;

        public delegate void processClientMessageHandler(IPEndPoint client, string message);


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ServerIP"></param>
        /// <param name="port"></param>
        /// <param name="clientMsgProcessfunc"></param>
        public HGIO_UdpServer(string ServerIP, int port, processClientMessageHandler clientMsgProcessfunc)
        {
            processMessage = clientMsgProcessfunc;
            // A malformed ServerIP throws here, before any socket exists.
            MyIP = IPAddress.Parse(ServerIP);
            ServerPort = port;

            serverEndPoint = new IPEndPoint(MyIP, port);   //IP address and port to bind to   
            udpServer = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Bind throws if the port is already in use, so the object is never built and no
            // thread is started; the socket is closed before the exception goes on.
            try
            {
                udpServer.Bind(serverEndPoint);
            }
            catch
            {
                udpServer.Close();
                throw;
            }
            thread_udpRx = new Thread(new ThreadStart(AcceptUDPMsg));
            // The thread is not marked background, so it keeps the process running until
            // stopServer aborts it.
            thread_udpRx.Start();
        }

        public List<IPEndPoint> getClientList()
        {
            // Returns the live list, which the receive thread changes under its lock; lock it
            // while iterating.
            return clientArray;
        }

        public string Address { get { return MyIP.ToString(); } }

        public int Port { get { return ServerPort; } }

        /// <summary>
        /// get current PC's ip address
        /// </summary>
        /// <returns></returns>
        public string GetLocalIP()
        {
            try
            {
                string HostName = Dns.GetHostName(); //得到主机名
                IPHostEntry IpEntry = Dns.GetHostEntry(HostName);
                // Returns the first IPv4 entry for the host name, in DNS order; with none, or when
                // lookup fails, the loopback address is returned.
                for (int i = 0; i < IpEntry.AddressList.Length; i++)
                {
                    //从IP地址列表中筛选出IPv4类型的IP地址
                    //AddressFamily.InterNetwork表示此IP为IPv4,
                    //AddressFamily.InterNetworkV6表示此地址为IPv6类型
                    if (IpEntry.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                    {
                        return IpEntry.AddressList[i].ToString();
                    }
                }
                return "127.0.0.1";
            }
            catch (Exception)
            {
                return "127.0.0.1";
            }
        }

        private void startServer()
        {
        }

        /// <summary>   
        /// 功能：关闭服务器监听   
        /// </summary>   
        public void stopServer()
        {
            // The thread is stopped before the list is cleared and the socket closed.
            thread_udpRx.Abort();
            lock (clientArray)
                clientArray.Clear();
            udpServer.Close();
        }

        /// <summary>   
        /// 服务器接收到消息  
        /// </summary>   
        private void AcceptUDPMsg()
        {
            while (true)
            {
                // ReceiveFrom overwrites Remote with the actual sender; the Any/0 value is only
                // its required starting value.
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                EndPoint Remote = sender;
                try
                {
                    // Each datagram is read into a fresh 1024-byte buffer.
                    byte[] recv = new byte[1024];
                    int msgLength = udpServer.ReceiveFrom(recv, ref Remote);
                    sender = (IPEndPoint)Remote;
                    // A zero-length datagram drops its sender from the client list; reception goes
                    // on for the others.
                    if (msgLength == 0)
                    {
                        lock (clientArray)
                            clientArray.Remove(sender);
                        Console.WriteLine("客户端:" + sender.Address.ToString() + " 断开连接");
                        continue;
                    }
                    // Add happens only when the endpoint is new, so repeat senders stay listed
                    // once.
                    lock (clientArray)
                    {
                        if (clientArray.Contains(sender) == false)
                        {
                            clientArray.Add(sender);
                        }
                    }
                    // Decoded with Encoding.Default, so clients must send text in the same code
                    // page.
                    msg = System.Text.Encoding.Default.GetString(recv, 0, msgLength);
                    if (msg != "")
                    {
                        Console.WriteLine("客户端" + sender.Address.ToString() + ":" + msg);
                    }
                    // The callback runs even when the text print above was skipped; a slow
                    // callback delays the next receive.
                    if (processMessage != null)
                        processMessage(sender, msg);
                }
                catch (Exception)
                {
                    // Any receive failure is logged and the loop goes on to the next datagram.
                    Console.WriteLine("与客户端断开连接" );
                }

            }
        }

        /// <summary>
        /// 向特定客户端发送消息
        /// </summary>
        /// <param name="client"></param>
        /// <param name="message"></param>
        public bool sendMessage(IPEndPoint client, string message)
        {
            try
            {
                if (client == null)
                {
                    Console.WriteLine("消息发送失败，与客户端未连接!");
                    return false;
                }
                // Same encoding as the receive side; SendTo failures, such as on a closed socket,
                // give false.
                byte[] bytes = System.Text.Encoding.Default.GetBytes(message);
                udpServer.SendTo(bytes, client);
                return true;
            }
            catch
            {
                Console.WriteLine("消息发送失败，与客户端连接异常!");
                return false;
            }

        }

        public bool sendMessage(string reMoteIP, int port, string message)
        {
            try
            {
                // A malformed address or a port outside 0 to 65535 throws and is reported as
                // false.
                IPAddress remote = IPAddress.Parse(reMoteIP);
                IPEndPoint client = new IPEndPoint(remote, port);
                if (client == null)
                {
                    Console.WriteLine("消息发送失败，与客户端未连接!");
                    return false;
                }
                byte[] bytes = System.Text.Encoding.Default.GetBytes(message);
                udpServer.SendTo(bytes, client);
                return true;
            }
            catch
            {
                Console.WriteLine("消息发送失败，与客户端连接异常!");
                return false;
            }
        }

        /// <summary>
        /// 消息广播
        /// </summary>
        /// <param name="msg"></param>
        public void BoadcastMessage(string msg)
        {
            // Index-based loop over the shared list, under its lock. A failed send to one client does
            // not stop the rest.
            lock (clientArray)
            {
                // The lock is held through every send, so the receive thread waits on it if a
                // datagram arrives meanwhile.
                for (int i = 0; i < clientArray.Count; i++)
                {
                    try
                    {
                        IPEndPoint client = clientArray[i];
                        if (client == null)
                        {
                            Console.WriteLine("消息发送失败，与TCP客户端未连接!");
                            continue;
                        }
                        sendMessage(client, msg);
                    }
                    catch
                    {
                        Console.WriteLine("消息发送失败，与TCP客户端连接异常!");
                    }
                }
            }
        }
    }
}

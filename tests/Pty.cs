// Test side of the serial device's stand-in: a socat pseudo-terminal pair, a null-modem cable.
// Port is what the library opens; the peer end is the device's side, where a test reads and writes.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

// One stand-in port and one config file for all tests: run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HGLibrary_IOLayer.Tests
{
    sealed class Pty : IDisposable
    {
        public const string Port = "/dev/ttyUSB9";
        const string PeerPath = "/tmp/ttyUSB9.peer";
        readonly Process socat;
        public readonly SerialPort Peer = new SerialPort(PeerPath) { ReadTimeout = 5000 };

        public Pty()
        {
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + PeerPath);
            WaitFor(() => File.Exists(Port) && File.Exists(PeerPath));
            Peer.Open();
        }

        public byte[] Read(int count)
        {
            byte[] buf = new byte[count];
            for (int got = 0; got < count; )
                got += Peer.Read(buf, got, count - got);
            return buf;
        }

        // Mono never raises DataReceived on Linux: once the bytes are there, raise it as the runtime does on Windows.
        public static void RaiseDataReceived(SerialPort port, int bytes)
        {
            WaitFor(() => port.BytesToRead == bytes);
            var args = typeof(SerialDataReceivedEventArgs).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance,
                null, new[] { typeof(SerialData) }, null).Invoke(new object[] { SerialData.Chars });
            var raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance,
                null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            // On a worker thread, as the runtime raises it; handlers that never return fail the test.
            var worker = new Thread(() => raise.Invoke(port, new[] { args })) { IsBackground = true };
            worker.Start();
            if (!worker.Join(5000))
                throw new TimeoutException();
        }

        public static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                Thread.Sleep(50);
            if (!done())
                throw new TimeoutException();
        }

        public void Dispose()
        {
            Peer.Close();
            // SIGTERM, so that socat removes its links.
            Process.Start("kill", socat.Id.ToString()).WaitForExit();
            socat.WaitForExit();
        }
    }
}

// Stand-in for a real IEC 62056-21 meter (a device), not rebuilt: used for tests and the example.
// This file serves the meter on 127.0.0.1 over TCP and on a serial device (e.g. one end of a socat pty pair).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MeterStandIn
{
    /// <summary>
    /// The stand-in meter: one register table and memory, served to every connection.
    /// </summary>
    public sealed class MeterServer : IDisposable
    {
        private readonly List<TcpListener> _Listeners = new List<TcpListener>();
        private readonly List<IDisposable> _Links = new List<IDisposable>();
        private readonly Random _SeedRandom = new Random(62056);
        private int _Connections;
        private volatile bool _Disposed;

        /// <param name="p1Password">P1 password for programming mode ("" = none: open after P0)</param>
        /// <param name="w5Password">password that W5 must carry ("" = none)</param>
        public MeterServer(string p1Password, string w5Password)
        {
            P1Password = p1Password ?? "";
            W5Password = w5Password ?? "";
            Data = new MeterData();
        }

        /// <summary>Log every frame received and sent to stderr.</summary>
        public bool Verbose { get; set; }

        internal string P1Password { get; private set; }

        internal string W5Password { get; private set; }

        internal MeterData Data { get; private set; }

        internal bool IsDisposed { get { return _Disposed; } }

        /// <summary>The P0 operand of a new programming session: 8 hex digits.</summary>
        internal string NextSeed()
        {
            lock (_SeedRandom)
            {
                return _SeedRandom.Next().ToString("X8");
            }
        }

        /// <summary>Listens on 127.0.0.1 only; port 0 = any free port. Returns the bound port. Each
        /// connection is served on its own thread until the client closes it.</summary>
        public int ListenTcp(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            lock (_Links)
            {
                _Listeners.Add(listener);
            }
            Thread thread = new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "Meter accept" };
            thread.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void AcceptLoop(TcpListener listener)
        {
            while (!_Disposed)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;   // listener stopped
                }
                client.NoDelay = true;
                string name = "tcp#" + Interlocked.Increment(ref _Connections);
                Thread thread = new Thread(() => Serve(client, client.GetStream(), name)) { IsBackground = true, Name = "Meter " + name };
                thread.Start();
            }
        }

        /// <summary>Opens a serial device path (e.g. /tmp/meter-a, one end of a socat pty pair) and serves
        /// it on a background thread. Throws if the device cannot be opened.</summary>
        public void ServeSerial(string device)
        {
            SerialPort port = OpenSerial(device);
            Thread thread = new Thread(() =>
            {
                // the device stays served; it is opened again if the link breaks (e.g. socat restarted)
                while (!_Disposed)
                {
                    if (port != null) Serve(port, port.BaseStream, "serial " + device);
                    port = null;
                    if (_Disposed) return;
                    Thread.Sleep(500);
                    try
                    {
                        port = OpenSerial(device);
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true, Name = "Meter serial" };
            thread.Start();
        }

        private SerialPort OpenSerial(string device)
        {
            SerialPort port = new SerialPort(device, 9600, Parity.None, 8, StopBits.One);
            port.ReadTimeout = 250;   // lets the serving thread notice Dispose
            port.Open();
            return port;
        }

        private void Serve(IDisposable link, Stream stream, string name)
        {
            lock (_Links)
            {
                if (_Disposed)
                {
                    link.Dispose();
                    return;
                }
                _Links.Add(link);
            }
            try
            {
                new MeterSession(this, stream, name).Run();
            }
            catch (Exception ex)
            {
                if (Verbose && !_Disposed) Console.Error.WriteLine("{0} closed: {1}", name, ex.Message);
            }
            finally
            {
                lock (_Links)
                {
                    _Links.Remove(link);
                }
                try
                {
                    // Dispose may have closed the link already; a serial port throws when closed twice.
                    link.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>Stops listening and serving; open connections and devices are closed.</summary>
        public void Dispose()
        {
            List<IDisposable> links;
            lock (_Links)
            {
                if (_Disposed) return;
                _Disposed = true;
                foreach (TcpListener listener in _Listeners) listener.Stop();
                _Listeners.Clear();
                links = new List<IDisposable>(_Links);
                _Links.Clear();
            }
            foreach (IDisposable link in links)
            {
                try
                {
                    link.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}

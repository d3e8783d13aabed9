// Stand-in for a real IEC 62056-21 meter (a device), not rebuilt: used for tests and the example.
// Command line: Meter <port> [--p1 PASSWORD] [--w5 PASSWORD] [--serial DEVICE] [--verbose]
using System;
using System.IO;
using System.Threading;

namespace MeterStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string p1 = "00000000", w5 = "00000000", serial = null;
            bool verbose = false;
            int port = -1;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                if (a == "--p1" && i + 1 < args.Length) p1 = args[++i];
                else if (a == "--w5" && i + 1 < args.Length) w5 = args[++i];
                else if (a == "--serial" && i + 1 < args.Length) serial = args[++i];
                else if (a == "--verbose") verbose = true;
                else if (port < 0 && int.TryParse(a, out port) && port >= 0 && port <= 65535) { }
                else return Usage();
            }
            if (port < 0) return Usage();

            ManualResetEvent stop = new ManualResetEvent(false);
            using (MeterServer server = new MeterServer(p1, w5) { Verbose = verbose })
            {
                int bound = server.ListenTcp(port);
                if (serial != null) server.ServeSerial(serial);
                Console.WriteLine(bound);
                Console.Out.Flush();

                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                if (StdinCanClose())
                {
                    Thread watch = new Thread(() =>
                    {
                        try
                        {
                            while (Console.In.ReadLine() != null) { }
                        }
                        catch (Exception)
                        {
                        }
                        stop.Set();
                    }) { IsBackground = true };
                    watch.Start();
                }
                stop.WaitOne();
            }
            return 0;
        }

        /// <summary>stdin closing stops the meter only for a terminal or a pipe: started in the background
        /// (stdin /dev/null or none) it runs until Ctrl+C or a signal.</summary>
        private static bool StdinCanClose()
        {
            if (!Console.IsInputRedirected) return true;
            try
            {
                string target = new FileInfo("/proc/self/fd/0").LinkTarget;
                return target != null && target.StartsWith("pipe:", StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: Meter <port> [--p1 PASSWORD] [--w5 PASSWORD] [--serial DEVICE] [--verbose]");
            Console.Error.WriteLine("  listens on 127.0.0.1:<port> (0 = any free port) and prints the bound port");
            return 2;
        }
    }
}

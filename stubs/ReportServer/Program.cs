// The stand-in for the report server: its start. ReportServer.exe [port] [data file]
using System;
using System.IO;
using System.Threading;

namespace ACE.ReportServer
{
    public static class Program
    {
        /// <summary>
        /// Port 4800 and data.xml beside the program unless given; runs until killed.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 4800;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml");

            Server server = new Server(dataFile);
            server.Start(port);
            Console.WriteLine("Report server stand-in listening on 127.0.0.1:" + server.Port + " with " + dataFile);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

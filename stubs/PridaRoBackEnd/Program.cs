// Stands in for the loyalty back end ("PridaRo"): runs it from the command line with the shipped
// seed, e.g. `mono PridaRoBackEnd.exe http://127.0.0.1:5080/`, until Enter or Ctrl+C.
using System;
using System.Threading;

namespace PridaRoBackEnd
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            using (var server = new PridaRoBackEndServer())
            {
                server.LoadSeedFile();
                server.Start(url);
                Console.WriteLine($"PridaRo back end stand-in listening on {url}; Enter or Ctrl+C stops it.");

                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                // With no console input (ReadLine gives null) only Ctrl+C stops it.
                new Thread(() =>
                {
                    if (Console.ReadLine() != null)
                    {
                        stop.Set();
                    }
                }) { IsBackground = true }.Start();
                stop.WaitOne();
            }
        }
    }
}

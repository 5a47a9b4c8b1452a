// Stand-in for the game server that Client.cs talks to (the real one cannot be had here): starts GameServer on the port given (default 7777) and runs until killed.
using System;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 7777;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: Server [PORT]");
                return 2;
            }

            GameServer server = new GameServer(port);
            server.Start();
            Console.WriteLine("listening on " + server.Port);
            Console.Out.Flush();

            // Runs until Ctrl-C or kill; end of standard input does not stop it.
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}

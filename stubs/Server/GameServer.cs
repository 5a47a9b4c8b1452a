// Stand-in for the game server that Client.cs talks to (the real one cannot be had here): a plain TCP relay as the project's design describes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Server
{
    /// <summary>
    /// Relays "event|fields+" messages between logged-in clients. A connection is known by the id
    /// it logged in with (or named with p/pr after a reconnect); messages are routed by connection,
    /// never by the id field that the client sends.
    /// </summary>
    public class GameServer : IDisposable
    {
        private class Conn { public int Number; public TcpClient Tcp; public NetworkStream Stream; public string Id; public List<string> Held = new List<string>(); }

        private readonly object gate = new object();
        private readonly int requestedPort;
        private TcpListener listener;
        private Thread acceptThread;
        private int connCount;
        private bool running;
        private readonly List<Conn> conns = new List<Conn>();
        private readonly Dictionary<string, Conn> byId = new Dictionary<string, Conn>();
        private readonly Dictionary<string, string> names = new Dictionary<string, string>();
        private readonly Dictionary<string, string> opponent = new Dictionary<string, string>();
        private readonly Dictionary<string, string> pairRoom = new Dictionary<string, string>();
        private readonly Dictionary<string, string[]> rooms = new Dictionary<string, string[]>(); // room -> { challenger, challenged }
        private readonly Dictionary<string, long> moveRelayed = new Dictionary<string, long>();  // receiver id -> timestamp
        private readonly List<string> log = new List<string>();

        /// <summary>Whether log lines are also printed to standard output.</summary>
        public bool PrintToConsole { get; set; } = true;

        public int Port { get; private set; }

        public GameServer(int port) { requestedPort = port; Port = port; }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, requestedPort);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            running = true;
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer accept" };
            acceptThread.Start();
        }

        public void Stop()
        {
            Conn[] all;
            lock (gate)
            {
                if (!running)
                    return;
                running = false;
                all = conns.ToArray();
                conns.Clear();
                byId.Clear();
            }
            try { listener.Stop(); } catch (Exception) { }
            foreach (Conn c in all)
                Close(c);
            if (acceptThread != null && acceptThread != Thread.CurrentThread)
                acceptThread.Join(2000);
        }

        public void Dispose() { Stop(); }

        /// <summary>A copy of every log line so far.</summary>
        public string[] LogLines() { lock (log) return log.ToArray(); }

        private void Log(string line)
        {
            lock (log)
            {
                log.Add(line);
                if (PrintToConsole) { Console.WriteLine(line); Console.Out.Flush(); }
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); } catch (Exception) { return; }
                tcp.NoDelay = true;
                tcp.SendTimeout = 5000;
                Conn c = new Conn { Tcp = tcp, Stream = tcp.GetStream() };
                lock (gate)
                {
                    if (!running) { Close(c); return; }
                    c.Number = ++connCount;
                    conns.Add(c);
                }
                new Thread(() => ReadLoop(c)) { IsBackground = true, Name = "GameServer conn " + c.Number }.Start();
            }
        }

        private void ReadLoop(Conn c)
        {
            Decoder decoder = Encoding.UTF8.GetDecoder();
            byte[] bytes = new byte[4096];
            char[] chars = new char[4096 + 16];
            StringBuilder pending = new StringBuilder();
            try
            {
                while (true)
                {
                    int n = c.Stream.Read(bytes, 0, bytes.Length);
                    if (n <= 0)
                        break;
                    int m = decoder.GetChars(bytes, 0, n, chars, 0);
                    pending.Append(chars, 0, m);
                    string text = pending.ToString();
                    int end = text.LastIndexOf('+');
                    if (end < 0)
                        continue;
                    pending.Clear().Append(text, end + 1, text.Length - end - 1);
                    foreach (string piece in text.Substring(0, end).Split('+'))
                    {
                        string msg = piece.Trim();
                        lock (gate)
                            if (msg.Length > 0 && running)
                                Handle(c, msg);
                    }
                }
            }
            catch (Exception) { }
            lock (gate)
            {
                conns.Remove(c);
                if (c.Id != null && byId.TryGetValue(c.Id, out Conn cur) && cur == c)
                    byId.Remove(c.Id);
                if (running)
                    Log("closed " + Label(c));
            }
            Close(c);
        }

        private static void Close(Conn c) { try { c.Tcp.Close(); } catch (Exception) { } }

        private static string Label(Conn c) => c.Id ?? ("#" + c.Number);

        // Called with gate held.
        private void Handle(Conn c, string msg)
        {
            Log("recv " + Label(c) + ": " + msg);
            string[] f = msg.Split('|');
            string ev = f[0];
            string F(int i) => i < f.Length ? f[i] : "";
            string Rest(int i) => i < f.Length ? string.Join("|", f, i, f.Length - i) : "";

            if (ev == "login")
            {
                Associate(c, F(1));
                names[c.Id] = F(2);
                string avail = string.Concat(LoggedIn()
                    .Where(o => o != c && !opponent.ContainsKey(o.Id))
                    .Select(o => o.Id + "#" + names[o.Id] + ","));
                Write(c, "avail|" + avail);
                Broadcast("logSuccess|" + c.Id + "|" + names[c.Id]);
                return;
            }
            if (ev == "p" || ev == "pr")
            {
                if (F(1).Length > 0)
                    Associate(c, F(1));
                Write(c, "awol|"); // the client's switch has a no-op "awol" case
                if (c.Id != null)
                {
                    // messages that came before the connection was named (a resent move, layout or chat)
                    string[] held = c.Held.ToArray();
                    c.Held.Clear();
                    foreach (string h in held)
                        Handle(c, h);
                }
                return;
            }
            if (c.Id == null)
            {
                Log("held until p or pr names the connection: " + msg);
                c.Held.Add(msg);
                return;
            }
            string me = c.Id;
            string myName = names.TryGetValue(me, out string nm) ? nm : "";
            opponent.TryGetValue(me, out string opp);
            pairRoom.TryGetValue(me, out string myRoom);
            switch (ev)
            {
                case "chat":
                    Broadcast("chat|" + me + "|" + myName + "|" + Rest(2));
                    break;
                case "challenge":
                    rooms[F(2)] = new[] { me, F(3) };
                    SendTo(F(3), "challenge|" + F(2) + "|" + myName);
                    break;
                case "cancel":
                    rooms.Remove(F(2));
                    SendTo(F(3), "cancel");
                    break;
                case "accept":
                    {
                        if (!rooms.TryGetValue(F(2), out string[] r))
                        {
                            Log("ignored (unknown room): " + msg);
                            break;
                        }
                        rooms.Remove(F(2));
                        string challenger = r[0];
                        opponent[challenger] = me;
                        opponent[me] = challenger;
                        pairRoom[challenger] = pairRoom[me] = F(2);
                        SendTo(challenger, "accept|" + F(2));
                        Broadcast("pull|" + challenger);
                        Broadcast("pull|" + me);
                        break;
                    }
                case "decline":
                    if (rooms.TryGetValue(F(2), out string[] dr))
                    {
                        rooms.Remove(F(2));
                        SendTo(dr[0], "decline|" + F(2));
                    }
                    break;
                case "arrBoard":
                case "move":
                case "pm":
                    if (opp == null)
                    {
                        Log("dropped (not paired): " + msg);
                        break;
                    }
                    if (ev == "move")
                        moveRelayed[opp] = Stopwatch.GetTimestamp();
                    SendTo(opp, ev + "|" + me + "|" + myName + "|" + myRoom + "|" + Rest(2));
                    break;
                case "conf":
                    if (F(2) == "move" && opp != null && moveRelayed.TryGetValue(me, out long t))
                    {
                        moveRelayed.Remove(me);
                        long ms = (long)Stopwatch.GetElapsedTime(t).TotalMilliseconds;
                        SendTo(opp, "timer|" + me + "|" + myName + "|" + myRoom + "|" + ms);
                    }
                    break;
                case "quit":
                    if (opp != null)
                        SendTo(opp, "quit|" + me + "|" + myName);
                    Unpair(me);
                    if (opp != null)
                        Unpair(opp);
                    Broadcast("push|" + me + "|" + myName);
                    if (opp != null)
                        Broadcast("push|" + opp + "|" + (names.TryGetValue(opp, out string on) ? on : ""));
                    break;
                case "end":
                    Unpair(me);
                    Broadcast("push|" + me + "|" + myName);
                    break;
                case "exitApp":
                    Broadcast("left|" + me + "|" + myName);
                    Broadcast("pull|" + me);
                    if (opp != null && opponent.TryGetValue(opp, out string back) && back == me)
                        Unpair(opp);
                    Unpair(me);
                    names.Remove(me);
                    moveRelayed.Remove(me);
                    if (byId.TryGetValue(me, out Conn cur) && cur == c)
                        byId.Remove(me);
                    c.Id = null;
                    break;
                default:
                    Log("ignored (unknown event): " + msg);
                    break;
            }
        }

        private void Associate(Conn c, string id)
        {
            if (c.Id != null && c.Id != id && byId.TryGetValue(c.Id, out Conn old) && old == c)
                byId.Remove(c.Id);
            c.Id = id;
            byId[id] = c;
        }

        private void Unpair(string id) { opponent.Remove(id); pairRoom.Remove(id); }

        private List<Conn> LoggedIn() => byId.Values.Where(o => names.ContainsKey(o.Id)).OrderBy(o => o.Number).ToList();

        private void Broadcast(string msg)
        {
            foreach (Conn o in LoggedIn())
                Write(o, msg);
        }

        private void SendTo(string id, string msg)
        {
            if (id != null && byId.TryGetValue(id, out Conn o))
                Write(o, msg);
            else
                Log("dropped (" + (id ?? "?") + " not connected): " + msg);
        }

        private void Write(Conn o, string msg)
        {
            Log("send " + Label(o) + ": " + msg);
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(msg + "+");
                o.Stream.Write(data, 0, data.Length);
            }
            catch (Exception)
            {
                Close(o); // the reader thread notices and drops it
            }
        }
    }
}

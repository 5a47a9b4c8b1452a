using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Facebook.Unity;
using Server;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the player's scene in this process, its frames unpaced; the engine's state is one per process.
static class Play
{
	public static readonly StringBuilder Output = new StringBuilder();

	class Tee : TextWriter
	{
		readonly TextWriter inner = Console.Out;
		public override Encoding Encoding { get { return Encoding.UTF8; } }
		public override void Write(char value) { lock (Output) Output.Append(value); inner.Write(value); }
		public override void Write(string value) { lock (Output) Output.Append(value); inner.Write(value); }
	}

	static Play() { Console.SetOut(new Tee()); }

	public static Player Start(string prefs = null, SwitchUser who = SwitchUser.FB, int port = 1, string facebook = null)
	{
		lock (Output) Output.Clear();
		StandInAccount.Id = facebook?.Split(':')[0];
		StandInAccount.Name = facebook?.Split(':')[1];
		PlayerPrefs.UseFile(prefs);
		return new Player(Scene.Build("127.0.0.1", port, who)) { paced = false };
	}

	public static string Said() { lock (Output) return Output.ToString(); }

	public static void Run(this Player p, params string[] commands)
	{
		foreach (string command in commands)
			Assert.True(p.Execute(command), command + "\n" + p.Show() + Play.Said());
	}

	// Runs frames, a little paced so that sockets can answer, until the condition holds.
	public static bool Until(this Player p, Func<bool> condition, float seconds = 20)
	{
		for (int i = 0; i < seconds * 30 && !condition(); i++)
		{
			p.Frames(1);
			Thread.Sleep(2);
		}
		return condition();
	}

	public static bool Shows(this Player p, string text, float seconds = 20) { return p.Until(() => p.Show().Contains(text), seconds); }

	public static GameServer Server(int port = 0)
	{
		GameServer server = new GameServer(port) { PrintToConsole = false };
		server.Start();
		return server;
	}

	public static string TempFile() { return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs"); }

	public static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}
}

// A further player: the player program in a process of its own, fed commands on its standard input.
sealed class OtherPlayer : IDisposable
{
	readonly Process process;
	readonly BlockingCollection<string> lines = new BlockingCollection<string>();
	readonly StringBuilder seen = new StringBuilder();

	public OtherPlayer(int port, string user, string prefsJson = null)
	{
		string prefs = Play.TempFile();
		if (prefsJson != null)
			File.WriteAllText(prefs, prefsJson);
		ProcessStartInfo info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Player.dll")}\" --port {port} --user {user} --prefs \"{prefs}\"")
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
		};
		process = Process.Start(info);
		process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
		process.BeginOutputReadLine();
	}

	public void Do(params string[] commands)
	{
		foreach (string command in commands)
			process.StandardInput.WriteLine(command);
		process.StandardInput.Flush();
	}

	// Waits for output that holds text; the next call looks after it.
	public bool Saw(string text, float seconds = 20)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (!seen.ToString().Contains(text))
		{
			if (!lines.TryTake(out string line, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero))
				return false;
			seen.AppendLine(line);
		}
		seen.Remove(0, seen.ToString().IndexOf(text) + text.Length);
		return true;
	}

	public void LogIn()
	{
		Do("press PLAY ONLINE");
		Assert.True(Saw("Client:avail|"));
	}

	// Its screen after the given seconds of frames.
	public string Screen(float after = 1)
	{
		Do("wait " + after, "show");
		StringBuilder shown = new StringBuilder();
		string line = "";
		while (!line.StartsWith("Sounds:"))
		{
			Assert.True(lines.TryTake(out line, TimeSpan.FromSeconds(after + 20)));
			seen.AppendLine(line);
			if (line.StartsWith("View:"))
				shown.Clear();
			shown.AppendLine(line);
		}
		return shown.ToString();
	}

	public void Dispose()
	{
		if (!process.HasExited)
		{
			Do("quit");
			if (!process.WaitForExit(5000))
				process.Kill();
		}
	}
}

// Stands in the server's place for tests of the client's own handling: it answers pings, keeps what the
// client sends and sends what a test gives it, as one read where it can.
sealed class FakeServer : IDisposable
{
	readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
	readonly StringBuilder received = new StringBuilder();
	NetworkStream stream;

	public FakeServer()
	{
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

	void Serve()
	{
		try
		{
			while (true)
			{
				NetworkStream s = listener.AcceptTcpClient().GetStream();
				lock (received) stream = s;
				new Thread(() => Read(s)) { IsBackground = true }.Start();
			}
		}
		catch (Exception) { }
	}

	void Read(NetworkStream s)
	{
		byte[] buffer = new byte[4096];
		int n;
		try
		{
			while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
			{
				string data = Encoding.ASCII.GetString(buffer, 0, n);
				lock (received) received.Append(data);
				if (data.Contains("p|"))
					Send("awol|+");
			}
		}
		catch (Exception) { }
	}

	public void Send(string data)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(data);
		lock (received) stream?.Write(bytes, 0, bytes.Length);
	}

	public string Received() { lock (received) return received.ToString(); }

	// The player logs in, is challenged by Foe, accepts, takes tap mode and gets ready.
	public void Accept(Player p)
	{
		p.Run("press PLAY ONLINE");
		Assert.True(p.Until(() => stream != null && Received().Contains("login|")));
		Send("challenge|ROOM|Foe+");
		Assert.True(p.Shows("Foe challenged you!"));
		p.Run("press Accept", "wait 3", "press TAP", "press READY");
	}

	// Then Foe's layout: 27 values, as GameUI sends its rows 0-2, which become rows 7-5 here.
	public void StartGame(Player p, string layout = "7,8,9,10,11,12,13,14,15,1,1,1,1,2,3,4,5,6,0,0,0,0,0,0,14,1,1")
	{
		if (Board.Instance == null)
			Accept(p);
		Send("arrBoard|9|Foe|ROOM|" + layout + "+");
		Assert.True(p.Until(() => !Board.Instance.isSetup));
	}

	public void Dispose() { listener.Stop(); }
}

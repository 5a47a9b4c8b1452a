// The console player's start: reads its options, builds the scene, runs the frames in real time and
// takes commands, one a line, typed or piped from a file; the end of the input quits.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Facebook.Unity;
using UnityEngine;

public static class Program
{
	const string Usage = "usage: dotnet run --project player -- [--host HOST] [--port PORT] [--user FB|Tope|Juvy|Sally] [--prefs FILE] [--facebook ID:NAME]";

	public static int Main(string[] args)
	{
		string host = "127.0.0.1", prefs = null;
		int port = 7777;
		SwitchUser who = SwitchUser.FB;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			string value = args[i + 1];
			switch (args[i])
			{
				case "--host": host = value; break;
				case "--port": port = int.Parse(value); break;
				case "--user": who = Enum.Parse<SwitchUser>(value); break;
				case "--prefs": prefs = value; break;
				case "--facebook":
					string[] account = value.Split(':', 2);
					StandInAccount.Id = account[0];
					StandInAccount.Name = account.Length > 1 ? account[1] : account[0];
					break;
				default:
					Console.WriteLine(Usage);
					return 2;
			}
		}
		if (args.Length % 2 != 0)
		{
			Console.WriteLine(Usage);
			return 2;
		}
		PlayerPrefs.UseFile(prefs);
		Player player = new Player(Scene.Build(host, port, who));

		BlockingCollection<string> commands = new BlockingCollection<string>();
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
				commands.Add(line);
			commands.CompleteAdding();
		}) { IsBackground = true };
		reader.Start();

		while (player.Running)
		{
			if (commands.TryTake(out string command))
				player.Execute(command);
			else if (commands.IsCompleted)
				player.Execute("quit");
			else
				player.Frames(1);
		}
		return 0;
	}
}

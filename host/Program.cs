using System;

/// <summary>
/// `dotnet run --project host [-- --splash]`: boots the game and reads commands from standard input, one a line
/// (frames N, wait S, tap X Y, drag X1 Y1 X2 Y2, key NAME, gui TEXT, guitext N TEXT, click PATH, type PATH TEXT,
/// check PATH on|off, pause, resume, show, quit, and the game scene's cell, dragcell, board); see GameHost.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		GameHost host = new GameHost(Console.Out);
		host.Boot(Array.IndexOf(args, "--splash") >= 0);
		string line;
		while (!host.isQuit && (line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			host.Execute(line);
		}
		return 0;
	}
}

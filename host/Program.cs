using System;

/// <summary>
/// The host example: starts the game at the Splash screen on the stand-ins and plays the commands
/// read from standard input, printing the screen after each. Log lines go to standard error.
/// </summary>
static class Program
{
	static void Main()
	{
		GameHost host = new GameHost();
		Console.Write(host.Screen());
		string line;
		while (!host.Quit && (line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			try { Console.Write(host.Run(line)); }
			catch (ArgumentException e) { Console.WriteLine(e.Message); }
		}
	}
}

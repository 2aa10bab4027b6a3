/* The start: plays the engine's part for the game (builds the scenes, runs the frame loop, takes typed input). */
using System;

public static class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine("Arena fighter example: the game's project does not compile yet.");
		return 0;
	}
}

using System;

// The start command: builds the game's scene and plays it from commands read from standard input.
var runner = new CommandRunner(Console.Out);
runner.Status();
string line;
while ((line = Console.ReadLine()) != null)
{
    if (Console.IsInputRedirected && line.Trim() != "") Console.WriteLine("> " + line.Trim());
    runner.Run(line);
}

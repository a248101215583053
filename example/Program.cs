// Starts the plugin in a game folder and runs frames while standard input is typed into the
// in-game console; "quit" or the end of input quits the game.
using System.Collections.Concurrent;
using System.Threading;

if (args.Length < 1)
{
    System.Console.Error.WriteLine("usage: dotnet run --project example -- <game folder>");
    return 2;
}

Host.StartPlugin(args[0]);
Host.ShowMainMenu();
Host.LoadWorld();
Host.SpawnPlayer();

BlockingCollection<string> lines = new();
new Thread(() =>
{
    string line;
    while ((line = System.Console.ReadLine()) != null) lines.Add(line);
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

while (!lines.IsCompleted)
{
    Host.RunFrames(1, 0.05f);
    if (!lines.TryTake(out string line, 50)) continue;
    if (line.Trim() == "quit") break;
    if (line.Trim().Length > 0) System.Console.WriteLine(Host.TypeInConsole(line));
}
Host.Quit();
return 0;

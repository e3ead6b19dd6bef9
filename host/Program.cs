// The start: builds the scenes as Unity would load them, runs the frame loop and reads the typed
// commands of the README from standard input.
using System;

public static class Program
{
    public static int Main(string[] args)
    {
        string data = null, server = null, lang = "English", facebook = null, wechat = null;
        int seed = Environment.TickCount;
        // Options are read in pairs, so a final option with no value is ignored. An unknown option
        // returns exit code 2 before any game is built.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--data": data = args[i + 1]; break;
                case "--server": server = args[i + 1]; break;
                case "--seed": seed = int.Parse(args[i + 1]); break;
                case "--lang": lang = args[i + 1]; break;
                case "--facebook": facebook = args[i + 1]; break;
                case "--wechat": wechat = args[i + 1]; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        var host = new HostGame(data, server, seed, lang, facebook, wechat);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with "#" are skipped. "quit" calls Quit before
            // leaving the loop, but running out of input ends the loop without calling Quit.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            if (line == "quit") { host.Quit(); break; }
            var output = host.Run(line);
            // A command that returns an empty string prints nothing, not even a blank line.
            if (output.Length > 0) Console.WriteLine(output.TrimEnd());
        }
        return 0;
    }
}

// Stand-in for the IDE (Visual Studio): starts the console IDE.
// IdeConsole <folder> [--disabled] [script]: opens the folder as the solution, starts the
// extension and runs the commands of the script, or of the standard input.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace IdeConsole
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var words = args.Where(a => a != "--disabled").ToArray();
            if (words.Length == 0)
            {
                Console.Error.WriteLine("usage: IdeConsole <folder> [--disabled] [script]");
                return 2;
            }

            Trace.Listeners.Add(new TextWriterTraceListener(Console.Error));
            Trace.AutoFlush = true;
            string home = AppDomain.CurrentDomain.BaseDirectory;
            var ide = new ConsoleIde(Console.Out);
            ide.Start(!args.Contains("--disabled"), home, Path.Combine(Path.GetTempPath(), "IdeConsole", "MefCache"));
            ide.OpenSolution(words[0]);
            using (var input = words.Length > 1 ? new StreamReader(words[1]) : Console.In)
            {
                new ConsoleCommands(ide).Run(input);
            }

            return 0;
        }
    }
}

/*
 * Creates a throwaway temp folder of given files, starts the console IDE writing to a captured
 * StringWriter, opens the folder as a solution and builds a command runner over that IDE. Tests
 * call Run to execute commands and get back only the lines those commands printed. Dispose stops
 * the IDE if the shared application still reports started, then deletes the whole folder, which
 * also holds the IDE's cache.
 */
using System;
using System.IO;
using System.Linq;
using IdeConsole;
using Telerik.JustCode;

namespace Extension.Tests.Part020
{
    /// <summary>The console IDE started on a folder of the given files, as the IDE runs the extension.</summary>
    public sealed class ConsoleSession : IDisposable
    {
        /// <summary>
        /// A new GUID per session keeps sessions from sharing or reusing a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "Part020-" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter output = new StringWriter();

        public ConsoleSession(params string[] namesAndTexts)
        {
            Directory.CreateDirectory(this.folder);
            // Arguments come in pairs, name then content; ("a.cs", "class A {}") writes one file,
            // so the count must be even.
            for (int i = 0; i < namesAndTexts.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(this.folder, namesAndTexts[i]), namesAndTexts[i + 1]);
            }

            this.Ide = new ConsoleIde(this.output);
            // The cache sits inside the session folder, so the recursive delete in Dispose removes
            // it as well.
            this.Ide.Start(true, AppDomain.CurrentDomain.BaseDirectory, Path.Combine(this.folder, "cache"));
            this.Ide.OpenSolution(this.folder);
            this.Commands = new ConsoleCommands(this.Ide);
        }

        public ConsoleIde Ide { get; private set; }

        public ConsoleCommands Commands { get; private set; }

        public string Folder
        {
            get { return this.folder; }
        }

        /// <summary>Runs the commands and gives the lines they print.</summary>
        public string[] Run(params string[] commands)
        {
            // Clearing the captured buffer first makes Run return only what these commands print.
            this.output.GetStringBuilder().Clear();
            foreach (var command in commands)
            {
                this.Commands.Execute(command);
            }

            return this.Printed();
        }

        /// <summary>The lines printed since the last run, but the IDE's echo of the file and selection.</summary>
        public string[] Printed()
        {
            // Carriage returns are removed before splitting on newlines, so CRLF and LF output
            // give the same lines; empty lines are dropped.
            return this.output.ToString().Replace("\r", string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(l => !l.StartsWith("selection: ", StringComparison.Ordinal) && !l.StartsWith("file: ", StringComparison.Ordinal)).ToArray();
        }

        public void Dispose()
        {
            // Stop is skipped when the application no longer reports started, so a session can be
            // disposed after the IDE has already stopped.
            if (JustCodeApplication.Instance.IsApplicationStarted)
            {
                this.Ide.Stop();
            }

            Directory.Delete(this.folder, true);
        }
    }
}

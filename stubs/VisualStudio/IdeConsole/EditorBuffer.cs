// Stand-in for the IDE (Visual Studio): the editor of one open file. Its text buffer keeps every
// version of the text with the changes between them, so spans made on an older snapshot translate
// to the current one; its view's selection is the console IDE's selection, its caret the selection's start.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.LanguageFrontend.Roslyn;
using Span = Microsoft.VisualStudio.Text.Span;

namespace IdeConsole
{
    public class EditorBuffer
    {
        private readonly ConsoleIde ide;
        private readonly FilePath file;
        private readonly List<Version> versions = new List<Version>();
        private int caret;
        private EventHandler<CaretPositionChangedEventArgs> caretMoved;

        public EditorBuffer(ConsoleIde ide, FilePath file)
        {
            this.ide = ide;
            this.file = file;
            this.caret = ide.CurrentFile == file ? ide.SelectionStart : 0;
            this.Properties = new PropertyCollection();
            var document = JustCodeRoslynWorkspace.Instance.CurrentSolution.Projects.SelectMany(p => p.Documents).FirstOrDefault(d => new FilePath(d.FilePath) == file);
            if (document != null)
            {
                this.Properties.AddProperty(typeof(Workspace), JustCodeRoslynWorkspace.Instance);
                this.Properties.AddProperty(typeof(DocumentId), document.Id);
            }

            // The buffer answers only Properties and CurrentSnapshot, so editing calls such as
            // Insert, Replace or CreateEdit throw NotSupportedException. Update raises no Changed
            // event, unlike a Visual Studio text buffer, which raises Changed for each edit.
            this.Buffer = InterfaceStandIn.Create<ITextBuffer>(new Dictionary<string, Func<object[], object>>
            {
                { "get_Properties", a => this.Properties },
                { "get_CurrentSnapshot", a => this.CurrentSnapshot },
            });
            var selection = InterfaceStandIn.Create<ITextSelection>(new Dictionary<string, Func<object[], object>>
            {
                { "Select", a => { this.Select((SnapshotSpan)a[0]); return null; } },
                { "get_IsEmpty", a => this.ide.SelectionLength == 0 },
            });
            var textCaret = InterfaceStandIn.Create<ITextCaret>(new Dictionary<string, Func<object[], object>>
            {
                { "get_Position", a => this.CaretAt(this.CurrentSnapshot) },
                { "add_PositionChanged", a => { this.caretMoved += (EventHandler<CaretPositionChangedEventArgs>)a[0]; return null; } },
                { "remove_PositionChanged", a => { this.caretMoved -= (EventHandler<CaretPositionChangedEventArgs>)a[0]; return null; } },
            });
            this.View = InterfaceStandIn.Create<ITextView>(new Dictionary<string, Func<object[], object>>
            {
                { "get_Caret", a => textCaret },
                { "get_TextBuffer", a => this.Buffer },
                { "get_TextSnapshot", a => this.CurrentSnapshot },
                { "get_Selection", a => selection },
                { "get_Properties", a => this.Properties },
                { "get_IsClosed", a => false },
            });
            this.versions.Add(new Version(this, 0, ide.GetText(file) ?? string.Empty));
        }

        public PropertyCollection Properties { get; private set; }

        public ITextBuffer Buffer { get; private set; }

        public ITextView View { get; private set; }

        /// <summary>The snapshot of the editor's text; a change the workspace took is brought in first.</summary>
        public ITextSnapshot CurrentSnapshot
        {
            get
            {
                this.ide.SyncFromWorkspace();
                return this.versions.Last().Snapshot;
            }
        }

        /// <summary>The caret moved to the offset (the selection's start); the view's caret tells its listeners.</summary>
        public void MoveCaret(int offset)
        {
            var snapshot = this.versions.Last().Snapshot;
            var old = this.CaretAt(snapshot);
            this.caret = offset;
            var handler = this.caretMoved;
            if (handler != null && old.BufferPosition.Position != Math.Min(offset, snapshot.Length))
            {
                handler(this.View, new CaretPositionChangedEventArgs(this.View, old, this.CaretAt(snapshot)));
            }
        }

        private CaretPosition CaretAt(ITextSnapshot snapshot)
        {
            var mappingPoint = InterfaceStandIn.Create<IMappingPoint>(new Dictionary<string, Func<object[], object>> { { "get_AnchorBuffer", a => this.Buffer } });
            return new CaretPosition(new VirtualSnapshotPoint(new SnapshotPoint(snapshot, Math.Min(this.caret, snapshot.Length))), mappingPoint, PositionAffinity.Successor);
        }

        /// <summary>A new version of the text, with the changes (ordered, in the old text) from the last one.</summary>
        public void Update(string text, IEnumerable<Microsoft.CodeAnalysis.Text.TextChange> changes)
        {
            var last = this.versions.Last();
            if (last.Text == text)
            {
                return;
            }

            int delta = 0;
            foreach (var change in changes)
            {
                last.Changes.Add(new TextChange(change.Span.Start, change.Span.Start + delta, last.Text.Substring(change.Span.Start, change.Span.Length), change.NewText));
                delta += change.NewText.Length - change.Span.Length;
            }
            this.versions.Add(new Version(this, last.Number + 1, text));
        }

        /// <summary>The one change from the old text to the new: what lies between their common start and end.</summary>
        public static Microsoft.CodeAnalysis.Text.TextChange Diff(string oldText, string newText)
        {
            int start = 0;
            int max = Math.Min(oldText.Length, newText.Length);
            while (start < max && oldText[start] == newText[start])
            {
                start++;
            }

            int end = 0;
            while (end < max - start && oldText[oldText.Length - 1 - end] == newText[newText.Length - 1 - end])
            {
                end++;
            }

            return new Microsoft.CodeAnalysis.Text.TextChange(new TextSpan(start, oldText.Length - end - start), newText.Substring(start, newText.Length - end - start));
        }

        private void Select(SnapshotSpan span)
        {
            var current = this.CurrentSnapshot;
            if (span.Snapshot != current)
            {
                span = span.TranslateTo(current, SpanTrackingMode.EdgeExclusive);
            }

            this.ide.SetSelection(span.Start.Position, span.Length);
        }

        private class Version
        {
            public Version(EditorBuffer buffer, int number, string text)
            {
                this.Number = number;
                this.Text = text;
                this.Changes = new ChangeList();
                ITextVersion version = null;
                version = InterfaceStandIn.Create<ITextVersion>(new Dictionary<string, Func<object[], object>>
                {
                    { "get_TextBuffer", a => buffer.Buffer },
                    { "get_VersionNumber", a => number },
                    { "get_ReiteratedVersionNumber", a => number },
                    { "get_Length", a => text.Length },
                    { "get_Changes", a => buffer.versions.Count > number + 1 ? this.Changes : null },
                    { "get_Next", a => buffer.versions.Count > number + 1 ? buffer.versions[number + 1].TextVersion : null },
                });
                this.TextVersion = version;
                // The snapshot answers only these members, so line members such as
                // GetLineFromPosition, LineCount and Lines throw NotSupportedException, unlike
                // Visual Studio.
                this.Snapshot = InterfaceStandIn.Create<ITextSnapshot>(new Dictionary<string, Func<object[], object>>
                {
                    { "get_TextBuffer", a => buffer.Buffer },
                    { "get_Version", a => version },
                    { "get_Length", a => text.Length },
                    { "get_Item", a => text[(int)a[0]] },
                    { "GetText", a => a.Length == 0 ? text : a.Length == 1 ? text.Substring(((Span)a[0]).Start, ((Span)a[0]).Length) : text.Substring((int)a[0], (int)a[1]) },
                    { "ToCharArray", a => text.ToCharArray((int)a[0], (int)a[1]) },
                });
            }

            public int Number { get; private set; }

            public string Text { get; private set; }

            public ChangeList Changes { get; private set; }

            public ITextVersion TextVersion { get; private set; }

            public ITextSnapshot Snapshot { get; private set; }
        }

        private class ChangeList : List<ITextChange>, INormalizedTextChangeCollection
        {
            public bool IncludesLineChanges
            {
                get { return this.Any(c => c.LineCountDelta != 0 || c.OldText.Contains("\n")); }
            }
        }

        private class TextChange : ITextChange
        {
            public TextChange(int oldPosition, int newPosition, string oldText, string newText)
            {
                this.OldPosition = oldPosition;
                this.NewPosition = newPosition;
                this.OldText = oldText;
                this.NewText = newText;
            }

            public int OldPosition { get; private set; }

            public int NewPosition { get; private set; }

            public string OldText { get; private set; }

            public string NewText { get; private set; }

            public Span OldSpan
            {
                get { return new Span(this.OldPosition, this.OldLength); }
            }

            public Span NewSpan
            {
                get { return new Span(this.NewPosition, this.NewLength); }
            }

            public int Delta
            {
                get { return this.NewLength - this.OldLength; }
            }

            public int OldEnd
            {
                get { return this.OldPosition + this.OldLength; }
            }

            public int NewEnd
            {
                get { return this.NewPosition + this.NewLength; }
            }

            public int OldLength
            {
                get { return this.OldText.Length; }
            }

            public int NewLength
            {
                get { return this.NewText.Length; }
            }

            public int LineCountDelta
            {
                // Only '\n' is counted, so a lone '\r' or a Unicode line separator changes nothing
                // here, unlike Visual Studio, which treats them as line breaks.
                get { return this.NewText.Count(c => c == '\n') - this.OldText.Count(c => c == '\n'); }
            }
        }
    }
}

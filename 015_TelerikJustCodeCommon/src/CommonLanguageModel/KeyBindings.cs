/*
 * Key binding types that commands return for each profile, plus a small generic syntax tree over
 * System.Xml.Linq. ParseXml loads the text with line info and also keeps it split into lines.
 * GetSpan turns an element's or attribute's 1-based line info into a 0-based CodeSpan, scanning
 * those lines to find where an element ends. GetNodeAt, GetParentNode and GetCodeSpan hand out
 * Node wrappers around XObjects, so callers move through the tree without touching the XML types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Telerik.JustCode.CommonLanguageModel.KeyBindings
{
    public enum KeyBindingProfile
    {
        Default,
        VisualStudio,
        Emacs,
        Eclipse,
        IntelliJIdea,
        JustCode,
        ReSharperVisualStudio,
        ReSharperIntelliJ
    }

    public enum KeyBindingScope
    {
        Global,
        TextEditor
    }

    public enum KeyboardKey
    {
        None,
        B,
        W,
        End,
        Right
    }

    [Flags]
    public enum KeyboardModifierKeys
    {
        /// <summary>
        /// Values combine as flags, e.g. Control | Shift is 6.
        /// </summary>
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4
    }

    public class KeyCombination
    {
        public KeyCombination(KeyboardModifierKeys modifiers, KeyboardKey key)
        {
            this.Modifiers = modifiers;
            this.Key = key;
        }

        public KeyboardModifierKeys Modifiers { get; private set; }

        public KeyboardKey Key { get; private set; }
    }

    /// <summary>A key combination bound to a command in a scope; the second combination of a chord is optional.</summary>
    public class KeyBinding
    {
        public KeyBinding(KeyBindingScope scope, KeyCombination combination, object secondCombination)
        {
            this.Scope = scope;
            this.Combination = combination;
            this.SecondCombination = secondCombination;
        }

        public KeyBindingScope Scope { get; private set; }

        public KeyCombination Combination { get; private set; }

        public object SecondCombination { get; private set; }
    }

    /// <summary>A node of a generic syntax tree; <see cref="None"/> stands for no node.</summary>
    public sealed class Node
    {
        /// <summary>
        /// Wraps a null item. GetParentNode then returns Node.None and GetCodeSpan returns
        /// CodeSpan.None.
        /// </summary>
        public static readonly Node None = new Node(null);

        internal Node(XObject item)
        {
            this.Item = item;
        }

        internal XObject Item { get; private set; }
    }

    /// <summary>
    /// The generic syntax tree of an XML-family file: elements and attributes with their 0-based
    /// spans.
    /// </summary>
    public class SyntaxTree
    {
        private readonly XDocument document;
        /// <summary>
        /// The source text split by SplitInLines. FindElementEnd scans it, because XObject line
        /// info only tells where an item starts.
        /// </summary>
        private readonly string[] lines;
        private readonly ILanguage language;

        private SyntaxTree(XDocument document, string text, string languageName)
        {
            this.document = document;
            this.lines = text.SplitInLines();
            this.language = new NamedLanguage(languageName);
        }

        public static SyntaxTree ParseXml(string text, string languageName)
        {
            try
            {
                // GetSpan reads IXmlLineInfo, so SetLineInfo is required. PreserveWhitespace keeps
                // whitespace text nodes as the source has them.
                return new SyntaxTree(XDocument.Parse(text, LoadOptions.SetLineInfo | LoadOptions.PreserveWhitespace), text, languageName);
            }
            catch (XmlException)
            {
                // Malformed text gives null rather than a tree, so callers must check the result.
                return null;
            }
        }

        public ILanguage GetLanguage()
        {
            return this.language;
        }

        /// <summary>The innermost element or attribute whose span holds the whole given span.</summary>
        public Node GetNodeAt(CodeSpan span)
        {
            XObject found = null;
            // Descendants come in document order, ancestors before their content, so each later
            // element that holds the span overwrites found and the last match is kept. Attributes
            // are tried right after their element, and a child element that holds the span can
            // overwrite them in turn.
            foreach (var element in this.document.Descendants())
            {
                if (Contains(this.GetSpan(element), span))
                {
                    found = element;
                    foreach (var attribute in element.Attributes())
                    {
                        if (Contains(this.GetSpan(attribute), span))
                        {
                            found = attribute;
                        }
                    }
                }
            }

            // When no element or attribute holds the span, including a span outside the root
            // element, the result is Node.None.
            return found == null ? Node.None : new Node(found);
        }

        public Node GetParentNode(Node node)
        {
            // XObject.Parent is the owning element, so an attribute yields its element and the
            // root element yields Node.None.
            if (node == null || node.Item == null || node.Item.Parent == null)
            {
                return Node.None;
            }

            return new Node(node.Item.Parent);
        }

        public CodeSpan GetCodeSpan(Node node)
        {
            return node == null || node.Item == null ? CodeSpan.None : this.GetSpan(node.Item);
        }

        private CodeSpan GetSpan(XObject item)
        {
            var info = (IXmlLineInfo)item;
            // Items without line info get CodeSpan.None, which Contains rejects, so GetNodeAt
            // never picks them.
            if (!info.HasLineInfo())
            {
                return CodeSpan.None;
            }

            // IXmlLineInfo counts lines and columns from 1; CodeSpan counts from 0.
            int line = info.LineNumber - 1;
            var attribute = item as XAttribute;
            if (attribute != null)
            {
                // For an attribute the position is that of its name. The span stays on one line
                // and runs for the length of the name="value" text that ToString writes.
                int column = info.LinePosition - 1;
                int length = attribute.ToString().Length;
                return new CodeSpan(line, column, line, column + length);
            }

            // The element's line info points after "<"; its span runs to the end of its closing tag.
            var element = (XElement)item;
            int startColumn = info.LinePosition - 2;
            var end = this.FindElementEnd(element, line, startColumn);
            return new CodeSpan(line, startColumn, end.Item1, end.Item2);
        }

        private Tuple<int, int> FindElementEnd(XElement element, int line, int column)
        {
            // Counts tags from the element's own "<": a "<" followed by anything but "/", "!" or
            // "?" opens one, while "</" and "/>" close one. The first close that brings depth back
            // to 0 ends the element. For "<a><b/></a>" from column 0, depth goes 1, 2, then "/>"
            // gives 1 and "</a" gives 0, returning column 11, just past the ">" at index 10.
            int depth = 0;
            for (int l = line; l < this.lines.Length; l++)
            {
                var text = this.lines[l];
                for (int c = l == line ? column : 0; c < text.Length; c++)
                {
                    if (text[c] == '<' && c + 1 < text.Length && text[c + 1] != '/' && text[c + 1] != '!' && text[c + 1] != '?')
                    {
                        depth++;
                    }
                    else if (text[c] == '<' && c + 1 < text.Length && text[c + 1] == '/')
                    {
                        depth--;
                        if (depth == 0)
                        {
                            // The end column is just past the first ">" after "</" on that line;
                            // if the line has none, the span runs to the line's end.
                            int close = text.IndexOf('>', c);
                            return Tuple.Create(l, close < 0 ? text.Length : close + 1);
                        }
                    }
                    else if (text[c] == '/' && c + 1 < text.Length && text[c + 1] == '>')
                    {
                        depth--;
                        if (depth == 0)
                        {
                            // c + 2 is just past the "/>".
                            return Tuple.Create(l, c + 2);
                        }
                    }
                }
            }

            // With no matching close, the span ends at the end of the last line.
            return Tuple.Create(this.lines.Length - 1, this.lines[this.lines.Length - 1].Length);
        }

        private static bool Contains(CodeSpan outer, CodeSpan inner)
        {
            // Bounds are inclusive on both sides, so a span equal to outer counts as contained;
            // inner itself is not checked for existence.
            return outer.Exists
                && (outer.StartLine < inner.StartLine || (outer.StartLine == inner.StartLine && outer.StartColumn <= inner.StartColumn))
                && (outer.EndLine > inner.EndLine || (outer.EndLine == inner.EndLine && outer.EndColumn >= inner.EndColumn));
        }

        private class NamedLanguage : ILanguage
        {
            private readonly string name;

            public NamedLanguage(string name)
            {
                this.name = name;
            }

            public string GetNameString()
            {
                return this.name;
            }
        }
    }
}

namespace Telerik.JustCode.CommonLanguageModel
{
    public interface ILanguage
    {
        string GetNameString();
    }
}

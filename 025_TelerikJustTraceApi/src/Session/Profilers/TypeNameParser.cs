/*
 * Converts type names between two text forms and a flat list of TypeNameEntry items tagged as
 * namespace, class name or delimiter. Parse reads the native form: each type name sits between
 * pipes, and names are joined by <, >, ::, commas and brackets. ParseSosType reads the
 * reflection-style form, with backtick arity, + for nested types and [[...]] generic arguments.
 * ConvertSosTypeToNative chains the two by parsing the SOS form into entries and writing them back
 * in pipe form. The SOS helpers share a token index passed by ref, and each one advances it past
 * what it consumes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Telerik.JustTrace.Api.Session.Profilers
{

    /// <summary>
    /// Immutable pair; equality and hashing use both the text and its usage, so entry lists can be
    /// compared item by item.
    /// </summary>
    [DebuggerDisplay("{Content} {Usage}")]
    public class TypeNameEntry 
    {
        public TypeNameEntry(string content, TypeNameContentType usage)
        {
            Content = content;
            Usage = usage;
        }

        public string Content { get; private set; }

        public TypeNameContentType Usage { get; private set; }

        public override bool Equals(object obj)
        {
            TypeNameEntry entry = obj as TypeNameEntry;
            if (entry == null)
            {
                return false;
            }

            return this.Content == entry.Content && this.Usage == entry.Usage;
        }

        /// <summary>
        /// A null Content hashes like an empty string, so hashing never throws for entries built
        /// with null text.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.Content ?? string.Empty).GetHashCode() ^ this.Usage.GetHashCode();
        }
    }

    // http://msdn.microsoft.com/en-us/library/vstudio/w3f99sx1.aspx - grammar
    public static class TypeNameParser
    {
        public static readonly string NamespaceString = "namespace";

        public static readonly string ClassNameString = "classname";

        /// <summary>
        /// Each match is either a pipe-wrapped type name or one delimiter; text outside pipes that
        /// is not a delimiter is skipped.
        /// </summary>
        private static readonly Regex parseFullType = new Regex(@"((\|(?<typeName>[^|]+)\|)|(?<delimiter>\<|\>|(::)|,|\[|\]))", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.Singleline);

        /// <summary>
        /// The namespace group is greedy, so the split happens at the last dot, e.g.
        /// "System.Collections.List" gives namespace "System.Collections" and class "List".
        /// </summary>
        private static readonly Regex typeNameParser = new Regex(@"^((?<namespace>.*)\.)?(?<classname>[^.]+)$", RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Example: "|A.B|::|C|" yields NameSpace "A", ".", ClassName "B", ".", ClassName "C".
        /// </summary>
        public static List<TypeNameEntry> Parse(string fullClassName)
        {
            List<TypeNameEntry> classSigniture = new List<TypeNameEntry>();
            MatchCollection mc = parseFullType.Matches(fullClassName);
            string currentNamespace = null;
            StringBuilder currentNestedClassName = new StringBuilder();

            // Input with no pipe names and no delimiters returns null rather than an empty list.
            if (mc.Count <= 0)
            {
                return null;
            }

            for (int i = 0; i < mc.Count; i++)
            {
                if (mc[i].Groups["delimiter"].Success)
                {
                    string delimiter = mc[i].Groups["delimiter"].Value;
                    // The native nesting separator "::" is stored as "." so nested types look the
                    // same as in the SOS parse.
                    if (delimiter == "::")
                    {
                        classSigniture.Add(new TypeNameEntry(".", TypeNameContentType.Delimiter));
                    }
                    else
                    {
                        currentNestedClassName.Remove(0, currentNestedClassName.Length);
                        classSigniture.Add(new TypeNameEntry(delimiter, TypeNameContentType.Delimiter));
                    }
                }
                else if (mc[i].Groups["typeName"].Success)
                {
                    string type = mc[i].Groups["typeName"].Value;
                    List<TypeNameEntry> tempSigniture = TypeNameParser.ParseType(type, ref currentNamespace, ref currentNestedClassName);
                    classSigniture.AddRange(tempSigniture);
                }
            }
            return classSigniture;
        }

        /// <summary>
        /// Starts from empty namespace and nesting state, so results do not depend on earlier
        /// calls.
        /// </summary>
        public static List<TypeNameEntry> ParseType(string v)
        {
            string namespaceEntry = null;
            StringBuilder currentNested = new StringBuilder();
            return TypeNameParser.ParseType(v, ref namespaceEntry, ref currentNested);
        }

        /// <summary>
        /// Tokenizes first, then parses one complete type starting at token 0.
        /// </summary>
        public static List<TypeNameEntry> ParseSosType(string v)
        {
            List<TypeNameEntry> result = new List<TypeNameEntry>();
            List<string> tokens = TypeNameParser.TokenizeSosType(v);

            int start = 0;
            TypeNameParser.ParseSosType(tokens, ref start, result);
            return result;
        }

        public static string ConvertSosTypeToNative(string v)
        {
            List<TypeNameEntry> parsed = TypeNameParser.ParseSosType(v);
            StringBuilder sb = new StringBuilder();
            // Starts at -1 because the recursive converter increments the index before reading
            // each entry.
            int index = -1;
            TypeNameParser.ConvertSosTypeToNative(parsed, ref index, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Writes entries from start+1 onward for one nesting level. A "&lt;" recurses for the
        /// first generic argument and a "," recurses for each further one. A "&gt;" or "," that
        /// this level did not open steps the index back one and returns, so the caller's loop
        /// increment lands on that same token. The final decrement does the same at the end of the
        /// list.
        /// </summary>
        private static void ConvertSosTypeToNative(
            List<TypeNameEntry> entries, ref int start, StringBuilder result)
        {
            bool foundStart = false;
            bool isArraySignature = false;
            bool foundClassName = false;
            string currentNamespace = null;

            for (start++; start < entries.Count; start++)
            {
                TypeNameEntry it = entries[start];
                switch (it.Usage)
                {
                    case TypeNameContentType.ClassName:
                        foundClassName = true;

                        // A buffered namespace is joined to the following class name inside the
                        // pipes, e.g. NameSpace "System" then ClassName "Int32" gives
                        // "|System.Int32|".
                        string convertedName = currentNamespace == null ? it.Content : currentNamespace + "." + it.Content;
                        result.Append("|" + convertedName + "|");

                        currentNamespace = null;
                        break;
                    case TypeNameContentType.NameSpace:
                        currentNamespace = it.Content;
                        break;
                    case TypeNameContentType.Delimiter:
                        switch (it.Content)
                        {
                            case "<": // start of generic signiture
                                foundStart = true;
                                result.Append("<");
                                ConvertSosTypeToNative(entries, ref start, result);
                                break;
                            case ">": // end of generic signiture
                                // Here a ">" closes a list opened by a caller, so control goes
                                // back up one level.
                                if (!foundStart)
                                {
                                    start -= 1;
                                    return;
                                }
                                foundStart = false;
                                result.Append(">");
                                break;
                            case "[":
                                isArraySignature = true;
                                result.Append("[");
                                break;
                            case "]":
                                isArraySignature = false;
                                result.Append("]");
                                break;
                            // The dot between a namespace and its class is dropped because the
                            // namespace is already merged into the name. Only a dot after a class
                            // name, which separates nested types, becomes "::".
                            case ".":
                                if (foundClassName)
                                {
                                    result.Append("::");                                    
                                }
                                break;
                            // Inside array brackets a comma is a rank separator, as in "[,]", and
                            // is copied as is.
                            case ",": // may indicate that we are reading a generic signiture, or that we ecountered the end of one
                                if (isArraySignature)
                                {
                                    result.Append(",");
                                    break;
                                }
                                if (!foundStart)
                                {
                                    start -= 1;
                                    return;
                                }
                                result.Append(",");
                                ConvertSosTypeToNative(entries, ref start, result);
                                break;
                            default:
                                throw new ArgumentException();
                        }
                        break;
                }
            }
            // Undoes the caller's coming increment so it also ends at entries.Count.
            start -= 1;
        }

        /// <summary>
        /// If the name does not match, for example because it is empty or ends with a dot, the
        /// result is an empty list. A namespace that is empty or whitespace, as in ".X", is dropped
        /// and only the class name is emitted.
        /// </summary>
        private static List<TypeNameEntry> ParseType( 
            string v, ref string currentNamespace, ref StringBuilder currentNestedClassName)
        {
            List<TypeNameEntry> classSigniture = new List<TypeNameEntry>();
            Match typeNameMatch = typeNameParser.Match(v);
            if (typeNameMatch.Success)
            {
                string namespaceString = typeNameMatch.Groups[NamespaceString].Success
                    ? typeNameMatch.Groups[NamespaceString].Value
                    : null;
                if (typeNameMatch.Groups[NamespaceString].Success && !string.IsNullOrWhiteSpace(namespaceString))
                {
                    classSigniture.Add(new TypeNameEntry(namespaceString, TypeNameContentType.NameSpace));
                    classSigniture.Add(new TypeNameEntry(".", TypeNameContentType.Delimiter));
                    classSigniture.Add(new TypeNameEntry(typeNameMatch.Groups[ClassNameString].Value, TypeNameContentType.ClassName));

                    // Only the first namespace seen during one Parse call is kept, because later
                    // calls find it already set.
                    if (currentNamespace == null)
                    {
                        //We only care about the first one since that's probably where this class was created.
                        currentNamespace = namespaceString;
                    }
                }
                else
                {
                    classSigniture.Add(new TypeNameEntry(
                        typeNameMatch.Groups[ClassNameString].Success
                            ? typeNameMatch.Groups[ClassNameString].Value
                            : v,
                        TypeNameContentType.ClassName));
                }

                currentNestedClassName.Append(".");
                currentNestedClassName.Append(typeNameMatch.Groups[ClassNameString].Value);
            }

            return classSigniture;
        }

        /// <summary>
        /// Splits on ',', '[' and ']' and keeps each as its own token. The text between them is
        /// trimmed and empty pieces are dropped, e.g. "A`1[[B, asm]]" gives A`1 [ [ B , asm ] ].
        /// </summary>
        private static List<string> TokenizeSosType(string v)
        {
            List<string> result = new List<string>();
            int tokenStart = 0;
            int tokenEnd = 0;
            // Flushes the text between tokenStart and tokenEnd as one token, if it is not blank.
            Action st = delegate
            {
                if (tokenStart != tokenEnd)
                {
                    string token = v.Substring(tokenStart, tokenEnd - tokenStart).Trim();
                    if (!string.IsNullOrEmpty(token))
                    {
                        result.Add(token); 
                    }
                }
            };
            for (; tokenEnd < v.Length; tokenEnd++)
            {
                char ch = v[tokenEnd];
                switch (ch)
                {
                    default:
                        continue;
                    case '\\':
                        continue;
                    case ',':
                    case '[':
                    case ']':
                        st();
                        result.Add(v[tokenEnd].ToString());
                        tokenStart = tokenEnd + 1;
                        continue;
                }
            }
            // Emits the trailing text after the last separator.
            st();
            return result;
        }

        /// <summary>
        /// Example: "Outer`1+Inner[[System.Int32, mscorlib]]" gives Outer &lt; System . Int32 &gt;
        /// . Inner. The generic argument list is parsed before the nested names are split, then
        /// handed out to them in order.
        /// </summary>
        private static void ParseSosType(
            List<string> tokens, ref int start, List<TypeNameEntry> result)
        {
            //
            // Get the type name
            //
            string typeString = tokens[start];
            start += 1;

            //
            // Check if this type is generic
            //
            List<List<TypeNameEntry>> genericSignature = new List<List<TypeNameEntry>>();
            if (IsGenericCondition(start, tokens))
            {
                ParseSosGenericSignature(tokens, ref start, genericSignature);
            }

            // 
            // Process the type and append the generic signature
            //
            string[] subClasses = typeString.Split(new []{'+'});
            // Counts how many generic argument lists have already been given to outer parts of a
            // nested name.
            int genericArgumentIndex = 0;
            int j = 0;
            foreach (string c in subClasses)
            {
                string className = c;
                if (j != 0)
                {
                    result.Add(new TypeNameEntry(".", TypeNameContentType.Delimiter));
                }

                int classGenericArgCount = 0;
                // A last nested part with no backtick receives every argument not taken by the
                // parts before it.
                if (j == subClasses.Length - 1)
                {
                    classGenericArgCount = genericSignature.Count - genericArgumentIndex;
                }

                // A backtick count overrides the default, e.g. "Outer`1" takes one argument and is
                // emitted as "Outer".
                int genericArgIndicator = className.IndexOf('`');
                if (genericArgIndicator != -1)
                {
                    classGenericArgCount = int.Parse(className.Substring(genericArgIndicator + 1));
                    className = className.Substring(0, genericArgIndicator);
                }

                result.AddRange(ParseType(className));

                // if not root, mark the last entry as the class name.
                if (j != 0)
                {
                    // Forces the final entry of each nested part after the first to ClassName
                    // usage.
                    TypeNameEntry last = result.Last();

                    result[result.Count - 1] = new TypeNameEntry(last.Content, TypeNameContentType.ClassName);
                }

                if (classGenericArgCount > 0)
                {
                    result.Add(new TypeNameEntry("<", TypeNameContentType.Delimiter));
                    for (int i = 0; i < classGenericArgCount; i++)
                    {
                        if (i > 0)
                        {
                            result.Add(new TypeNameEntry(",", TypeNameContentType.Delimiter));
                        }

                        // append the target generic argument we want to bind (`1< ... generic argument ... )
                        result.AddRange(genericSignature[genericArgumentIndex]);

                        genericArgumentIndex++;
                    }
                    result.Add(new TypeNameEntry(">", TypeNameContentType.Delimiter));
                }
                j++;
            }

            // Trailing array brackets are copied as delimiters up to and including the first "]",
            // e.g. "[", "]" for a one-dimensional array or "[", ",", "]" for a two-dimensional
            // one.
            if (start < tokens.Count && tokens[start] == "[")
            {
                do
                {
                    result.Add(new TypeNameEntry(tokens[start], TypeNameContentType.Delimiter));
                    start += 1;
                }
                while (start < tokens.Count && tokens[start - 1] != "]");
            }
        }

        /// <summary>
        /// Expects "[" then one or more bracketed arguments separated by commas, then "]". Each
        /// argument's entries go into their own list in result, and a missing closing bracket
        /// throws ArgumentException.
        /// </summary>
        private static void ParseSosGenericSignature(
            List<string> tokens, ref int start, List<List<TypeNameEntry>> result)
        {
            if (start >= tokens.Count || tokens[start] != "[")
            {
                return;
            }
            start += 1;

            bool first = true;
            while (start < tokens.Count && (first || tokens[start] == ","))
            {
                List<TypeNameEntry> genericArg = new List<TypeNameEntry>();
                if (!first)
                {
                    if (tokens[start] != ",")
                    {
                        throw new ArgumentException();
                    }
                    start += 1;
                }
                ParseSosGenericArgument(tokens, ref start, genericArg);
                first = false;
                result.Add(genericArg);
            }

            if (tokens[start] != "]")
            {
                throw new ArgumentException();
            }
            start += 1;
        }

        /// <summary>
        /// An argument has the shape "[" type "," assembly "]". Exactly one token after the comma
        /// is skipped as the assembly name, and any other shape throws ArgumentException.
        /// </summary>
        private static void ParseSosGenericArgument(
            List<string> tokens, ref int start, List<TypeNameEntry> result)
        {
            if (tokens[start] != "[")
            {
                throw new ArgumentException();
            }
            start += 1;

            // Recursion handles arguments that are generic or arrays themselves.
            ParseSosType(tokens, ref start, result);

            // skip {assembly-name, Version=1.0.0, Culture=,  ...}
            if (tokens[start] != ",")
            {
                throw new ArgumentException();
            }
            start += 1;

            start += 1;

            if (tokens[start] != "]")
            {
                throw new ArgumentException();
            }
            start += 1;
        }

        /// <summary>
        /// startIndex must be at least 1, since the type name token just consumed is inspected for
        /// a backtick. Without a backtick, the type counts as generic only when "[[" follows, which
        /// tells argument lists apart from array brackets.
        /// </summary>
        private static bool IsGenericCondition(int startIndex, List<string> tokens)
        {
            bool afterGenericClassSignature = tokens[startIndex - 1].IndexOf('`') != -1;
            bool atGenericArgStartSignature = startIndex < tokens.Count
                                             && (startIndex + 1) < tokens.Count
                                             && tokens[startIndex] == "[" && tokens[startIndex + 1] == "[";

            if (afterGenericClassSignature) { return true; }

            return atGenericArgStartSignature;
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
#if Roslyn_1_2
using System.Composition;
#else
using System.ComponentModel.Composition;
#endif
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;
using Telerik.JustCode.Common.Roslyn;
using Telerik.JustCode.Services;
using Telerik.JustCode.UserInterface;
using Microsoft.VisualStudio.Shell;
using Telerik.JustCode.CommonLanguageModel.Data;
using VsShell = Microsoft.VisualStudio.Shell;

namespace Telerik.JustCode.QuickFixes.Roslyn
{
    internal static class JustCodeCommandCollectionPool
    {
        private const int MaxCount = 25;

        private static readonly object staticLock = new object();
        private static readonly Stack<JustCodeCommandCollection> pool = new Stack<JustCodeCommandCollection>();

        public static JustCodeCommandCollection Acquire()
        {
            lock (staticLock)
            {
                if (pool.Count > 0)
                {
                    var result = pool.Pop();
                    result.Clear();
                    return result;
                }
            }

            return new JustCodeCommandCollection();
        }

        public static void Release(ref JustCodeCommandCollection commandsList)
        {
            lock (staticLock)
            {
                if (pool.Count < MaxCount)
                {
                    pool.Push(commandsList);
                }

                commandsList = null;
            }
        }
    }
}

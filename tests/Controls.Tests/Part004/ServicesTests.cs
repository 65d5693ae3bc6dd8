/*
 * Tests two shared services. LocalizationManager returns the text for a known key and the key
 * itself for an unknown one. TelerikLicense.Verify writes a trace warning for an unlicensed type
 * only the first time it sees that type. Recorder keeps only the trace lines about missing
 * licences, so other trace output does not change the count.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Telerik.Windows.Controls;
using Xunit;

namespace Controls.Tests.Part004
{
    public class ServicesTests
    {
        [Fact]
        public void LocalizationGivesTheTextOrTheKey()
        {
            Assert.Equal("Today", LocalizationManager.GetString("SetToday"));
            Assert.Equal("NoSuchKey", LocalizationManager.GetString("NoSuchKey"));
        }

        [Fact]
        public void LicenceCheckFindsNoLicenceAndWarnsOncePerType()
        {
            var listener = new Recorder();
            // Trace.Listeners is shared by the whole process. The listener is removed in the
            // finally block so that it does not outlive the test, even if Verify throws.
            Trace.Listeners.Add(listener);
            try
            {
                TelerikLicense.Verify(new Unlicensed());
                TelerikLicense.Verify(new Unlicensed());
                TelerikLicense.Verify(new OtherUnlicensed());
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            // Two calls for Unlicensed and one for OtherUnlicensed give two lines, one per type,
            // so the repeated call stays silent.
            Assert.Equal(2, listener.Lines.Count);
            Assert.Contains(typeof(Unlicensed).FullName + " is used without a licence", listener.Lines[0]);
        }

        private sealed class Unlicensed
        {
        }

        private sealed class OtherUnlicensed
        {
        }

        private sealed class Recorder : TraceListener
        {
            public List<string> Lines { get; } = new List<string>();

            /// <summary>
            /// Only WriteLine lines are inspected, so text written through Write is ignored.
            /// </summary>
            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
                if (message.Contains("without a licence"))
                {
                    this.Lines.Add(message);
                }
            }
        }
    }
}

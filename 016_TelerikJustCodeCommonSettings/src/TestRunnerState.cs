/*
 * Persisted test-runner choices: which build to run before tests, and whether the details, console
 * output and console error panes wrap text.
 */
using System.Runtime.Serialization;

namespace Telerik.JustCode.CommonSettings
{
    [DataContract(Namespace = "")]
    public class TestRunnerState
    {
        public TestRunnerState()
        {
            // These defaults apply only to instances built by this constructor: build the whole
            // solution only when changed, and wrap all three panes.
            this.BuildOption = BuildOption.WholeSolutionIfChanged;
            this.WrapTestResultDetailsText = true;
            this.WrapTestResultConsoleOutputText = true;
            this.WrapTestResultConsoleErrorsText = true;
        }

        [DataMember]
        public BuildOption BuildOption { get; set; }

        [DataMember]
        public bool WrapTestResultDetailsText { get; set; }

        [DataMember]
        public bool WrapTestResultConsoleOutputText { get; set; }

        [DataMember]
        public bool WrapTestResultConsoleErrorsText { get; set; }
    }
}

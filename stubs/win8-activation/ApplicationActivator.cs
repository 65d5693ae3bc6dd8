// STAND-IN: Windows' Store-app activation object (IApplicationActivationManager). There are no
// Store apps here: activating starts a short-lived process in the app's place and gives its id,
// or fails with E_FAIL and id 0 when the test said so.
using System.Diagnostics;
using Telerik.JustTrace.CommandServer.Interop;

namespace Win8ActivationStandIn
{
    public class ApplicationActivator : IApplicationActivationManager
    {
        private const int E_FAIL = unchecked((int)0x80004005);

        public bool Fail { get; set; }

        public int Activations { get; private set; }

        public int ActivateApplication(string appUserModelId, string arguments, int options, out int processId)
        {
            this.Activations++;
            processId = 0;
            if (this.Fail)
            {
                return E_FAIL;
            }

            using (var process = Process.Start(new ProcessStartInfo("sleep", "10") { UseShellExecute = false }))
            {
                processId = process.Id;
            }

            return 0;
        }
    }
}

using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Telerik.JustTrace.CommandServer.Interop;

namespace Telerik.JustTrace.CommandServer
{
    internal static class Program
    {
        /// <summary>
        /// Set when the command server closes (a Close command or the profilee's exit).
        /// </summary>
        internal const string AutoResetEventKey = "Telerik.JustTrace.CommandServer.AutoResetEventKey";

        /// <summary>
        /// "-Embedding": started by COM for a profiler, serves WCFCommandServer until it closes.
        /// "/RegServer", "/UnregServer": writes or removes the command server's COM registration.
        /// Store mode, "{appUserModelId} {sessionId} {controllerSvcEndPoint} {profilerGuid} {shouldWait}":
        /// launches the app, then relays its profiler's commands until it closes.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            var closed = new AutoResetEvent(false);
            AppDomain.CurrentDomain.SetData(AutoResetEventKey, closed);

            if (args.Length == 1 && (args[0] == "-Embedding" || args[0] == "/Embedding"))
            {
                var registration = new RegistrationServices();
                int cookie = registration.RegisterTypeForComClients(typeof(WCFCommandServer), RegistrationClassContext.LocalServer,
                    RegistrationConnectionType.MultipleUse);
                closed.WaitOne();
                registration.UnregisterTypeForComClients(cookie);
            }
            else if (args.Length == 1 && (args[0] == "-RegServer" || args[0] == "/RegServer"))
            {
                WCFCommandServer.RegisterFunction();
            }
            else if (args.Length == 1 && (args[0] == "-UnregServer" || args[0] == "/UnregServer"))
            {
                WCFCommandServer.UnregisterFunction();
            }
            else if (args.Length == 5)
            {
                var activator = (IApplicationActivationManager)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(ApplicationActivationManager.ApplicationActivationManagerClsid));
                var appMan = new ApplicationActivationManager(activator, args[0], new Guid(args[1]), args[2], new Guid(args[3]),
                    bool.Parse(args[4]));
                Application.Run(new LaunchingForm(appMan));
                if (appMan.Success)
                {
                    var server = new WCFCommandServer(appMan);
                    closed.WaitOne();
                    GC.KeepAlive(server);
                }
            }
        }
    }
}

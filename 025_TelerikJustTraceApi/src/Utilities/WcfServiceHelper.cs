using System;
using System.ServiceModel;
using System.Threading;
using Telerik.JustTrace.Api.Session.Controller;

namespace Telerik.JustTrace.Api.Utilities
{
    public static class WcfServiceHelper
    {
        /// <summary>
        /// Synchronously starts a service host for the given singleton instance, listening on the given uri.
        /// </summary>
        /// <returns>The opened service host</returns>
        public static ServiceHost StartService(Type serviceContract, object singletonInstance, Uri serviceUri)
        {
            Exception connectionError = null;
            ServiceHost svcHost = null;

            // The host is created and opened on a new thread that has no SynchronizationContext,
            // so the host does not pick up the caller's context.
            var thread = new Thread(() =>
            {
                try
                {

                    // The service is configured in code instead of app.config,
                    // because hosting an WCF net.Pipe instance without an
                    // app.config or a custom ServiceHostFactory is not possible
                    // See remarks for WCF,NET Framework 3.5 at http://msdn.microsoft.com/en-us/library/system.servicemodel.servicehost.aspx

                    svcHost = new ServiceHost(singletonInstance);

                    // http://msdn.microsoft.com/en-us/library/ms731835.aspx
                    var netNamedPipeBinding = BindingFactory.CreateBinding();

                    svcHost.AddServiceEndpoint(serviceContract, netNamedPipeBinding, serviceUri);
                    // Open the ServiceHost to start listening for messages. 
                    svcHost.Open();
                }
                catch (Exception e)
                {
                    // Store the exception, in order to restore it later
                    connectionError = e;
                }

            }) { Name = "WCF controller service thread", IsBackground = true };
            thread.Start();
            // Join makes the call synchronous. A failure on the thread is rethrown here, on the
            // caller's thread.
            thread.Join();
            if (connectionError != null) throw connectionError;
            // Reached only when Open succeeded, so the returned host is already listening.
            return svcHost;
        }
    }
}

namespace Telerik.JustTrace.Api.Session.Controller
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// The binding every controller, client and service host here uses. Normally a plain
    /// NetNamedPipeBinding; the PIPE_BINDING_TYPE environment variable may name (assembly-qualified)
    /// a NetNamedPipeBinding subclass to create instead, for hosts whose WCF has no working
    /// named-pipe transport.
    /// </summary>
    public static class BindingFactory
    {
        public const string BindingTypeVariable = "PIPE_BINDING_TYPE";

        public static NetNamedPipeBinding CreateBinding()
        {
            string typeName = Environment.GetEnvironmentVariable(BindingTypeVariable);
            if (string.IsNullOrEmpty(typeName))
            {
                return new NetNamedPipeBinding();
            }

            Type type = Type.GetType(typeName, true);
            if (!typeof(NetNamedPipeBinding).IsAssignableFrom(type))
            {
                throw new InvalidOperationException(string.Format("{0} names '{1}', which is not a NetNamedPipeBinding.", BindingTypeVariable, typeName));
            }
            return (NetNamedPipeBinding)Activator.CreateInstance(type);
        }
    }
}

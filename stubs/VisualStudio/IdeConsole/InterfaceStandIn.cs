// Stand-in for the IDE (Visual Studio): answers the members of an IDE interface that the
// extension calls, from handlers the console gives; any other member throws NotSupportedException.
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace IdeConsole
{
    public class InterfaceStandIn : RealProxy
    {
        private readonly Dictionary<string, Func<object[], object>> members;

        private InterfaceStandIn(Type type, Dictionary<string, Func<object[], object>> members)
            : base(type)
        {
            this.members = members;
        }

        /// <summary>An object of the interface whose members, by name (get_X, set_X, M), run the handlers.</summary>
        public static T Create<T>(Dictionary<string, Func<object[], object>> members) where T : class
        {
            return (T)new InterfaceStandIn(typeof(T), members).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            Func<object[], object> member;
            if (call.MethodName == "GetHashCode")
            {
                return new ReturnMessage(this.GetHashCode(), null, 0, call.LogicalCallContext, call);
            }

            if (call.MethodName == "Equals")
            {
                return new ReturnMessage(ReferenceEquals(this.GetTransparentProxy(), call.Args[0]), null, 0, call.LogicalCallContext, call);
            }

            if (!this.members.TryGetValue(call.MethodName, out member))
            {
                return new ReturnMessage(new NotSupportedException(this.GetProxiedType().Name + "." + call.MethodName + " is not played by the console IDE."), call);
            }

            try
            {
                return new ReturnMessage(member(call.Args), null, 0, call.LogicalCallContext, call);
            }
            catch (Exception exception)
            {
                return new ReturnMessage(exception, call);
            }
        }
    }
}

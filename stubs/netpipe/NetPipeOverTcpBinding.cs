// STAND-IN: the named-pipe WCF transport (net.pipe), which Mono does not have. It carries
// net.pipe addresses over loopback TCP: a listener maps its address to a free local port and writes
// the port to {temp}/netpipe-map/, a client looks the port up there. Chosen with the setting
// PIPE_BINDING_TYPE="NetPipeStandIn.NetPipeOverTcpBinding, NetPipeStandIn" (unset on Windows).
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace NetPipeStandIn
{
    public class NetPipeOverTcpBinding : NetNamedPipeBinding
    {
        public override BindingElementCollection CreateBindingElements()
        {
            return new BindingElementCollection { new PipeOverTcpTransportElement() };
        }
    }
}

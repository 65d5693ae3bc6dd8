// STAND-IN (see NetPipeOverTcpBinding.cs): the transport element with the net.pipe scheme that
// builds its factory and listener from a TCP binding on loopback.
using System;
using System.ServiceModel.Channels;

namespace NetPipeStandIn
{
    public class PipeOverTcpTransportElement : TransportBindingElement
    {
        /// <summary>
        /// Every channel is built from this one static TCP binding with its default settings, so
        /// the message size limits and other settings given to this element or its binding are not
        /// applied, as they would be by a named-pipe transport.
        /// </summary>
        private static readonly Binding Inner = new CustomBinding(new BinaryMessageEncodingBindingElement(), new TcpTransportBindingElement());

        public PipeOverTcpTransportElement()
        {
        }

        private PipeOverTcpTransportElement(PipeOverTcpTransportElement other)
            : base(other)
        {
        }

        public override string Scheme
        {
            get { return "net.pipe"; }
        }

        public override BindingElement Clone()
        {
            return new PipeOverTcpTransportElement(this);
        }

        public override T GetProperty<T>(BindingContext context)
        {
            return Inner.GetProperty<T>(context.BindingParameters) ?? base.GetProperty<T>(context);
        }

        public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            return Inner.CanBuildChannelFactory<TChannel>(context.BindingParameters);
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            return Inner.CanBuildChannelListener<TChannel>(context.BindingParameters);
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            return new PipeOverTcpChannelFactory<TChannel>(Inner.BuildChannelFactory<TChannel>(context.BindingParameters), context.Binding);
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            var baseAddress = context.ListenUriBaseAddress;
            var address = context.ListenUriRelativeAddress;
            var listenUri = string.IsNullOrEmpty(address) ? baseAddress : new Uri(EnsureTrailingSlash(baseAddress), address);
            var tcpUri = PortMap.Register(listenUri);
            var listener = Inner.BuildChannelListener<TChannel>(tcpUri, context.BindingParameters);
            listener.Closed += (s, e) => PortMap.Release(listenUri);
            listener.Faulted += (s, e) => PortMap.Release(listenUri);
            return listener;
        }

        private static Uri EnsureTrailingSlash(Uri uri)
        {
            var s = uri.ToString();
            return s.EndsWith("/") ? uri : new Uri(s + "/");
        }
    }
}

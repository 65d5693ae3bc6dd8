// STAND-IN (see NetPipeOverTcpBinding.cs): client side. Channels keep the net.pipe address as
// their destination (the service matches it) and are sent to the listener's loopback port.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace NetPipeStandIn
{
    internal class PipeOverTcpChannelFactory<TChannel> : ChannelFactoryBase<TChannel>
    {
        private readonly IChannelFactory<TChannel> inner;

        public PipeOverTcpChannelFactory(IChannelFactory<TChannel> inner, IDefaultCommunicationTimeouts timeouts)
            : base(timeouts)
        {
            this.inner = inner;
        }

        public override T GetProperty<T>()
        {
            return this.inner.GetProperty<T>() ?? base.GetProperty<T>();
        }

        protected override TChannel OnCreateChannel(EndpointAddress address, Uri via)
        {
            // The port is looked up when the channel is created, so a net.pipe address with no map
            // file already throws EndpointNotFoundException here, whereas a named-pipe channel
            // only fails when it opens.
            return this.inner.CreateChannel(address, PortMap.Resolve(via));
        }

        protected override void OnOpen(TimeSpan timeout)
        {
            this.inner.Open(timeout);
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return this.inner.BeginOpen(timeout, callback, state);
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
            this.inner.EndOpen(result);
        }

        protected override void OnClose(TimeSpan timeout)
        {
            base.OnClose(timeout);
            this.inner.Close(timeout);
        }

        protected override void OnAbort()
        {
            base.OnAbort();
            this.inner.Abort();
        }
    }
}

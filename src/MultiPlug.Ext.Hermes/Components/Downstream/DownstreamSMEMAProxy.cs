using System;
using MultiPlug.Base.Exchange;

namespace MultiPlug.Ext.Hermes.Components.Downstream
{
    // The SMEMA Failed Board Available signal, handed on to the DownstreamSMEMAStateMachine.
    public class DownstreamSMEMAProxy : EventConsumer
    {
        public event EventHandler<Payload> OnEventProxy;

        private Payload m_Cache;

        public override void OnEvent(Payload thePayload)
        {
            m_Cache = thePayload;
            OnEventProxy?.Invoke(this, thePayload);
        }

        public Payload Cache()
        {
            return m_Cache;
        }
    }
}

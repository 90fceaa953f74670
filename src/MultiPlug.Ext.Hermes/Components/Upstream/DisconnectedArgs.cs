/*
 * Event data for a disconnection: the Hermes state at that moment and a reason text, both set once
 * when constructed.
 */
using System;
using MultiPlug.Ext.Hermes.Models.HermesStandard;

namespace MultiPlug.Ext.Hermes.Components.Upstream
{
    public class DisconnectedArgs : EventArgs
    {
        public EState State { get; private set; }
        public string Reason { get; private set; }

        public DisconnectedArgs(EState theState, string theReason)
        {
            State = theState;
            Reason = theReason;
        }
    }
}

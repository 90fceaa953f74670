/*
 * Event data for a state change: the new Hermes state paired with an untyped data object, both
 * fixed when constructed.
 */
using System;
using MultiPlug.Ext.Hermes.Models.HermesStandard;

namespace MultiPlug.Ext.Hermes.Components.Upstream
{
    public class StateChangeArgs : EventArgs
    {
        public EState State { get; private set; }
        public object Data { get; private set; }

        public StateChangeArgs(EState theState, object theData)
        {
            State = theState;
            Data = theData;
        }
    }
}

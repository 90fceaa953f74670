/*
 * Exchange event source that forwards whatever payload FireEvent is given to its Update
 * subscribers.
 */
using System;
using MultiPlug.Base.Exchange;

namespace MultiPlug.Ext.Hermes.Components.Utils
{
    public class EventCreator : EventableBase
    {
        public override event MPEventHandler Update;

        /// <summary>
        /// True when at least one handler is attached to Update.
        /// </summary>
        public bool Subscribers
        {
            get { return Update != null; }
        }

        public void FireEvent(Payload e)
        {
            Update?.Invoke(e);
        }

        public override Payload CachedValue()
        {
            throw new NotImplementedException();
        }
    }
}

namespace MultiPlug.Ext.Hermes.Components
{
    // What the protocol state machines send their messages through.
    public interface ISeriliser
    {
        /// <summary>
        /// Takes any message object; the state machines call it only once their state allows the
        /// send.
        /// </summary>
        void Signal(object theMessageToSend);
    }
}

using System;
using MultiPlug.Ext.Hermes.Models.HermesStandard;

namespace MultiPlug.Ext.Hermes.Components
{
    // The state of one IPC-HERMES-9852 link, and the messages that this side sends on it.
    public abstract class HermesStateMachine
    {
        // The state that a message of this side's own has moved the link to.
        public event EventHandler<EState> StateChange;

        /// <summary>
        /// Every message this side sends goes through this serialiser. Nothing in this class
        /// replaces it after construction.
        /// </summary>
        private readonly ISeriliser m_Serialiser;

        protected HermesStateMachine(ISeriliser theSerialiser)
        {
            m_Serialiser = theSerialiser;
        }

        public EState State { get; protected set; } = EState.eNOT_CONNECTED;

        protected bool IsConnected
        {
            // Both eNOT_CONNECTED and eDISCONNECTED count as not connected; every other state lets
            // a plain send through.
            get { return State != EState.eNOT_CONNECTED && State != EState.eDISCONNECTED; }
        }

        public void Signal(CheckAliveData theCheckAlive)
        {
            Send(theCheckAlive);
        }

        public void Signal(NotificationData theNotification)
        {
            Send(theNotification);
        }

        // theFromTo holds pairs of states: the first pair whose first state is the current one moves to its second.
        protected bool Move(params EState[] theFromTo)
        {
            // Pairs are read two at a time, so the list must have an even length. If an unpaired
            // last state matched, reading i + 1 would run past the end.
            for (int i = 0; i < theFromTo.Length; i += 2)
            {
                if (State == theFromTo[i])
                {
                    State = theFromTo[i + 1];
                    return true;
                }
            }

            return false;
        }

        // Sends the message where the state allows it: with moves, where one of them matches; without, on any connected link.
        protected void Send(object theMessage, params EState[] theFromTo)
        {
            if (theFromTo.Length == 0)
            {
                if (IsConnected)
                {
                    m_Serialiser.Signal(theMessage);
                }
            }
            else if (Move(theFromTo))
            {
                m_Serialiser.Signal(theMessage);
                // Raised only after the message has been handed to the serialiser, and only for
                // sends with moves. Plain sends never raise it.
                StateChange?.Invoke(this, State);
            }
        }
    }
}

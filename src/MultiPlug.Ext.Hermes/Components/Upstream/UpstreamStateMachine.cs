/*
 * Keeps the Hermes state of the link to the upstream machine and checks each message against it in
 * both directions. A received message comes in through On and passes Expect, which moves the state
 * by its from-to pairs or, when none matches, sets eDISCONNECTED and raises UnexpectedPeerEvent. A
 * message to send goes out through Signal and the base Send, which drops it silently when no pair
 * matches. Within this class, only OnSocketConnected brings the link back from eDISCONNECTED.
 */
using System;
using MultiPlug.Ext.Hermes.Models.HermesStandard;

namespace MultiPlug.Ext.Hermes.Components.Upstream
{
    // The link to the upstream machine, on which this machine is the downstream one.
    public class UpstreamStateMachine : HermesStateMachine
    {
        public event EventHandler Connected;
        public event EventHandler<DisconnectedArgs> Disconnected;
        public event EventHandler<ServiceDescriptionData> StateNotAvailableNotReady;
        public event EventHandler<BoardAvailableData> StateBoardAvailable;
        public event EventHandler<BoardAvailableData> StateAvailableAndReady;
        public event EventHandler RevokeBoardAvailable;
        public event EventHandler<TransportFinishedData> TransportFinished;
        public event EventHandler<NotificationData> Notification;
        public event EventHandler<DisconnectedArgs> UnexpectedPeerEvent;

        public UpstreamStateMachine(ISeriliser theSerialiser) : base(theSerialiser)
        {
        }

        public void OnSocketConnected()
        {
            // Set from any state, so a new socket restarts the handshake; the next move is ours,
            // Signal(ServiceDescriptionData).
            State = EState.eSOCKET_CONNECTED;
            Connected?.Invoke(this, EventArgs.Empty);
        }

        public void OnSocketDisconnected()
        {
            // Read before the overwrite, so DisconnectedArgs reports the state the link was in.
            EState thePreviousState = State;
            State = EState.eDISCONNECTED;
            Disconnected?.Invoke(this, new DisconnectedArgs(thePreviousState, "Socket disconnected"));
        }

        public void On(ServiceDescriptionData theServiceDescription)
        {
            if (Expect(theServiceDescription, EState.eSERVICE_DESCRIPTION_DOWNSTREAM, EState.eNOT_AVAILABLE_NOT_READY))
            {
                StateNotAvailableNotReady?.Invoke(this, theServiceDescription);
            }
        }

        public void On(BoardAvailableData theBoardAvailable)
        {
            // Move stops at the first pair that matches, and the state it lands in picks the
            // event. From eNOT_AVAILABLE_NOT_READY it lands in eBOARD_AVAILABLE and
            // StateBoardAvailable fires; from eMACHINE_READY it lands in eAVAILABLE_AND_READY and
            // StateAvailableAndReady fires.
            if (Expect(theBoardAvailable, EState.eNOT_AVAILABLE_NOT_READY, EState.eBOARD_AVAILABLE, EState.eMACHINE_READY, EState.eAVAILABLE_AND_READY))
            {
                if (State == EState.eAVAILABLE_AND_READY)
                {
                    StateAvailableAndReady?.Invoke(this, theBoardAvailable);
                }
                else
                {
                    StateBoardAvailable?.Invoke(this, theBoardAvailable);
                }
            }
        }

        public void On(RevokeBoardAvailableData theRevokeBoardAvailable)
        {
            if (Expect(theRevokeBoardAvailable, EState.eBOARD_AVAILABLE, EState.eNOT_AVAILABLE_NOT_READY, EState.eAVAILABLE_AND_READY, EState.eMACHINE_READY))
            {
                RevokeBoardAvailable?.Invoke(this, EventArgs.Empty);
            }
        }

        public void On(TransportFinishedData theTransportFinished)
        {
            // Accepted while transporting, which gives eTRANSPORT_FINISHED, or after our
            // StopTransport, when eTRANSPORT_STOPPED goes straight to eNOT_AVAILABLE_NOT_READY.
            if (Expect(theTransportFinished, EState.eTRANSPORTING, EState.eTRANSPORT_FINISHED, EState.eTRANSPORT_STOPPED, EState.eNOT_AVAILABLE_NOT_READY))
            {
                TransportFinished?.Invoke(this, theTransportFinished);
            }
        }

        public void On(NotificationData theNotification)
        {
            // Taken in any state, with no move and no Expect check, so it can never end the link.
            Notification?.Invoke(this, theNotification);
        }

        public void Signal(ServiceDescriptionData theServiceDescription)
        {
            // Our service description goes first and only from eSOCKET_CONNECTED; the peer's reply
            // is then expected in eSERVICE_DESCRIPTION_DOWNSTREAM.
            Send(theServiceDescription, EState.eSOCKET_CONNECTED, EState.eSERVICE_DESCRIPTION_DOWNSTREAM);
        }

        public void Signal(MachineReadyData theMachineReady)
        {
            Send(theMachineReady, EState.eNOT_AVAILABLE_NOT_READY, EState.eMACHINE_READY, EState.eBOARD_AVAILABLE, EState.eAVAILABLE_AND_READY);
        }

        public void Signal(RevokeMachineReadyData theRevokeMachineReady)
        {
            Send(theRevokeMachineReady, EState.eMACHINE_READY, EState.eNOT_AVAILABLE_NOT_READY, EState.eAVAILABLE_AND_READY, EState.eBOARD_AVAILABLE);
        }

        public void Signal(StartTransportData theStartTransport)
        {
            Send(theStartTransport, EState.eAVAILABLE_AND_READY, EState.eTRANSPORTING);
        }

        public void Signal(StopTransportData theStopTransport)
        {
            // From eTRANSPORTING this stops the transport early. From eTRANSPORT_FINISHED it
            // answers the peer's TransportFinished and ends the cycle in eNOT_AVAILABLE_NOT_READY.
            Send(theStopTransport, EState.eTRANSPORTING, EState.eTRANSPORT_STOPPED, EState.eTRANSPORT_FINISHED, EState.eNOT_AVAILABLE_NOT_READY);
        }


        // A message that the state does not allow ends the link until the socket connects again.
        private bool Expect(HermesData theMessage, params EState[] theFromTo)
        {
            EState thePreviousState = State;
            if (Move(theFromTo))
            {
                return true;
            }

            // Incoming moves raise no StateChange; the base raises it only for messages sent.
            // eDISCONNECTED makes IsConnected false, so Signal(CheckAliveData) and
            // Signal(NotificationData) stop sending. The reason reads, for example, "Unexpected
            // BoardAvailableData in eTRANSPORTING".
            State = EState.eDISCONNECTED;
            UnexpectedPeerEvent?.Invoke(this, new DisconnectedArgs(thePreviousState, "Unexpected " + theMessage.GetType().Name + " in " + thePreviousState));
            return false;
        }
    }
}

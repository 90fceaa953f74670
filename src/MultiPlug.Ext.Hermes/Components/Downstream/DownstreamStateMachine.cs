/*
 * Tracks this machine's Hermes session with the machine downstream of it, moving a shared State as
 * messages are received and sent. Messages arriving from the downstream machine go through the On
 * overloads, which may change State and then raise the matching event. Messages this machine sends
 * go through the Signal overloads, which hand the message and a list of states to the inherited
 * Send. OnSocketConnected comes first, and the downstream ServiceDescription then restarts the
 * session from any state.
 */
using System;
using MultiPlug.Ext.Hermes.Models.HermesStandard;

namespace MultiPlug.Ext.Hermes.Components.Downstream
{
    // The link to the downstream machine, on which this machine is the upstream one.
    public class DownstreamStateMachine : HermesStateMachine
    {
        /// <summary>
        /// Raised only after the incoming message has been accepted, so subscribers never see a
        /// message that Move turned down.
        /// </summary>
        public event EventHandler<ServiceDescriptionData> ServiceDescription;
        public event EventHandler<MachineReadyData> MachineReady;
        public event EventHandler<StartTransportData> StartTransport;
        public event EventHandler<StopTransportData> StopTransport;
        public event EventHandler<QueryBoardInfoData> QueryBoardInfo;

        public DownstreamStateMachine(ISeriliser theSerialiser) : base(theSerialiser)
        {
        }

        /// <summary>
        /// Sets the state directly rather than through Move, so a new socket resets the session
        /// whatever state the last one reached.
        /// </summary>
        public void OnSocketConnected()
        {
            State = EState.eSOCKET_CONNECTED;
        }

        // The downstream machine's ServiceDescription opens a new session, whatever the state.
        public void On(ServiceDescriptionData theServiceDescription)
        {
            State = EState.eSERVICE_DESCRIPTION_DOWNSTREAM;
            ServiceDescription?.Invoke(this, theServiceDescription);
        }

        public void On(MachineReadyData theMachineReady)
        {
            // The states are passed to the inherited Move, and MachineReady is raised only when
            // Move returns true.
            if (Move(EState.eNOT_AVAILABLE_NOT_READY, EState.eMACHINE_READY, EState.eBOARD_AVAILABLE, EState.eAVAILABLE_AND_READY))
            {
                MachineReady?.Invoke(this, theMachineReady);
            }
        }

        public void On(RevokeMachineReadyData theRevokeMachineReady)
        {
            // A revoke is not raised as an event, so subscribers learn of it only from the state
            // change.
            Move(EState.eMACHINE_READY, EState.eNOT_AVAILABLE_NOT_READY, EState.eAVAILABLE_AND_READY, EState.eBOARD_AVAILABLE);
        }

        public void On(StartTransportData theStartTransport)
        {
            // Only eAVAILABLE_AND_READY is listed, so StartTransport is raised only once both the
            // board and the downstream machine have been announced.
            if (Move(EState.eAVAILABLE_AND_READY, EState.eTRANSPORTING))
            {
                StartTransport?.Invoke(this, theStartTransport);
            }
        }

        public void On(StopTransportData theStopTransport)
        {
            if (Move(EState.eTRANSPORTING, EState.eTRANSPORT_STOPPED, EState.eTRANSPORT_FINISHED, EState.eNOT_AVAILABLE_NOT_READY))
            {
                StopTransport?.Invoke(this, theStopTransport);
            }
        }

        public void On(QueryBoardInfoData theQueryBoardInfo)
        {
            // Checked against the connection and not against a transport state, so board queries
            // can be answered at any point of the session.
            if (IsConnected)
            {
                QueryBoardInfo?.Invoke(this, theQueryBoardInfo);
            }
        }

        // A Notification moves no state.
        public void On(NotificationData theNotification)
        {
        }

        public void Signal(ServiceDescriptionData theServiceDescription)
        {
            // Sending our ServiceDescription is the step listed from
            // eSERVICE_DESCRIPTION_DOWNSTREAM to eNOT_AVAILABLE_NOT_READY, so the downstream
            // description has to arrive first.
            Send(theServiceDescription, EState.eSERVICE_DESCRIPTION_DOWNSTREAM, EState.eNOT_AVAILABLE_NOT_READY);
        }

        public void Signal(BoardAvailableData theBoardAvailable)
        {
            Send(theBoardAvailable, EState.eNOT_AVAILABLE_NOT_READY, EState.eBOARD_AVAILABLE, EState.eMACHINE_READY, EState.eAVAILABLE_AND_READY);
        }

        public void Signal(RevokeBoardAvailableData theRevokeBoardAvailable)
        {
            Send(theRevokeBoardAvailable, EState.eBOARD_AVAILABLE, EState.eNOT_AVAILABLE_NOT_READY, EState.eAVAILABLE_AND_READY, EState.eMACHINE_READY);
        }

        public void Signal(TransportFinishedData theTransportFinished)
        {
            Send(theTransportFinished, EState.eTRANSPORTING, EState.eTRANSPORT_FINISHED, EState.eTRANSPORT_STOPPED, EState.eNOT_AVAILABLE_NOT_READY);
        }

        public void Signal(SendBoardInfoData theSendBoardInfo)
        {
            // No states are given, so sending board info is not tied to any state.
            Send(theSendBoardInfo);
        }
    }
}

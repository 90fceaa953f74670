/*
 * Bridges SMEMA-style board signals on the exchange to a Hermes downstream conversation. Good and
 * failed board-available payloads arrive through two subscriptions and reach a
 * DownstreamSMEMAStateMachine. That machine's events become Hermes messages sent through a
 * DownstreamStateMachine. Deserialised Hermes messages go the other way: they are forwarded to the
 * DownstreamStateMachine, whose events drive the SMEMA machine and raise the machine-ready SMEMA
 * event with value 1 when transport starts and 0 when it finishes. A shared ObservedBoardQueue
 * holds the boards queued through QueueBoard; each change rebuilds a BoardInfo snapshot for the UI
 * and makes the SMEMA machine check again whether a board can be offered.
 */
using System;
using System.Linq;

using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Components.Utils;
using MultiPlug.Ext.Hermes.Models.Components;
using MultiPlug.Ext.Hermes.Models.HermesStandard;


namespace MultiPlug.Ext.Hermes.Components.Downstream
{

    /// <summary>
    /// Holds the live state and handlers of one downstream adaptor, while its configurable
    /// properties are inherited and refreshed through UpdateProperties.
    /// </summary>
    public class DownstreamComponent : DownstreamProperties
    {
        public event EventHandler EventsUpdated;
        public event EventHandler SubscriptionsUpdated;
        /// <summary>
        /// Raised when the queue snapshot, the peer's service description or the last transported
        /// board changes.
        /// </summary>
        public event EventHandler UpdateUI;
        /// <summary>
        /// Carries a board the SMEMA side detected while nothing was queued, or null when the board
        /// signal drops while the queue is empty.
        /// </summary>
        public event EventHandler<BoardAvailableData> NotificationUI;

        /// <summary>
        /// The last board whose transport finished; it is null until the first transport finishes
        /// and is used to answer QueryBoardInfo.
        /// </summary>
        public BoardAvailableData TransportedBoard { get; private set; }

        private DownstreamSMEMAStateMachine m_SMEMAStateMachine;

        /// <summary>
        /// Receives the failed-board subscription's payloads and passes them to the SMEMA machine,
        /// which also reads its cache on the first MachineReady.
        /// </summary>
        private DownstreamSMEMAProxy m_SMEMAFailedBoardProxy;

        private DownstreamStateMachine m_DownstreamStateMachine;

        private ObservedBoardQueue m_BoardQueue;

        /// <summary>
        /// Set by Start; until then, disabling the component sends no notification to the peer.
        /// </summary>
        private bool m_Started;

        public DownstreamComponent(ServiceDescription theServiceDescription, ISeriliser theSerialiserComponent)
        {
            // The queue is created before the SMEMA machine because that machine's constructor
            // subscribes to it and later peeks and dequeues from it.
            m_BoardQueue = new ObservedBoardQueue();
            m_BoardQueue.Changed += OnBoardQueue_Changed;

            m_SMEMAFailedBoardProxy = new DownstreamSMEMAProxy();
            m_SMEMAStateMachine = new DownstreamSMEMAStateMachine(m_SMEMAFailedBoardProxy, m_BoardQueue);

            m_ServiceDescription = theServiceDescription;

            // m_EventableHelperSMEMAMachineReady is a field initializer, so it already exists here
            // even though it is declared below the constructor.
            SMEMAMachineReadyEvent = new Event
            {
                Guid = Guid.NewGuid().ToString(),
                Id = "SMEMAMachineReadyEvent",
                Description = "Machine Ready",
                Object = m_EventableHelperSMEMAMachineReady
            };

            // This subscription delivers payloads straight to the SMEMA machine's OnEvent, and the
            // failed-board one goes through the proxy instead.
            SMEMABoardAvailableSubscription = new Subscription
            {
                Guid = Guid.NewGuid().ToString(),
                Id = "SMEMA-Mimic-Downstream-Board-Available",
                EventConsumer = m_SMEMAStateMachine
            };

            SMEMAFailedBoardAvailableSubscription = new Subscription
            {
                Guid = Guid.NewGuid().ToString(),
                Id = "SMEMA-Mimic-Downstream-Failed-Board-Available",
                EventConsumer = m_SMEMAFailedBoardProxy
            };

            m_DownstreamStateMachine = new DownstreamStateMachine(theSerialiserComponent);

            m_DownstreamStateMachine.ServiceDescription += DownstreamStateMachine_ServiceDescription;
            m_DownstreamStateMachine.MachineReady += DownstreamStateMachine_MachineReady;
            m_DownstreamStateMachine.StartTransport += DownstreamStateMachine_StartTransport;
            m_DownstreamStateMachine.StopTransport += DownstreamStateMachine_StopTransport;
            m_DownstreamStateMachine.QueryBoardInfo += DownstreamStateMachine_QueryBoardInfo;
            
            m_SMEMAStateMachine.BoardAvailable += SMEMAStateMachine_BoardAvailable;
            m_SMEMAStateMachine.FailedBoardAvailable += SMEMAStateMachine_FailedBoardAvailable;
            m_SMEMAStateMachine.BoardDetected += SMEMAStateMachine_BoardDetected;
            m_SMEMAStateMachine.BoardNotAvailable += SMEMAStateMachine_BoardNotAvailable;
            m_SMEMAStateMachine.TransportFinished += SMEMAStateMachine_TransportFinished;

            // Called only after every handler is attached, so any event it raises in response
            // already reaches this component.
            m_DownstreamStateMachine.OnSocketConnected();
        }

        /// <summary>
        /// Publishes the machine-ready signal: value 1 when transport starts and 0 when it
        /// finishes.
        /// </summary>
        private EventCreator m_EventableHelperSMEMAMachineReady = new EventCreator();


        /// <summary>
        /// Merges the new subscription and event settings into the current ones and copies a key
        /// only when the new key is non-null. After all merges it raises SubscriptionsUpdated and
        /// EventsUpdated at most once each, and only when a matching Merge reported true.
        /// </summary>
        public void UpdateProperties(DownstreamProperties theNewProperties)
        {
            bool subscriptionUpdate = false;
            bool eventUpdate = false;

            if (Subscription.Merge(SMEMABoardAvailableSubscription, theNewProperties.SMEMABoardAvailableSubscription))
            {
                subscriptionUpdate = true;
            }

            if (theNewProperties?.SMEMABoardAvailableSubscriptionKey != null)
            {
                SMEMABoardAvailableSubscriptionKey = theNewProperties.SMEMABoardAvailableSubscriptionKey;
            }

            if (Subscription.Merge(SMEMAFailedBoardAvailableSubscription, theNewProperties.SMEMAFailedBoardAvailableSubscription))
            {
                subscriptionUpdate = true;
            }

            if (theNewProperties?.SMEMAFailedBoardAvailableSubscriptionKey != null)
            {
                SMEMAFailedBoardAvailableSubscriptionKey = theNewProperties.SMEMAFailedBoardAvailableSubscriptionKey;
            }

            if (Event.Merge(SMEMAMachineReadyEvent, theNewProperties.SMEMAMachineReadyEvent))
            {
                eventUpdate = true;
            }

            if (theNewProperties?.SMEMAMachineReadyEventKey != null)
            {
                SMEMAMachineReadyEventKey = theNewProperties.SMEMAMachineReadyEventKey;
            }

            if(subscriptionUpdate)
                SubscriptionsUpdated?.Invoke(this, EventArgs.Empty);

            if (eventUpdate)
                EventsUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The snapshot is rebuilt on each queue change and starts as an empty array rather than
        /// null.
        /// </summary>
        public BoardInfo[] BoardQueue { get; private set; } = new BoardInfo[] { };

        /// <summary>
        /// Does nothing when the value is unchanged. Disabling after Start sends the peer a
        /// notification; disabling before Start, or enabling, sends nothing.
        /// </summary>
        public void UpdateEnabled(bool isEnabled)
        {
            if (isEnabled != Enabled)
            {
                Enabled = isEnabled;

                if(m_Started && !Enabled)
                    m_DownstreamStateMachine.Signal(new NotificationData { Notification = new Notification { NotificationCode = 3, Severity = 4, Description = "SMEMA Hermes Adaptor has been disabled" } });
            }
        }

        public void Start()
        {
            m_Started = true;
        }

        public void QueueBoard(BoardAvailableData theBoard)
        {
            m_BoardQueue.Enqueue(theBoard);
        }

        public void RemoveBoard(string theGuid)
        {
            // The probe object carries only the Guid, and its other fields are left unset.
            m_BoardQueue.Remove(new BoardAvailableData { Guid = theGuid });
        }

        /// <summary>
        /// Each OnDeserialised handler drops its message while disabled and otherwise passes it to
        /// the Hermes state machine; CheckAlive is the only one answered in this class.
        /// </summary>
        internal void OnDeserialised_QueryBoardInfo(object sender, QueryBoardInfoData e)
        {
            if (!Enabled)
                return;

            m_DownstreamStateMachine.On(e);
        }

        internal void OnDeserialised_Notification(object sender, NotificationData e)
        {
            if (!Enabled)
                return;

            m_DownstreamStateMachine.On(e);
        }

        internal void OnDeserialised_StopTransport(object sender, StopTransportData e)
        {
            if (!Enabled)
                return;

            m_DownstreamStateMachine.On(e);
        }

        internal void OnDeserialised_StartTransport(object sender, StartTransportData e)
        {
            if (!Enabled)
                return;

            m_DownstreamStateMachine.On(e);
        }

        internal void OnDeserialised_MachineReady(object sender, MachineReadyData e)
        {
            if (!Enabled)
                return;

            m_DownstreamStateMachine.On(e);
        }

        internal void OnDeserialised_RevokeMachineReady(object sender, RevokeMachineReadyData e)
        {
            if (!Enabled)
                return;

            m_DownstreamStateMachine.On(e);
        }

        internal void OnDeserialised_ServiceDescription(object sender, ServiceDescriptionData e)
        {
            if (!Enabled)
                return;

            m_DownstreamStateMachine.On(e);
        }

        internal void OnDeserialised_CheckAlive(object sender, CheckAliveData e)
        {
            if (!Enabled)
                return;

            On(e.CheckAlive);
        }

        private void OnBoardQueue_Changed(object sender, BoardAvailableData[] e)
        {
            // Projects each queued board to its BoardId and Guid for the UI, keeping queue order.
            BoardQueue = e.Select(q => new BoardInfo { BoardId = q.BoardAvailable.BoardId, Guid = q.Guid } ).ToArray();
            UpdateUI?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only a Type 1 check is answered, with a Type 2 reply that echoes the Id; a null Id is
        /// sent back as an empty string, and other types are ignored.
        /// </summary>
        private void On(CheckAlive theCheckAlive)
        {
            if (theCheckAlive.Type == 1)
            {
                var aliveData = new CheckAliveData { CheckAlive = new CheckAlive { Type = 2, Id = theCheckAlive.Id != null ? theCheckAlive.Id : "" } };
                m_DownstreamStateMachine.Signal(aliveData);
            }
        }

        /// <summary>
        /// Stores the peer's service description, refreshes the UI, then answers with this side's
        /// own description.
        /// </summary>
        private void DownstreamStateMachine_ServiceDescription(object sender, ServiceDescriptionData e)
        {
            m_ServiceDescriptionDownstream = e.ServiceDescription;

            UpdateUI?.Invoke(this, EventArgs.Empty);

            var serviceData = new ServiceDescriptionData
            {
                ServiceDescription = m_ServiceDescription
            };

            m_DownstreamStateMachine.Signal(serviceData);
        }

        private void DownstreamStateMachine_MachineReady(object sender, MachineReadyData e)
        {
            // MachineReady, StartTransport and StopTransport from the peer are passed to the SMEMA
            // machine, which alone decides the transport state.
            m_SMEMAStateMachine.On(e);
        }

        private void DownstreamStateMachine_StartTransport(object sender, StartTransportData e)
        {
            m_SMEMAStateMachine.On(e);

            // Raised after the SMEMA machine has handled the start, whatever state it was in;
            // TransportFinished later lowers it to 0.
            m_EventableHelperSMEMAMachineReady.FireEvent(new Payload
            {
                Id = SMEMAMachineReadyEvent.Id,
                Pairs = new Pair[]
                {
                    new Pair{ Type = "value", Value = "1" }
                }
            });
        }

        private void DownstreamStateMachine_StopTransport(object sender, StopTransportData e)
        {
            m_SMEMAStateMachine.On(e);
        }

        /// <summary>
        /// Replies only when SendBoardInfo is among this side's own supported features; otherwise
        /// the query gets no answer. The last transported board is returned when its barcodes match
        /// the query case-insensitively in one of three ways: top and bottom both set and equal,
        /// only top set on both sides and equal, or only bottom set on both sides and equal.
        /// </summary>
        private void DownstreamStateMachine_QueryBoardInfo(object sender, QueryBoardInfoData e)
        {
            if (m_ServiceDescription.SupportedFeatures.SendBoardInfo)
            {
                if (TransportedBoard != null &&
                    !string.IsNullOrEmpty(e.QueryBoardInfo.TopBarcode) &&
                    !string.IsNullOrEmpty(e.QueryBoardInfo.BottomBarcode) &&
                    !string.IsNullOrEmpty(TransportedBoard.BoardAvailable.TopBarcode) &&
                    !string.IsNullOrEmpty(TransportedBoard.BoardAvailable.BottomBarcode) &&
                    TransportedBoard.BoardAvailable.TopBarcode.Equals(e.QueryBoardInfo.TopBarcode, StringComparison.OrdinalIgnoreCase) &&
                    TransportedBoard.BoardAvailable.BottomBarcode.Equals(e.QueryBoardInfo.BottomBarcode, StringComparison.OrdinalIgnoreCase))
                {
                    m_DownstreamStateMachine.Signal(new SendBoardInfoData { SendBoardInfo = TransportedBoard.BoardAvailable });
                }
                else if (TransportedBoard != null &&
                    string.IsNullOrEmpty(e.QueryBoardInfo.BottomBarcode) &&
                    string.IsNullOrEmpty(TransportedBoard.BoardAvailable.BottomBarcode) &&
                    !string.IsNullOrEmpty(e.QueryBoardInfo.TopBarcode) &&
                    !string.IsNullOrEmpty(TransportedBoard.BoardAvailable.TopBarcode) &&
                    TransportedBoard.BoardAvailable.TopBarcode.Equals(e.QueryBoardInfo.TopBarcode, StringComparison.OrdinalIgnoreCase))
                {
                    m_DownstreamStateMachine.Signal(new SendBoardInfoData { SendBoardInfo = TransportedBoard.BoardAvailable });
                }
                else if (TransportedBoard != null &&
                    string.IsNullOrEmpty(e.QueryBoardInfo.TopBarcode) &&
                    string.IsNullOrEmpty(TransportedBoard.BoardAvailable.TopBarcode) &&
                    !string.IsNullOrEmpty(e.QueryBoardInfo.BottomBarcode) &&
                    !string.IsNullOrEmpty(TransportedBoard.BoardAvailable.BottomBarcode) &&
                    TransportedBoard.BoardAvailable.BottomBarcode.Equals(e.QueryBoardInfo.BottomBarcode, StringComparison.OrdinalIgnoreCase))
                {
                    m_DownstreamStateMachine.Signal(new SendBoardInfoData { SendBoardInfo = TransportedBoard.BoardAvailable });
                }
                else
                {
                    // Fallback reply of Board.Empty carrying whichever query barcodes were
                    // non-empty; a query of A1 and B2 against a transported board with only A1
                    // ends here.
                    var aBoard = Board.Empty;
                    if (!string.IsNullOrEmpty(e.QueryBoardInfo.TopBarcode))
                        aBoard.TopBarcode = e.QueryBoardInfo.TopBarcode;
                    if (!string.IsNullOrEmpty(e.QueryBoardInfo.BottomBarcode))
                        aBoard.BottomBarcode = e.QueryBoardInfo.BottomBarcode;
                    m_DownstreamStateMachine.Signal(new SendBoardInfoData { SendBoardInfo = aBoard });
                }
            }
        }

        /// <summary>
        /// Good and failed announcements both go out as BoardAvailable messages, because the SMEMA
        /// machine has already set FailedBoard on a failed board.
        /// </summary>
        private void SMEMAStateMachine_FailedBoardAvailable(object sender, BoardAvailableData theBoardAvailable)
        {
            m_DownstreamStateMachine.Signal(theBoardAvailable);
        }

        private void SMEMAStateMachine_BoardAvailable(object sender, BoardAvailableData theBoardAvailable)
        {
            m_DownstreamStateMachine.Signal(theBoardAvailable);
        }

        /// <summary>
        /// Raised when the board signal drops before transport starts. With a board still queued,
        /// the peer is told the offer is revoked; with an empty queue, only the UI is notified,
        /// with null data.
        /// </summary>
        private void SMEMAStateMachine_BoardNotAvailable(object sender, EventArgs e)
        {
            if (m_BoardQueue.Peek() != null)
            {
                m_DownstreamStateMachine.Signal(new RevokeBoardAvailableData { RevokeBoardAvailable = new Models.HermesStandard.RevokeBoardAvailable() });
            }
            else
            {
                NotificationUI?.Invoke(this, null);
            }
        }

        /// <summary>
        /// A board signal with nothing queued is shown to the UI as a generated board, and nothing
        /// is sent to the peer.
        /// </summary>
        private void SMEMAStateMachine_BoardDetected(object sender, BoardAvailableData e)
        {
            NotificationUI?.Invoke(this, e);
        }

        /// <summary>
        /// Runs after the SMEMA machine has dequeued the board. It lowers the machine-ready signal
        /// to 0, reports TransportFinished with TransferState 3 for that BoardId, and keeps the
        /// board so later QueryBoardInfo requests can be answered from it.
        /// </summary>
        private void SMEMAStateMachine_TransportFinished(object sender, BoardAvailableData theBoard)
        {
            m_EventableHelperSMEMAMachineReady.FireEvent(new Payload
            {
                Id = SMEMAMachineReadyEvent.Id,
                Pairs = new Pair[]
                {
                    new Pair{ Type = "value", Value = "0" }
                }
            });

            m_DownstreamStateMachine.Signal(new TransportFinishedData
            {
                TransportFinished = new TransportFinished
                {
                    BoardId = theBoard.BoardAvailable.BoardId,
                    TransferState = 3
                }
            });

            TransportedBoard = theBoard;
            UpdateUI?.Invoke(this, EventArgs.Empty);
        }
    }
}

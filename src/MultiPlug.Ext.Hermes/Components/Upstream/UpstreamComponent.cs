/*
 * Connects a Hermes upstream link to SMEMA-style signals. Hermes messages pass through the
 * OnDeserialised_ handlers into the upstream state machine, but only while Enabled. That machine's
 * events set BoardAvailable, raise or lower one of two SMEMA output events (a "value" pair of "1"
 * or "0"), and feed the SMEMA state machine. The SMEMA machine's ready, not-ready and
 * transport-finished events become Hermes messages sent upstream. After each connect, a repeating
 * 12-second timer forces reconnects until the upstream service description arrives or the link
 * drops. Start must run before enable changes affect the connection.
 */
using System;
using MultiPlug.Ext.Hermes.Models.HermesStandard;
using MultiPlug.Base;
using System.Timers;

namespace MultiPlug.Ext.Hermes.Components.Upstream
{
    public class UpstreamComponent : Models.Components.UpstreamProperties
    {
        private UpstreamStateMachine m_UpstreamStateMachine;
        /// <summary>
        /// This machine is also the EventConsumer of the machine-ready subscription created in the
        /// constructor, so SMEMA input goes straight to it.
        /// </summary>
        private UpstreamSMEMAStateMachine m_SMEMAStateMachine = new UpstreamSMEMAStateMachine();

        public event EventHandler EventsUpdated;
        public event EventHandler SubscriptionsUpdated;
        public event EventHandler UpdateUI;
        public event EventHandler<BoardAvailableData> TransportFinished;

        /// <summary>
        /// These creators are the Object behind the two SMEMA events; calling FireEvent on them is
        /// what publishes the 1/0 payloads.
        /// </summary>
        Utils.EventCreator m_SMEMABoardAvailble = new Utils.EventCreator();
        Utils.EventCreator m_SMEMAFailedBoardAvailble = new Utils.EventCreator();
        private System.Timers.Timer m_ServiceDescriptionSentTimer = new System.Timers.Timer();
        /// <summary>
        /// Holds the board currently offered upstream. It is set by the board-available paths and
        /// cleared by revoke or by OnTransportFinished.
        /// </summary>
        public BoardAvailableData BoardAvailable { get; private set; }
        /// <summary>
        /// Records which of the two SMEMA outputs was last raised, so SMEMABoardNotAvailable lowers
        /// that same output.
        /// </summary>
        private bool m_TransportingFailedBoard;
        /// <summary>
        /// Set only by Start. Until then, UpdateEnabled changes the flag but leaves the connection
        /// alone.
        /// </summary>
        private bool m_Started = false;

        /// <summary>
        /// Builds the SMEMA subscription and the two SMEMA events, then wires every state-machine
        /// event to a handler. UnexpectedPeerEvent shares the Disconnected handler, so it clears
        /// the same state.
        /// </summary>
        public UpstreamComponent(ServiceDescription theServiceDescription, ISeriliser theSerialiserComponent)
        {
            ServiceDescription = theServiceDescription;
            m_UpstreamStateMachine = new UpstreamStateMachine(theSerialiserComponent);
            SMEMAMachineReadySubscription = new Base.Exchange.Subscription() { Guid = System.Guid.NewGuid().ToString(), Id = "SMEMA-Mimic-Upstream-Machine-Ready", EventConsumer = m_SMEMAStateMachine };
            SMEMABoardAvailableEvent = new Base.Exchange.Event() { Guid = System.Guid.NewGuid().ToString(), Id = "SMEMABoardAvailableEvent", Description = "Board Availble", Object = m_SMEMABoardAvailble };
            SMEMAFailedBoardAvailableEvent = new Base.Exchange.Event() { Guid = System.Guid.NewGuid().ToString(), Id = "SMEMAFailedBoardAvailableEvent", Description = "Failed Board Availble", Object = m_SMEMAFailedBoardAvailble };

            m_UpstreamStateMachine.Connected += OnUpstreamStateMachine_Connected;
            m_UpstreamStateMachine.Disconnected += OnUpstreamStateMachine_Disconnected;
            m_UpstreamStateMachine.StateChange += OnUpstreamStateMachine_StateChange;
            m_UpstreamStateMachine.StateNotAvailableNotReady += OnUpstreamStateMachine_NotAvailableNotReady;
            m_UpstreamStateMachine.StateBoardAvailable += OnUpstreamStateMachine_BoardAvailable;
            m_UpstreamStateMachine.RevokeBoardAvailable += OnUpstreamStateMachine_RevokeBoardAvailable;
            m_UpstreamStateMachine.StateAvailableAndReady += OnUpstreamStateMachine_AvailableAndReady;
            m_UpstreamStateMachine.TransportFinished += OnUpstreamStateMachine_TransportFinished;
            m_UpstreamStateMachine.Notification += OnUpstreamStateMachine_Notification;
            m_UpstreamStateMachine.UnexpectedPeerEvent += OnUpstreamStateMachine_Disconnected;

            m_SMEMAStateMachine.MachineReady += OnSMEMAStateMachine_MachineReady;
            m_SMEMAStateMachine.MachineNotReady += OnSMEMAStateMachine_MachineNotReady;
            m_SMEMAStateMachine.TransportFinished += OnSMEMAStateMachine_TransportFinished;
            
            // 12000 ms is 12 seconds. With AutoReset the timer keeps firing every 12 seconds until
            // one of the handlers stops it.
            m_ServiceDescriptionSentTimer.Interval = 12000;
            m_ServiceDescriptionSentTimer.Elapsed += OnServiceDescriptionSentTimer_Elapsed;
            m_ServiceDescriptionSentTimer.AutoReset = true;
        }

        /// <summary>
        /// Change flags are collected first, so each of SubscriptionsUpdated and EventsUpdated
        /// fires at most once, after all fields are applied.
        /// </summary>
        public void UpdateProperties(Models.Components.UpstreamProperties theNewProperties)
        {
            bool subUpdated = false;
            bool eventUpdated = false;

            if (Base.Exchange.Event.Merge(SMEMABoardAvailableEvent, theNewProperties.SMEMABoardAvailableEvent))
            {
                eventUpdated = true;
            }
            // A key is replaced only when the new one is non-null; a null key keeps the current
            // value.
            if (theNewProperties?.SMEMABoardAvailableEventKey != null)
            {
                SMEMABoardAvailableEventKey = theNewProperties.SMEMABoardAvailableEventKey;
            }

            if (Base.Exchange.Event.Merge(SMEMAFailedBoardAvailableEvent, theNewProperties.SMEMAFailedBoardAvailableEvent))
            {
                eventUpdated = true;
            }
            if (theNewProperties?.SMEMAFailedBoardAvailableEventKey != null)
            {
                SMEMAFailedBoardAvailableEventKey = theNewProperties.SMEMAFailedBoardAvailableEventKey;
            }

            if (Base.Exchange.Subscription.Merge(SMEMAMachineReadySubscription, theNewProperties.SMEMAMachineReadySubscription))
            {
                subUpdated = true;
            }

            if (theNewProperties?.SMEMAMachineReadySubscriptionKey != null)
            {
                SMEMAMachineReadySubscriptionKey = theNewProperties.SMEMAMachineReadySubscriptionKey;
            }

            // Negative delays are clamped to 0: -5 becomes 0 and 250 stays 250. The result is also
            // handed to the SMEMA machine as its transport-finished delay.
            SMEMAMachineNotReadyDelay = theNewProperties.SMEMAMachineNotReadyDelay > -1 ? theNewProperties.SMEMAMachineNotReadyDelay : 0;
            m_SMEMAStateMachine.TransportFinishedDelay = SMEMAMachineNotReadyDelay;


            if (subUpdated)
            {
                SubscriptionsUpdated?.Invoke(this, EventArgs.Empty);
            }

            if (eventUpdated)
            {
                EventsUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        public void UpdateEnabled(bool isEnabled)
        {
            // Repeating the current value does nothing, so the connection is touched only on a
            // real change.
            if(isEnabled != Enabled)
            {
                Enabled = isEnabled;

                if (m_Started)
                {
                    if (Enabled)
                    {
                        m_UpstreamStateMachine.OnSocketConnected();
                    }
                    else
                    {
                        // When disabling, the notification is signalled first and the socket
                        // disconnect follows.
                        m_UpstreamStateMachine.Signal(new NotificationData
                        {
                            Notification = new Notification
                            {
                                NotificationCode = 3,
                                Severity = 4,
                                Description = "SMEMA Hermes Adaptor has been disabled"
                            }
                        });

                        m_UpstreamStateMachine.OnSocketDisconnected();
                    }
                }
            }
        }

        public void Start()
        {
            m_Started = true;

            // A disabled component only records that it has started. A later UpdateEnabled(true)
            // then performs the connect.
            if (!Enabled)
            {
                return;
            }

            m_UpstreamStateMachine.OnSocketConnected();
        }

        public void OnDeserialised_Status(object sender, Base.Exchange.PayloadStatus e)
        {
            if (!Enabled)
            {
                return;
            }

            // Any status other than EventProviderDisconnected is treated as connected and triggers
            // OnSocketConnected.
            if (e == Base.Exchange.PayloadStatus.EventProviderDisconnected)
            {
                Console.WriteLine("OnDeserialised_Status() PayloadStatus.Disabled");
                m_UpstreamStateMachine.OnSocketDisconnected();
            }
            else
            {
                Console.WriteLine("OnDeserialised_Status() PayloadStatus.Enabled");
                m_UpstreamStateMachine.OnSocketConnected();
            }
        }

        /// <summary>
        /// Like the other deserialiser handlers, this one drops the message while disabled and
        /// otherwise forwards it to the upstream state machine.
        /// </summary>
        public void OnDeserialised_TransportFinished(object sender, TransportFinishedData e)
        {
            if (!Enabled)
            {
                return;
            }
            m_UpstreamStateMachine.On(e);
        }

        public void OnDeserialised_ServiceDescription(object sender, ServiceDescriptionData e)
        {
            if (!Enabled)
            {
                return;
            }
            m_UpstreamStateMachine.On(e);
        }


        public void OnDeserialised_Notification(object sender, NotificationData e)
        {
            if (!Enabled)
            {
                return;
            }
            m_UpstreamStateMachine.On(e);
        }


        public void OnDeserialised_CheckAlive(object sender, CheckAliveData e)
        {
            if (!Enabled)
            {
                return;
            }
            // Check-alive messages are answered here and are not passed to the state machine.
            On(e.CheckAlive);
        }

        public void OnDeserialised_BoardAvailable(object sender, BoardAvailableData e)
        {
            if (!Enabled)
            {
                return;
            }
            m_UpstreamStateMachine.On(e);
        }
        
        public void OnDeserialised_RevokeBoardAvailable(object sender, RevokeBoardAvailableData e)
        {
            if (!Enabled)
            {
                return;
            }
            m_UpstreamStateMachine.On(e);
        }

        private void On(CheckAlive theCheckAlive)
        {
            // Only a Type 1 check is answered, with a Type 2 reply carrying the same Id. A null Id
            // is sent as "", and any other type is ignored.
            if(theCheckAlive.Type == 1)
            {
                m_UpstreamStateMachine.Signal(new CheckAliveData
                {
                    CheckAlive = new CheckAlive
                    {
                        Type = 2,
                        Id = theCheckAlive.Id != null ? theCheckAlive.Id : ""
                    }
                });
            }
        }

        private void OnUpstreamStateMachine_Connected(object sender, EventArgs e)
        {
            Console.WriteLine("UpstreamStateMachine_Connected()");
            // The timer starts before the service description is sent. If no reply stops it within
            // 12 seconds, the elapsed handler reconnects.
            m_ServiceDescriptionSentTimer.Start();
            m_UpstreamStateMachine.Signal(new ServiceDescriptionData { ServiceDescription = ServiceDescription });
        }

        private void OnServiceDescriptionSentTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Console.WriteLine("OnServiceDescriptionSentTimer_Elapsed()");
            // Disconnecting and then connecting again restarts the exchange, which sends a fresh
            // service description.
            m_UpstreamStateMachine.OnSocketDisconnected();
            m_UpstreamStateMachine.OnSocketConnected();
        }
        
        private void OnUpstreamStateMachine_Disconnected(object sender, EventArgs e)
        {
            // Stopping the timer and clearing ServiceDescriptionUpstream blocks MachineReady and
            // StopTransport signals until a new handshake completes. BoardAvailable is not cleared
            // here.
            m_ServiceDescriptionSentTimer.Stop();
            ServiceDescriptionUpstream = null;
            SMEMABoardNotAvailable();
            UpdateUI?.Invoke(this, EventArgs.Empty);
        }

        private void OnUpstreamStateMachine_StateChange(object sender, EState theState)
        {
            // On entering AvailableAndReady with a stored board, the SMEMA machine decides whether
            // transport may start. When it returns true, StartTransport is sent with the fixed
            // speed "50".
            if(theState == EState.eAVAILABLE_AND_READY)
            {
                if(BoardAvailable != null)
                {
                    if(m_SMEMAStateMachine.On(BoardAvailable))
                    {
                        m_UpstreamStateMachine.Signal(new StartTransportData
                        {
                            StartTransport = new StartTransport
                            {
                                BoardId = BoardAvailable.BoardAvailable.BoardId,
                                ConveyorSpeed = "50"
                            }
                        });
                    }
                }
            }
        }

        private void OnUpstreamStateMachine_NotAvailableNotReady(object sender, ServiceDescriptionData theServiceDescription)
        {
            Console.WriteLine("OnUpstreamStateMachine_NotAvailableNotReady");
            // The upstream service description has arrived, so the reconnect timer is stopped and
            // the description is stored before the SMEMA machine sees it.
            m_ServiceDescriptionSentTimer.Stop();
            ServiceDescriptionUpstream = theServiceDescription.ServiceDescription;
            UpdateUI?.Invoke(this, EventArgs.Empty);
            m_SMEMAStateMachine.On(theServiceDescription);
        }

        private void OnUpstreamStateMachine_AvailableAndReady(object sender, BoardAvailableData theBoardAvailableData)
        {
            Console.WriteLine("OnUpstreamStateMachine_AvailableAndReady");
            // The SMEMA output is raised before the board is stored. The start-transport check
            // then follows the same rule as the state-change handler.
            SMEMABoardAvailable(theBoardAvailableData);
            BoardAvailable = theBoardAvailableData;
            UpdateUI?.Invoke(this, EventArgs.Empty);

            if (m_SMEMAStateMachine.On(theBoardAvailableData))
            {
                m_UpstreamStateMachine.Signal(new StartTransportData
                {
                    StartTransport = new StartTransport
                    {
                        BoardId = theBoardAvailableData.BoardAvailable.BoardId,
                        ConveyorSpeed = "50"
                    }
                });
            }
        }

        private void SMEMABoardAvailable(BoardAvailableData theBoardAvailable)
        {
            Console.WriteLine("SMEMABoardAvailble(BoardAvailableData theBoardAvailable)");
            // A FailedBoard value of 2 selects the failed-board output; any other value, such as 0
            // or 1, selects the normal output.
            if (theBoardAvailable.BoardAvailable.FailedBoard == 2)//Board is a failedBoard 
            {
                // The flag is set alongside the event so that the later "0" payload goes to the
                // same output that received the "1".
                m_TransportingFailedBoard = true;
                m_SMEMAFailedBoardAvailble.FireEvent(new Base.Exchange.Payload
                {
                    Id = SMEMAFailedBoardAvailableEvent.Id,
                    Pairs = new Base.Exchange.Pair[] {
                            new Base.Exchange.Pair
                            {
                                Type = "value",
                                Value = "1"
                            }
                    }
                });
            }
            else
            {
                m_TransportingFailedBoard = false;
                m_SMEMABoardAvailble.FireEvent(new Base.Exchange.Payload
                {
                    Id = SMEMABoardAvailableEvent.Id,
                    Pairs = new Base.Exchange.Pair[] {
                            new Base.Exchange.Pair
                            {
                                Type = "value",
                                Value = "1"
                            }
                    }
                });
            }
        }

        private void SMEMABoardNotAvailable()
        {
            Console.WriteLine("SMEMABoardNotAvailable()");

            // Lowers whichever output was last raised. If no board was ever raised, the flag is
            // false, so the normal output is lowered.
            if (m_TransportingFailedBoard)
            {
                m_SMEMAFailedBoardAvailble.FireEvent(new Base.Exchange.Payload
                {
                    Id = SMEMAFailedBoardAvailableEvent.Id,
                    Pairs = new Base.Exchange.Pair[] {
                            new Base.Exchange.Pair
                            {
                                Type = "value",
                                Value = "0"
                            }
                    }
                });
            }
            else {
                m_SMEMABoardAvailble.FireEvent(new Base.Exchange.Payload
                {
                    Id = SMEMABoardAvailableEvent.Id,
                    Pairs = new Base.Exchange.Pair[] {
                            new Base.Exchange.Pair
                            {
                                Type = "value",
                                Value = "0"
                            }
                    }
                });
            }
        }

        private void OnUpstreamStateMachine_BoardAvailable(object sender, BoardAvailableData theBoardAvailableData)
        {
            Console.WriteLine("OnUpstreamStateMachine_BoardAvailable");
            // Stores and announces the board but does not start transport; that happens only from
            // the available-and-ready paths.
            BoardAvailable = theBoardAvailableData;
            UpdateUI?.Invoke(this, EventArgs.Empty);
            SMEMABoardAvailable(theBoardAvailableData);
        }

        private void OnUpstreamStateMachine_RevokeBoardAvailable(object sender, EventArgs e)
        {
            Console.WriteLine("OnUpstreamStateMachine_RevokeBoardAvailable");
            // Clearing BoardAvailable means a later AvailableAndReady state change will not start
            // transport for the revoked board.
            BoardAvailable = null;
            UpdateUI?.Invoke(this, EventArgs.Empty);
            SMEMABoardNotAvailable();
        }

        private void OnUpstreamStateMachine_TransportFinished(object sender, TransportFinishedData theTransportFinishedData)
        {
            Console.WriteLine("OnUpstreamStateMachine_TransportFinished");
            // The output is lowered and TransportFinished is raised before the SMEMA machine is
            // told the transport is done.
            SMEMABoardNotAvailable();
            OnTransportFinished();
            m_SMEMAStateMachine.On(theTransportFinishedData);
        }

        private void OnUpstreamStateMachine_Notification(object sender, NotificationData theNotificationData)
        {
            Console.WriteLine("OnUpstreamStateMachine_Notification");

            var notification = theNotificationData.Notification;
            Console.WriteLine($"Description: {notification.Description}");
            Console.WriteLine($"Code: {notification.NotificationCode}");
            Console.WriteLine($"Severity: {notification.Severity}");

            // Code 5 drops the connection; every other notification is only logged.
            if (notification.NotificationCode == 5)
            {
                m_UpstreamStateMachine.OnSocketDisconnected();
            }
        }

        private void OnSMEMAStateMachine_MachineReady(object sender, EventArgs e)
        {
            Console.WriteLine("OnSMEMAStateMachine_MachineReady()");
            // MachineReady is sent only after the upstream service description is known, and
            // always with FailedBoard "0".
            if (ServiceDescriptionUpstream != null)
            {
                Console.WriteLine("Signal(new MachineReadyData");
                m_UpstreamStateMachine.Signal(new MachineReadyData { MachineReady = new MachineReady { FailedBoard = "0" } });
            }
        }

        private void OnSMEMAStateMachine_MachineNotReady(object sender, EventArgs e)
        {
            Console.WriteLine("OnSMEMAStateMachine_MachineNotReady(object sender, EventArgs e)");
            // RevokeMachineReady is signalled without checking ServiceDescriptionUpstream, unlike
            // MachineReady.
            m_UpstreamStateMachine.Signal(new RevokeMachineReadyData { RevokeMachineReady = new RevokeMachineReady() });
        }

        private void OnSMEMAStateMachine_TransportFinished(object sender, BoardAvailableData theBoardAvailableData)
        {
            Console.WriteLine("OnSMEMAStateMachine_TransportFinished(object sender, BoardAvailableData theBoardAvailableData)");
            // OnTransportFinished runs first and clears BoardAvailable. The board id for
            // StopTransport therefore comes from the event argument. With no upstream description,
            // only the SMEMA output is lowered and no StopTransport is sent.
            OnTransportFinished();
            if (ServiceDescriptionUpstream == null)
            {
                SMEMABoardNotAvailable();
                return;
            }
            m_UpstreamStateMachine.Signal(new StopTransportData { StopTransport = new StopTransport { BoardId = theBoardAvailableData.BoardAvailable.BoardId , TransferState = 3} });
        }

        private void OnTransportFinished()
        {
            Console.WriteLine("OnTransportFinished()");
            if (BoardAvailable != null)
            {
                // The board is copied and cleared before the event is raised. When both the Hermes
                // and SMEMA finish paths run, only the first raises TransportFinished, and
                // handlers already see BoardAvailable as null.
                BoardAvailableData theBoardAvailableData = BoardAvailable;
                BoardAvailable = null;
                TransportFinished?.Invoke(this, theBoardAvailableData);
            }
        }
    }
}

/*
 * Joins two SerialiserComponent links into a two-way relay, one on each side, and publishes the
 * traffic as MultiPlug events. Each OnUpstream_ and OnDownstream_ handler first builds a Payload
 * for the matching EventCreator, but only when it reports subscribers. It then forwards the
 * unchanged message to the opposite serialiser, but only while Enabled. The constructor pairs
 * every public Event with a private EventCreator, and UpdateProperties later renames those events
 * in place. UpdateEnabled relies on Start having been called before it announces a disable to both
 * sides.
 */
using System;
using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Models;
using MultiPlug.Ext.Hermes.Components.Utils;
using MultiPlug.Ext.Hermes.Models.Components;

namespace MultiPlug.Ext.Hermes.Components.PassThrough
{
    /// <summary>
    /// Inherits the public Event properties and Enabled from PassThroughProperties, and fills those
    /// Events with live EventCreator objects so a properties snapshot can be copied back in through
    /// UpdateProperties.
    /// </summary>
    public class PassThroughComponent : PassThroughProperties
    {
        // *** Upstream sends to Downstream ***

        SerialiserComponent m_Downstream;
        SerialiserComponent m_Upstream;

        /// <summary>
        /// Set only by Start. Within this class it gates nothing except the disabled notification
        /// in UpdateEnabled.
        /// </summary>
        bool m_Started;

        /// <summary>
        /// One creator per published upstream message type. SendBoardInfo has no creator, so it is
        /// relayed but never published.
        /// </summary>
        EventCreator m_UpstreamCheckAlive = new EventCreator();
        EventCreator m_UpstreamBoardAvailable = new EventCreator();
        EventCreator m_UpstreamRevokeBoardAvailable = new EventCreator();
        EventCreator m_UpstreamNotification = new EventCreator();
        EventCreator m_UpstreamServiceDescription = new EventCreator();
        EventCreator m_UpstreamTransportFinished = new EventCreator();

        /// <summary>
        /// One creator per published downstream message type. QueryBoardInfo has no creator and is
        /// only relayed.
        /// </summary>
        EventCreator m_DownstreamCheckAlive = new EventCreator();
        EventCreator m_DownstreamServiceDescription = new EventCreator();
        EventCreator m_DownstreamMachineReady = new EventCreator();
        EventCreator m_DownstreamStartTransport = new EventCreator();
        EventCreator m_DownstreamStopTransport = new EventCreator();
        EventCreator m_DownstreamNotification = new EventCreator();

        /// <summary>
        /// Both serialisers are stored as given and are used by every handler and by UpdateEnabled,
        /// so neither may be null once messages or an enable change can arrive.
        /// </summary>
        public PassThroughComponent( SerialiserComponent theUpstreamSerialiser, SerialiserComponent theDownstreamSerialiser )
        {
            m_Upstream = theUpstreamSerialiser;
            m_Downstream = theDownstreamSerialiser;
            
            // Each Event gets a fresh GUID per instance, a default Id that payloads carry, and the
            // creator that FireEvent goes through. UpdateProperties replaces only Id and
            // Description, so the GUID and the creator binding last for the object's lifetime.
            UpstreamCheckAliveEvent = new Event()
            {
                Guid = Guid.NewGuid().ToString(),
                Id = "UpstreamCheckAlive",
                Description = "Upstream Check Alive",
                Object = m_UpstreamCheckAlive
            };

            UpstreamBoardAvailableEvent = new Event()
            {
                Guid = Guid.NewGuid().ToString(),
                Id = "UpstreamBoardAvailable",
                Description = "Upstream Board Available",
                Object = m_UpstreamBoardAvailable
            };
            
            UpstreamRevokeBoardAvailableEvent = new Event()
            {
                Guid = Guid.NewGuid().ToString(),
                Id = "UpstreamRevokeBoardAvailable",
                Description = "Upstream Revoke Board Available",
                Object = m_UpstreamRevokeBoardAvailable
            };
            
            UpstreamNotificationEvent = new Event()
            {
                Guid = Guid.NewGuid().ToString(),
                Id = "UpstreamNotification",
                Description = "Upstream Notification",
                Object = m_UpstreamNotification
            };

            UpstreamServiceDescriptionEvent = new Event()
            {
                Guid = Guid.NewGuid().ToString(),
                Id = "UpstreamServiceDescription",
                Description = "Upstream Service Description",
                Object = m_UpstreamServiceDescription
            };
            
            UpstreamTransportFinishedEvent = new Event()
            {
                Guid = Guid.NewGuid().ToString(),
                Id = "UpstreamTransportFinished",
                Description = "Upstream Transport Finished",
                Object = m_UpstreamTransportFinished
            };

            // The downstream events follow the same pattern and cover the six downstream message
            // types that build payloads.
            DownstreamCheckAliveEvent = new Event()
            {
                Guid = Guid.NewGuid().ToString(),
                Id = "DownstreamCheckAlive",
                Description = "Downstream Check Alive",
                Object = m_DownstreamCheckAlive
            };


            DownstreamServiceDescriptionEvent = new Event()
            {
                Guid = Guid.NewGuid().ToString(),
                Id = "DownstreamServiceDescription",
                Description = "Downstream Service Description",
                Object = m_DownstreamServiceDescription
            };

            DownstreamMachineReadyEvent = new Event()
            {
                Guid = Guid.NewGuid().ToString(),
                Id = "DownstreamMachineReady",
                Description = "Downstream Machine Ready",
                Object = m_DownstreamMachineReady
            };

            DownstreamStartTransportEvent = new Event()
            {
                Guid = Guid.NewGuid().ToString(),
                Id = "DownstreamStartTransport",
                Description = "Downstream Start Transport",
                Object = m_DownstreamStartTransport
            };

            DownstreamStopTransportEvent = new Event()
            {
                Guid = Guid.NewGuid().ToString(),
                Id = "DownstreamStopTransport",
                Description = "Downstream Stop Transport",
                Object = m_DownstreamStopTransport
            };

            DownstreamNotificationEvent = new Event()
            {
                Guid = Guid.NewGuid().ToString(),
                Id = "DownstreamNotification",
                Description = "Downstream Notification",
                Object = m_DownstreamNotification
            };

        }

        /// <summary>
        /// Copies settings from another properties object onto the live events without replacing
        /// the Event objects themselves, which keeps each one bound to its EventCreator. For
        /// example, an incoming UpstreamNotificationEvent with Id "Alarm" and a null Description
        /// renames the Id and keeps the current Description.
        /// </summary>
        public void UpdateProperties( PassThroughProperties theNewProperties )
        {
            // Enabled is copied directly rather than through UpdateEnabled. Turning relaying off
            // this way sends no disabled notification to either side.
            Enabled = theNewProperties.Enabled;

            // The null-conditional chain skips the update when the incoming event or its field is
            // null, so partial property sets leave the current values in place. An empty string is
            // not null and will overwrite.
            if( theNewProperties?.UpstreamCheckAliveEvent?.Id != null )
            {
                // Payloads read the Id at fire time, so a changed Id takes effect on the next
                // message without a restart.
                UpstreamCheckAliveEvent.Id = theNewProperties.UpstreamCheckAliveEvent.Id;
            }

            if( theNewProperties?.UpstreamCheckAliveEvent?.Description != null )
            {
                UpstreamCheckAliveEvent.Description = theNewProperties.UpstreamCheckAliveEvent.Description;
            }

            if( theNewProperties?.UpstreamBoardAvailableEvent?.Id != null )
            {
                UpstreamBoardAvailableEvent.Id = theNewProperties.UpstreamBoardAvailableEvent.Id;
            }

            if( theNewProperties?.UpstreamBoardAvailableEvent?.Description != null )
            {
                UpstreamBoardAvailableEvent.Description = theNewProperties.UpstreamBoardAvailableEvent.Description;
            }

            if( theNewProperties?.UpstreamRevokeBoardAvailableEvent?.Id != null )
            {
                UpstreamRevokeBoardAvailableEvent.Id = theNewProperties.UpstreamRevokeBoardAvailableEvent.Id;
            }

            if( theNewProperties?.UpstreamRevokeBoardAvailableEvent?.Description != null )
            {
                UpstreamRevokeBoardAvailableEvent.Description = theNewProperties.UpstreamRevokeBoardAvailableEvent.Description;
            }

            if( theNewProperties?.UpstreamNotificationEvent?.Id != null )
            {
                UpstreamNotificationEvent.Id = theNewProperties.UpstreamNotificationEvent.Id;
            }

            if( theNewProperties?.UpstreamNotificationEvent?.Description != null )
            {
                UpstreamNotificationEvent.Description = theNewProperties.UpstreamNotificationEvent.Description;
            }

            if( theNewProperties?.UpstreamServiceDescriptionEvent?.Id != null )
            {
                UpstreamServiceDescriptionEvent.Id = theNewProperties.UpstreamServiceDescriptionEvent.Id;
            }

            if( theNewProperties?.UpstreamServiceDescriptionEvent?.Description != null )
            {
                UpstreamServiceDescriptionEvent.Description = theNewProperties.UpstreamServiceDescriptionEvent.Description;
            }

            if( theNewProperties?.UpstreamTransportFinishedEvent?.Id != null )
            {
                UpstreamTransportFinishedEvent.Id = theNewProperties.UpstreamTransportFinishedEvent.Id;
            }

            if( theNewProperties?.UpstreamTransportFinishedEvent?.Description != null )
            {
                UpstreamTransportFinishedEvent.Description = theNewProperties.UpstreamTransportFinishedEvent.Description;
            }

            // The downstream events are updated by the same rule as the upstream ones, field by
            // field.
            if( theNewProperties?.DownstreamCheckAliveEvent?.Id != null )
            {
                DownstreamCheckAliveEvent.Id = theNewProperties.DownstreamCheckAliveEvent.Id;
            }

            if( theNewProperties?.DownstreamCheckAliveEvent?.Description != null )
            {
                DownstreamCheckAliveEvent.Description = theNewProperties.DownstreamCheckAliveEvent.Description;
            }
           
            if( theNewProperties?.DownstreamServiceDescriptionEvent?.Id != null )
            {
                DownstreamServiceDescriptionEvent.Id = theNewProperties.DownstreamServiceDescriptionEvent.Id;
            }

            if( theNewProperties?.DownstreamServiceDescriptionEvent?.Description != null )
            {
                DownstreamServiceDescriptionEvent.Description = theNewProperties.DownstreamServiceDescriptionEvent.Description;
            }
           
            if( theNewProperties?.DownstreamMachineReadyEvent?.Id != null )
            {
                DownstreamMachineReadyEvent.Id = theNewProperties.DownstreamMachineReadyEvent.Id;
            }

            if( theNewProperties?.DownstreamMachineReadyEvent?.Description != null )
            {
                DownstreamMachineReadyEvent.Description = theNewProperties.DownstreamMachineReadyEvent.Description;
            }
           
            if( theNewProperties?.DownstreamStartTransportEvent?.Id != null )
            {
                DownstreamStartTransportEvent.Id = theNewProperties.DownstreamStartTransportEvent.Id;
            }

            if( theNewProperties?.DownstreamStartTransportEvent?.Description != null )
            {
                DownstreamStartTransportEvent.Description = theNewProperties.DownstreamStartTransportEvent.Description;
            }
           
            if( theNewProperties?.DownstreamStopTransportEvent?.Id != null )
            {
                DownstreamStopTransportEvent.Id = theNewProperties.DownstreamStopTransportEvent.Id;
            }

            if( theNewProperties?.DownstreamStopTransportEvent?.Description != null )
            {
                DownstreamStopTransportEvent.Description = theNewProperties.DownstreamStopTransportEvent.Description;
            }
           
            if( theNewProperties?.DownstreamNotificationEvent?.Id != null )
            {
                DownstreamNotificationEvent.Id = theNewProperties.DownstreamNotificationEvent.Id;
            }

            if( theNewProperties?.DownstreamNotificationEvent?.Description != null )
            {
                DownstreamNotificationEvent.Description = theNewProperties.DownstreamNotificationEvent.Description;
            }
        }

        /// <summary>
        /// Acts only on a real change of state, so repeated calls with the same value send nothing.
        /// </summary>
        public void UpdateEnabled( bool isEnabled )
        {
            // Enabling needs no notification. Only the transition to false after Start reaches
            // both serialisers.
            if( isEnabled != Enabled )
            {
                Enabled = isEnabled;

                // Send a disabled notification
                if( m_Started == true && Enabled == false ) 
                {
                    // A single NotificationData with fixed code, severity and text is built here
                    // and sent to both sides.
                    var NotificationData = new Models.HermesStandard.NotificationData()
                    {
                        Notification = new Models.HermesStandard.Notification
                        {
                            NotificationCode = 3,
                            Severity = 4,
                            Description = "Pass-Through has been disabled",
                        }
                    };

                    // Downstream is signalled before upstream, and both get the same object. If
                    // the first Signal throws, the second is not reached.
                    m_Downstream.Signal( NotificationData );
                    m_Upstream.Signal( NotificationData );
                }
            }
        }

        /// <summary>
        /// Until this runs, disabling through UpdateEnabled changes Enabled silently.
        /// </summary>
        public void Start()
        {
            m_Started = true;
        }

        // Upstream sent events
        internal void OnUpstream_CheckAlive( object sender, Models.HermesStandard.CheckAliveData e )
        {
            // The payload is built only when the creator reports subscribers, which saves the
            // string conversions on each message. The relay step below runs either way.
            if( m_UpstreamCheckAlive.Subscribers)
            {
                // NullCheck turns a null Id into an empty string. Type is converted with ToString,
                // so its text depends on its type.
                m_UpstreamCheckAlive.FireEvent( new Payload
                {
                    Id = UpstreamCheckAliveEvent.Id,
                    Pairs = new Pair[]
                    {
                        new Pair { Type = "Id", Value = NullCheck(e.CheckAlive.Id) },
                        new Pair { Type = "Type", Value = e.CheckAlive.Type.ToString() }
                    }
                });
            }

            // Publishing happens before this check, so events still fire while relaying is
            // disabled and monitoring continues.
            if( Enabled ) // Relay to downstream
            {
                m_Downstream.Signal( e );
            }
        }

        /// <summary>
        /// Publishes the board's identity and dimensions, then relays the message downstream when
        /// Enabled.
        /// </summary>
        internal void OnUpstream_BoardAvailable( object sender, Models.HermesStandard.BoardAvailableData e )
        {
            if( m_UpstreamBoardAvailable.Subscribers )
            {
                // String fields go through NullCheck. FailedBoard, FlippedBoard and the
                // measurements are not strings and are formatted with ToString, which uses the
                // current culture's number format.
                m_UpstreamBoardAvailable.FireEvent( new Payload
                {
                    Id = UpstreamBoardAvailableEvent.Id,
                    Pairs = new Pair[]
                    {
                        new Pair { Type = "BoardId", Value = NullCheck(e.BoardAvailable.BoardId) },
                        new Pair { Type = "BoardIdCreatedBy", Value = NullCheck(e.BoardAvailable.BoardIdCreatedBy) },
                        new Pair { Type = "FailedBoard", Value = e.BoardAvailable.FailedBoard.ToString() },
                        new Pair { Type = "ProductTypeId", Value = NullCheck(e.BoardAvailable.ProductTypeId) },
                        new Pair { Type = "FlippedBoard", Value = e.BoardAvailable.FlippedBoard.ToString() },
                        new Pair { Type = "TopBarcode", Value = NullCheck(e.BoardAvailable.TopBarcode) },
                        new Pair { Type = "BottomBarcode", Value = NullCheck(e.BoardAvailable.BottomBarcode) },
                        new Pair { Type = "Length", Value = e.BoardAvailable.Length.ToString() },
                        new Pair { Type = "Width", Value = e.BoardAvailable.Width.ToString() },
                        new Pair { Type = "Thickness", Value = e.BoardAvailable.Thickness.ToString() },
                        new Pair { Type = "ConveyorSpeed", Value = e.BoardAvailable.ConveyorSpeed.ToString() },
                        new Pair { Type = "TopClearanceHeight", Value = e.BoardAvailable.TopClearanceHeight.ToString() },
                        new Pair { Type = "BottomClearanceHeight", Value = e.BoardAvailable.BottomClearanceHeight.ToString() },
                        new Pair { Type = "Weight", Value = e.BoardAvailable.Weight.ToString() }
                    }
                });
            }

            if( Enabled ) // Relay to downstream
            {
                m_Downstream.Signal( e );
            }
        }

        /// <summary>
        /// The payload for a revoke carries only the event Id. The revoked board is identified by
        /// no pair.
        /// </summary>
        internal void OnUpstream_RevokeBoardAvailable( object sender, Models.HermesStandard.RevokeBoardAvailableData e )
        {
            if( m_UpstreamRevokeBoardAvailable.Subscribers )
            {
                // An empty Pair array is sent rather than null, so subscribers can iterate Pairs
                // without a null check.
                m_UpstreamRevokeBoardAvailable.FireEvent( new Payload
                {
                    Id = UpstreamRevokeBoardAvailableEvent.Id,
                    Pairs = new Pair[]
                    {
                        
                    }
                });
            }

            if( Enabled ) // Relay to downstream
            {
                m_Downstream.Signal( e );
            }
        }

        /// <summary>
        /// Upstream notifications are published with code, severity and description, then forwarded
        /// downstream when Enabled.
        /// </summary>
        internal void OnUpstream_Notification( object sender, Models.HermesStandard.NotificationData e )
        {
            // The disabled notification built in UpdateEnabled is sent out through the serialisers
            // and is not published here.
            if (m_UpstreamNotification.Subscribers)
            {
                m_UpstreamNotification.FireEvent( new Payload
                {
                    Id = UpstreamNotificationEvent.Id,
                    Pairs = new Pair[]
                    {
                        new Pair { Type = "NotificationCode", Value = e.Notification.NotificationCode.ToString() },
                        new Pair { Type = "Severity", Value = e.Notification.Severity.ToString() },
                        new Pair { Type = "Description", Value = NullCheck( e.Notification.Description ) }
                    }
                });
            }

            if( Enabled ) // Relay to downstream
            {
                m_Downstream.Signal( e );
            }
        }

        /// <summary>
        /// Feature flags are written as lowercase "true" or "false" by the conditional. Boolean
        /// ToString would give "True" or "False" instead.
        /// </summary>
        internal void OnUpstream_ServiceDescription( object sender, Models.HermesStandard.ServiceDescriptionData e )
        {
            if (m_UpstreamServiceDescription.Subscribers)
            {
                // The pair names match those in OnDownstream_ServiceDescription, so a subscriber
                // can parse either side with the same code.
                m_UpstreamServiceDescription.FireEvent( new Payload
                {
                    Id = UpstreamServiceDescriptionEvent.Id,
                    Pairs = new Pair[]
                    {
                        new Pair { Type = "FeatureBoardForecast", Value = e.ServiceDescription.SupportedFeatures.BoardForecast ? "true" : "false" },
                        new Pair { Type = "FeatureCheckAliveResponse", Value = e.ServiceDescription.SupportedFeatures.CheckAliveResponse ? "true" : "false" },
                        new Pair { Type = "FeatureSendBoardInfo", Value = e.ServiceDescription.SupportedFeatures.SendBoardInfo ? "true" : "false" },
                        new Pair { Type = "LaneId", Value = NullCheck( e.ServiceDescription.LaneId ) },
                        new Pair { Type = "MachineId", Value = NullCheck( e.ServiceDescription.MachineId ) },
                        new Pair { Type = "InterfaceId", Value = NullCheck( e.ServiceDescription.InterfaceId ) },
                        new Pair { Type = "Version", Value = NullCheck( e.ServiceDescription.Version ) }
                    }
                });
            }

            if( Enabled ) // Relay to downstream
            {
                m_Downstream.Signal( e );
            }
        }

        /// <summary>
        /// Publishes the board Id and the TransferState text, then relays downstream when Enabled.
        /// </summary>
        internal void OnUpstream_TransportFinished( object sender, Models.HermesStandard.TransportFinishedData e )
        {
            if (m_UpstreamTransportFinished.Subscribers)
            {
                m_UpstreamTransportFinished.FireEvent( new Payload
                {
                    Id = UpstreamTransportFinishedEvent.Id,
                    Pairs = new Pair[]
                    {
                        new Pair { Type = "BoardId", Value = NullCheck( e.TransportFinished.BoardId ) },
                        new Pair { Type = "TransferState", Value = e.TransportFinished.TransferState.ToString() }
                    }
                });
            }

            if( Enabled ) // Relay to downstream
            {
                m_Downstream.Signal( e );
            }
        }


        /// <summary>
        /// Relayed only, with no event or subscriber check, so a disabled pass-through drops this
        /// message silently.
        /// </summary>
        internal void OnUpstream_SendBoardInfo( object sender, Models.HermesStandard.SendBoardInfoData e )
        {
            if( Enabled ) // Relay to downstream
            {
                m_Downstream.Signal( e );
            }
        }

        // Downstream Events
        internal void OnDownstream_CheckAlive( object sender, Models.HermesStandard.CheckAliveData e )
        {
            // Same payload layout as the upstream check-alive, but fired through the downstream
            // creator under DownstreamCheckAliveEvent.Id.
            if( m_DownstreamCheckAlive.Subscribers)
            {
                m_DownstreamCheckAlive.FireEvent( new Payload
                {
                    Id = DownstreamCheckAliveEvent.Id,
                    Pairs = new Pair[]
                    {
                        new Pair { Type = "Id", Value = NullCheck( e.CheckAlive.Id ) },
                        new Pair { Type = "Type", Value = e.CheckAlive.Type.ToString() }
                    }
                });
            }

            if( Enabled ) // Relay to upstream
            {
                m_Upstream.Signal( e );
            }
        }

        /// <summary>
        /// The layout is identical to the upstream service description, only the event and relay
        /// direction differ.
        /// </summary>
        internal void OnDownstream_ServiceDescription( object sender, Models.HermesStandard.ServiceDescriptionData e )
        {
            if (m_DownstreamServiceDescription.Subscribers)
            {
                m_DownstreamServiceDescription.FireEvent( new Payload
                {
                    Id = DownstreamServiceDescriptionEvent.Id,
                    Pairs = new Pair[]
                    {
                        new Pair { Type = "FeatureBoardForecast", Value = e.ServiceDescription.SupportedFeatures.BoardForecast ? "true" : "false" },
                        new Pair { Type = "FeatureCheckAliveResponse", Value = e.ServiceDescription.SupportedFeatures.CheckAliveResponse ? "true" : "false" },
                        new Pair { Type = "FeatureSendBoardInfo", Value = e.ServiceDescription.SupportedFeatures.SendBoardInfo ? "true" : "false" },
                        new Pair { Type = "LaneId", Value = NullCheck( e.ServiceDescription.LaneId ) },
                        new Pair { Type = "MachineId", Value = NullCheck( e.ServiceDescription.MachineId ) },
                        new Pair { Type = "InterfaceId", Value = NullCheck( e.ServiceDescription.InterfaceId ) },
                        new Pair { Type = "Version", Value = NullCheck( e.ServiceDescription.Version ) }
                    }
                });
            }

            if( Enabled ) // Relay to upstream
            {
                m_Upstream.Signal( e );
            }
        }

        /// <summary>
        /// Every MachineReady field passes through NullCheck, so all of them are strings, unlike
        /// the BoardAvailable fields that need ToString. A missing Length therefore becomes ""
        /// rather than a number.
        /// </summary>
        internal void OnDownstream_MachineReady( object sender, Models.HermesStandard.MachineReadyData e )
        {
            if (m_DownstreamMachineReady.Subscribers)
            {
                // The pair order and names follow BoardAvailable where the two overlap, plus
                // ForecastId, which BoardAvailable does not carry.
                m_DownstreamMachineReady.FireEvent( new Payload
                {
                    Id = DownstreamMachineReadyEvent.Id,
                    Pairs = new Pair[]
                    {
                        new Pair { Type = "FailedBoard", Value = NullCheck( e.MachineReady.FailedBoard ) },
                        new Pair { Type = "ForecastId", Value = NullCheck( e.MachineReady.ForecastId ) },
                        new Pair { Type = "BoardId", Value = NullCheck( e.MachineReady.BoardId ) },
                        new Pair { Type = "ProductTypeId", Value = NullCheck( e.MachineReady.ProductTypeId ) },
                        new Pair { Type = "FlippedBoard", Value = NullCheck( e.MachineReady.FlippedBoard ) },
                        new Pair { Type = "Length", Value = NullCheck( e.MachineReady.Length ) },
                        new Pair { Type = "Width", Value = NullCheck( e.MachineReady.Width ) },
                        new Pair { Type = "Thickness", Value = NullCheck( e.MachineReady.Thickness ) },
                        new Pair { Type = "ConveyorSpeed", Value = NullCheck( e.MachineReady.ConveyorSpeed ) },
                        new Pair { Type = "TopClearanceHeight", Value = NullCheck( e.MachineReady.TopClearanceHeight ) },
                        new Pair { Type = "BottomClearanceHeight", Value = NullCheck( e.MachineReady.BottomClearanceHeight ) },
                        new Pair { Type = "Weight", Value = NullCheck( e.MachineReady.Weight ) }
                    }
                });
            }

            if( Enabled ) // Relay to upstream
            {
                m_Upstream.Signal( e );
            }
        }

        /// <summary>
        /// BoardId and ConveyorSpeed are both strings here and become empty when null.
        /// </summary>
        internal void OnDownstream_StartTransport( object sender, Models.HermesStandard.StartTransportData e )
        {
            if (m_DownstreamStartTransport.Subscribers)
            {
                m_DownstreamStartTransport.FireEvent( new Payload
                {
                    Id = DownstreamStartTransportEvent.Id,
                    Pairs = new Pair[]
                    {
                        new Pair { Type = "BoardId", Value = NullCheck( e.StartTransport.BoardId ) },
                        new Pair { Type = "ConveyorSpeed", Value = NullCheck( e.StartTransport.ConveyorSpeed ) }
                    }
                });
            }

            if( Enabled ) // Relay to upstream
            {
                m_Upstream.Signal( e );
            }
        }

        /// <summary>
        /// TransferState is formatted with ToString, as in the upstream TransportFinished payload.
        /// </summary>
        internal void OnDownstream_StopTransport( object sender, Models.HermesStandard.StopTransportData e )
        {
            if (m_DownstreamStopTransport.Subscribers)
            {
                m_DownstreamStopTransport.FireEvent( new Payload
                {
                    Id = DownstreamStopTransportEvent.Id,
                    Pairs = new Pair[]
                    {
                        new Pair { Type = "BoardId", Value = NullCheck( e.StopTransport.BoardId ) },
                        new Pair { Type = "TransferState", Value = e.StopTransport.TransferState.ToString() }
                    }
                });
            }

            if( Enabled ) // Relay to upstream
            {
                m_Upstream.Signal( e );
            }
        }

        /// <summary>
        /// Notifications from downstream are published, then forwarded upstream when Enabled. They
        /// are not echoed back downstream.
        /// </summary>
        internal void OnDownstream_Notification( object sender, Models.HermesStandard.NotificationData e )
        {
            if (m_DownstreamNotification.Subscribers)
            {
                m_DownstreamNotification.FireEvent( new Payload
                {
                    Id = DownstreamNotificationEvent.Id,
                    Pairs = new Pair[]
                    {
                        new Pair { Type = "NotificationCode", Value = e.Notification.NotificationCode.ToString() },
                        new Pair { Type = "Severity", Value = e.Notification.Severity.ToString() },
                        new Pair { Type = "Description", Value = NullCheck( e.Notification.Description ) }
                    }
                });
            }

            if( Enabled ) // Relay to upstream
            {
                m_Upstream.Signal( e );
            }
        }

        /// <summary>
        /// Relayed only, with no published event, mirroring OnUpstream_SendBoardInfo in the
        /// opposite direction.
        /// </summary>
        internal void OnDownstream_QueryBoardInfo( object sender, Models.HermesStandard.QueryBoardInfoData e )
        {
            if( Enabled ) // Relay to Upstream
            {
                m_Upstream.Signal( e );
            }
        }

        /// <summary>
        /// Status reports from the upstream serialiser are accepted and left without effect.
        /// Nothing is published or relayed.
        /// </summary>
        internal void OnUpstream_Status(object sender, PayloadStatus e)
        {
        }

        /// <summary>
        /// Downstream status reports are handled the same way: accepted and discarded.
        /// </summary>
        internal void OnDownstream_Status(object sender, PayloadStatus e)
        {
        }

        /// <summary>
        /// Lets payload pairs carry an empty Value instead of null. For example, a null BoardId
        /// yields "" and a non-null one is returned unchanged.
        /// </summary>
        private string NullCheck( string theStringToCheck )
        {
            return theStringToCheck != null ? theStringToCheck : String.Empty;
        }

    }
}

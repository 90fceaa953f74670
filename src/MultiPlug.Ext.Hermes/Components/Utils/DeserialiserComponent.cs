/*
 * Turns inbound exchange payloads into typed Hermes message events. OnEvent first tracks whether
 * the provider is connected and reports changes through Status. It then takes the pair whose type
 * matches the configured subscription key and parses its value as a HermesRoot XML document. Each
 * message element present in that root raises its own event, in a fixed order. UpdateProperties
 * changes the key and subscription at runtime and raises SubscriptionsUpdated when the
 * subscription merge reports a change.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;
using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Models.Components;
using MultiPlug.Ext.Hermes.Models.HermesStandard;


using System.Xml.Serialization;

namespace MultiPlug.Ext.Hermes.Components.Utils
{
    public class DeserialiserComponent : EventConsumer
    {
        /// <summary>
        /// Raised only when UpdateProperties merges a subscription change, so listeners can
        /// re-register the subscription.
        /// </summary>
        public event EventHandler SubscriptionsUpdated;

        [DataMember]
        public DeserialiserProperties Properties { get; internal set; }

        public event EventHandler<CheckAliveData>   CheckAlive;
        public event EventHandler<ServiceDescriptionData > ServiceDescription;
        public event EventHandler<BoardAvailableData>       BoardAvailable;
        public event EventHandler<RevokeBoardAvailableData> RevokeBoardAvailable;
        public event EventHandler<TransportFinishedData> TransportFinished;
        public event EventHandler<NotificationData> Notification;
        public event EventHandler<MachineReadyData> MachineReady;
        public event EventHandler<RevokeMachineReadyData> RevokeMachineReady;
        public event EventHandler<StartTransportData> StartTransport;
        public event EventHandler<StopTransportData> StopTransport;
        public event EventHandler<QueryBoardInfoData> QueryBoardInfo;
        public event EventHandler<SendBoardInfoData> SendBoardInfo;

        public event EventHandler<PayloadStatus> Status;

        /// <summary>
        /// Starts true, so the first disconnected payload reports a status change and the first
        /// normal payload does not.
        /// </summary>
        private bool EventStatusGood = true;

        public DeserialiserComponent()
        {
            Properties = new DeserialiserProperties
            {
                ReadMessageSubscription = new Subscription
                {
                    EventConsumer = this,
                    Guid = Guid.NewGuid().ToString(),
                    Id = string.Empty
                }
            };
        }
        
        public void UpdateProperties(DeserialiserProperties theNewProperties)
        {
            // The key is copied every time, even when the subscription merge finds nothing to
            // change.
            Properties.ReadMessageSubscriptionKey = theNewProperties.ReadMessageSubscriptionKey;

            if (Subscription.Merge(Properties.ReadMessageSubscription, theNewProperties.ReadMessageSubscription))
            {
                SubscriptionsUpdated?.Invoke(this, EventArgs.Empty);
            }
        }
      
        /// <summary>
        /// Returns null when the text cannot be parsed as a HermesRoot or is not one; callers treat
        /// null as "ignore this payload".
        /// </summary>
        private HermesRoot DeserialiseRawXML(string theRawXML)
        {
            HermesRoot rtn = null;
            using (TextReader reader = new StringReader(theRawXML))
            {
                XmlSerializer ser = null;
                try
                {
                    ser = new XmlSerializer(typeof(HermesRoot));
                }
                catch (System.Exception)
                {
                }

                // If building the serializer failed, ser is still null here and this call throws,
                // which this catch also swallows, so the method returns null.
                try
                {
                    rtn = ser.Deserialize(reader) as HermesRoot;
                }
                catch (System.Exception)
                {
                }
            }
            return rtn;
        }

        /// <summary>
        /// Disconnected payloads only update the connection state and are never parsed; a payload
        /// with any other status can report recovery and then goes on to be parsed.
        /// </summary>
        public override void OnEvent(Payload thePayload)
        {
            if (thePayload.Status == PayloadStatus.EventProviderDisconnected)
            {
                if (EventStatusGood)
                {
                    EventStatusGood = false;
                    Status?.Invoke(this, thePayload.Status);
                }

                return;
            }
            else
            {
                // Only the first normal payload after a disconnection raises Status, so a run of
                // good payloads reports once.
                if (!EventStatusGood)
                {
                    EventStatusGood = true;
                    Status?.Invoke(this, thePayload.Status);
                }
            }

            // The key match ignores case; if no pair has the key, the payload is dropped with no
            // event.
            Pair foundPair = thePayload.Pairs.FirstOrDefault(p => p.Type.Equals(Properties.ReadMessageSubscriptionKey, StringComparison.OrdinalIgnoreCase));

            if(foundPair == null)
            {
                return;
            }

            // An unreadable or non-Hermes value is dropped silently.
            HermesRoot oHermes = DeserialiseRawXML(foundPair.Value);

            if(oHermes == null)
            {
                return;
            }

            // These checks are not exclusive: a root carrying several elements raises one event
            // for each, in this order.
            if (oHermes.CheckAlive != null)
            {
                CheckAlive?.Invoke(this, new CheckAliveData
                {
                    CheckAlive = oHermes.CheckAlive
                });
            }

            if (oHermes.ServiceDescription != null)
            {
                ServiceDescription?.Invoke(this, new ServiceDescriptionData
                {
                    ServiceDescription = oHermes.ServiceDescription
                });
            }

            // Each received board gets a fresh Guid here; ObservedBoardQueue.Remove later finds
            // boards by this Guid.
            if (oHermes.BoardAvailable != null)
            {
                BoardAvailable?.Invoke(this,new BoardAvailableData
                {
                    BoardAvailable = oHermes.BoardAvailable,
                    Guid = Guid.NewGuid().ToString()
                });
            }

            // Only the element's presence is used; the event carries a new RevokeBoardAvailable
            // object, not the parsed one.
            if (oHermes.RevokeBoardAvailable != null)
            {
                RevokeBoardAvailable?.Invoke(this, new RevokeBoardAvailableData
                {
                    RevokeBoardAvailable = new RevokeBoardAvailable()
                });
            }

            if (oHermes.TransportFinished != null)
            {
                TransportFinished?.Invoke(this, new TransportFinishedData
                {
                    TransportFinished = oHermes.TransportFinished
                });
            }

            if (oHermes.Notification != null)
            {
                Notification?.Invoke(this, new NotificationData
                {
                    Notification = oHermes.Notification
                });
            }

            if (oHermes.MachineReady != null)
            {
                MachineReady?.Invoke(this, new MachineReadyData
                {
                    MachineReady = oHermes.MachineReady
                });
            }

            if (oHermes.RevokeMachineReady != null)
            {
                RevokeMachineReady?.Invoke(this, new RevokeMachineReadyData
                {
                    RevokeMachineReady = oHermes.RevokeMachineReady
                });
            }

            if(oHermes.StartTransport != null)
            {
                StartTransport?.Invoke(this, new StartTransportData
                {
                    StartTransport = oHermes.StartTransport
                });
            }

            if (oHermes.StopTransport != null)
            {
                StopTransport?.Invoke(this, new StopTransportData
                {
                    StopTransport = oHermes.StopTransport
                });
            }

            if(oHermes.QueryBoardInfo != null)
            {
                QueryBoardInfo?.Invoke(this, new QueryBoardInfoData
                {
                    QueryBoardInfo = oHermes.QueryBoardInfo
                });
            }

            if (oHermes.SendBoardInfo != null)
            {
                SendBoardInfo?.Invoke(this, new SendBoardInfoData
                {
                    SendBoardInfo = oHermes.SendBoardInfo
                });
            }

        }
    }
}

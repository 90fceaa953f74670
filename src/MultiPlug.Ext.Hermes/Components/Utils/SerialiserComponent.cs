/*
 * Serialises Hermes message objects to XML and publishes each as a single-pair payload on the
 * Update event. Signal queues messages and starts a one-shot worker timer; each tick sends one
 * message and restarts the timer while messages remain. A separate ping timer, when enabled, sends
 * a CheckAlive message straight out without going through the queue. A lock guards the shared
 * message queue between Signal callers and the timer thread.
 */
using System;
using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Models.Components;
using MultiPlug.Ext.Hermes.Models.HermesStandard;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Timers;
using System.Runtime.Serialization;

namespace MultiPlug.Ext.Hermes.Components.Utils
{
    public class SerialiserComponent : EventableBase, ISeriliser
    {
        public event EventHandler EventsUpdated;

        public override event MPEventHandler Update;

        [DataMember]
        public SerialiserProperties Properties { get; internal set; }

        /// <summary>
        /// Shared between Signal callers and the worker timer thread, so every access is under
        /// __lockObj.
        /// </summary>
        private Queue<MessageQueueItem> m_MessageQueue = new Queue<MessageQueueItem>();
        private readonly System.Timers.Timer m_WorkerTimer = new System.Timers.Timer();
        private readonly System.Timers.Timer m_PingTimer = new System.Timers.Timer();
        private object __lockObj = new object();

        public SerialiserComponent()
        {
            Properties = new SerialiserProperties
            {
                WriteMessageEvent = new Event
                {
                    Guid = Guid.NewGuid().ToString(),
                    Id = Guid.NewGuid().ToString(),
                    Description = "Outbound Messages",
                    Object = this
                },
                WriteMessageEventKey = "value"
            };

            // Repeats every 4 seconds for as long as PingEnabled is true.
            m_PingTimer.Interval = 4000D;
            m_PingTimer.Elapsed += PingTimer_Elapsed;
            m_PingTimer.AutoReset = true;

            // One-shot: each Start gives exactly one Worker call, about 100 ms later, which spaces
            // queued messages at least that far apart.
            m_WorkerTimer.Interval = 100D;
            m_WorkerTimer.Elapsed += Worker;
            m_WorkerTimer.AutoReset = false;
        }
        
        public void UpdateProperties(SerialiserProperties theNewProperties)
        {
            Properties.WriteMessageEventKey = theNewProperties.WriteMessageEventKey;

            if (Event.Merge(Properties.WriteMessageEvent, theNewProperties.WriteMessageEvent))
            {
                EventsUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Starts or stops the periodic CheckAlive ping; it is off until set to true.
        /// </summary>
        public bool PingEnabled { set { m_PingTimer.Enabled = value; } }

        private void PingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var oCheck = new CheckAliveData
            {
                CheckAlive = new CheckAlive
                {
                    Type = 1,
                    Id = Guid.NewGuid().ToString()
                }
            };

            // Ping messages expire 2 seconds after they are built, e.g. a ping at 12:00:00 carries
            // a time to live of 12:00:02.
            SendXml(oCheck, DateTime.Now.AddSeconds(2));
        }

        /// <summary>
        /// Queued messages get a 10-second time to live, counted from when they are sent, not when
        /// they are queued.
        /// </summary>
        public void Signal(object theMessageToSend)
        {
            lock (__lockObj)
            {
                m_MessageQueue.Enqueue(new MessageQueueItem { Message = theMessageToSend, TimetoLiveSeconds = 10 });
            }

            if(!m_WorkerTimer.Enabled)
            {
                m_WorkerTimer.Start();
            }
        }

        /// <summary>
        /// A time to live of -1 means the payload never expires; see Worker.
        /// </summary>
        public void Signal(object theMessageToSend,int theTimeToLive)
        {
            lock (__lockObj)
            {
                m_MessageQueue.Enqueue(new MessageQueueItem { Message = theMessageToSend, TimetoLiveSeconds = theTimeToLive });
            }

            if (!m_WorkerTimer.Enabled)
            {
                m_WorkerTimer.Start();
            }
        }

        /// <summary>
        /// Sends at most one message per tick; the timer is restarted only if more remain, so an
        /// empty queue leaves it stopped until the next Signal.
        /// </summary>
        private void Worker(object sender, ElapsedEventArgs e)
        {
            MessageQueueItem oMessageToSend = null;
            lock (__lockObj)
            {
                if(m_MessageQueue.Count > 0)
                {
                    oMessageToSend = m_MessageQueue.Dequeue();
                }
            }

            if (oMessageToSend != null)
            {
                // -1 maps to DateTime.MaxValue; any other value is added as seconds to the send
                // time, so 10 at 12:00:00 gives 12:00:10.
                if(oMessageToSend.TimetoLiveSeconds == -1)
                {
                    SendXml(oMessageToSend.Message, DateTime.MaxValue);
                }
                else
                {
                    SendXml(oMessageToSend.Message, DateTime.Now.AddSeconds(oMessageToSend.TimetoLiveSeconds));
                }
            }

            // Checked under the lock so a message queued during the send above is still picked up
            // by a new tick.
            lock (__lockObj)
            {
                if(m_MessageQueue.Count > 0)
                {
                    m_WorkerTimer.Start();
                }
            }
        }

        private void SendXml(object theModel, DateTime theTimetoLive)
        {
            string sMessageToSend = string.Empty;
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding the
            // default xsi and xsd namespace declarations to the root element.
            ns.Add(string.Empty, string.Empty);

            XmlSerializer serialiser = new XmlSerializer(theModel.GetType());
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(sw))
                {
                    serialiser.Serialize(writer, theModel, ns);
                    sMessageToSend = sw.ToString();
                }
            }

            // The payload carries the event Id and one pair keyed by WriteMessageEventKey ("value"
            // unless changed) holding the XML text.
            Update?.Invoke(new Payload
            {
                Id = Properties.WriteMessageEvent.Id,
                Pairs = new Pair[] { new Pair { Type = Properties.WriteMessageEventKey, Value = sMessageToSend } },
                TimeToLive = theTimetoLive
            });
        }

        public override Payload CachedValue()
        {
            throw new NotImplementedException();
        }

        public void Connect()
        {

        }

        public void Disconnect()
        {
            
        }

        /// <summary>
        /// One queued outbound message with its time to live in seconds, where -1 means no expiry.
        /// </summary>
        public class MessageQueueItem
        {
            public object Message { get; set; }
            public int TimetoLiveSeconds { get; set; }
        }
    }
}

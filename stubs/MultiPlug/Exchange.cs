// Stands in for MultiPlug.Base.Exchange, the event exchange of the MultiPlug host: only the members that the extension calls.
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace MultiPlug.Base.Exchange
{
    public delegate void MPEventHandler(Payload thePayload);

    public enum PayloadStatus
    {
        Ok,
        Disabled,
        EventProviderDisconnected
    }

    public class Pair
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class Payload
    {
        public string Id { get; set; }
        public Pair[] Pairs { get; set; } = new Pair[0];
        public DateTime TimeToLive { get; set; }
        public PayloadStatus Status { get; set; }
    }

    public abstract class EventableBase
    {
        public abstract event MPEventHandler Update;

        public abstract Payload CachedValue();
    }

    public abstract class EventConsumer
    {
        // Set by the host: the last payload fired on the Id of this consumer's subscription.
        internal Func<Payload> m_Cache;

        public abstract void OnEvent(Payload thePayload);

        public Payload GetCachedValue()
        {
            return m_Cache?.Invoke();
        }
    }

    public class Event
    {
        [DataMember]
        public string Guid { get; set; }
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Description { get; set; }
        [JsonIgnore]
        public EventableBase Object { get; set; }

        public static bool Merge(Event theEvent, Event theNewEvent)
        {
            if (theNewEvent == null || (theEvent.Id == theNewEvent.Id && theEvent.Description == theNewEvent.Description))
            {
                return false;
            }

            theEvent.Id = theNewEvent.Id;
            theEvent.Description = theNewEvent.Description;
            return true;
        }
    }

    public class EventExternal : Event
    {
    }

    public class Subscription
    {
        [DataMember]
        public string Guid { get; set; }
        [DataMember]
        public string Id { get; set; }
        [JsonIgnore]
        public EventConsumer EventConsumer { get; set; }

        public static bool Merge(Subscription theSubscription, Subscription theNewSubscription)
        {
            if (theNewSubscription == null || theSubscription.Id == theNewSubscription.Id)
            {
                return false;
            }

            theSubscription.Id = theNewSubscription.Id;
            return true;
        }
    }
}

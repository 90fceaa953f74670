/*
 * Settings for reading messages: the subscription that supplies them and the pair key that holds
 * each one, "value" unless set.
 */
using MultiPlug.Base;
using MultiPlug.Base.Exchange;
using System.Runtime.Serialization;

namespace MultiPlug.Ext.Hermes.Models.Components
{
    public class DeserialiserProperties : MultiPlugBase
    {
        [DataMember]
        public Subscription ReadMessageSubscription { get; set; }
        [DataMember]
        public string ReadMessageSubscriptionKey { get; set; } = "value";
    }
}

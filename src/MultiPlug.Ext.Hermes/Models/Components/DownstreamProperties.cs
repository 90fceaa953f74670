/*
 * Settings of the downstream link: Enabled, false unless set; an Event for SMEMA Machine Ready;
 * Subscriptions for Board Available and Failed Board Available; and a pair key for each of these
 * three, "value" unless set. The two ServiceDescription members are public fields without
 * [DataMember], unlike every other member here.
 */
using MultiPlug.Base;
using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Models.HermesStandard;
using System.Runtime.Serialization;

namespace MultiPlug.Ext.Hermes.Models.Components
{
    public class DownstreamProperties : MultiPlugBase
    {
        [DataMember]
        public bool Enabled { get; set; }

        public ServiceDescription m_ServiceDescription;
        public ServiceDescription m_ServiceDescriptionDownstream;
        [DataMember]
        public Event SMEMAMachineReadyEvent { get; set; }
        [DataMember]
        public Subscription SMEMABoardAvailableSubscription { get; set; }
        [DataMember]
        public Subscription SMEMAFailedBoardAvailableSubscription { get; set; }
        [DataMember]
        public string SMEMAMachineReadyEventKey { get; set; } = "value";
        [DataMember]
        public string SMEMABoardAvailableSubscriptionKey { get; set; } = "value";
        [DataMember]
        public string SMEMAFailedBoardAvailableSubscriptionKey { get; set; } = "value";
    }
}

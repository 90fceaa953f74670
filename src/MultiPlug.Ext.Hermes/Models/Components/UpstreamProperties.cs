/*
 * Holds the upstream side's settings: an enable flag, the SMEMA machine-ready subscription, the
 * board-available and failed-board-available events, a not-ready delay, and a key name for each
 * signal. The two ServiceDescription properties carry no DataMember attribute, unlike the other
 * members.
 */
using MultiPlug.Base;
using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Models.HermesStandard;
using System.Runtime.Serialization;

namespace MultiPlug.Ext.Hermes.Models.Components
{
    public class UpstreamProperties : MultiPlugBase
    {
        [DataMember]
        public bool Enabled { get; set; }

        /// <summary>
        /// The upstream settings controller hands the whole Upstream component to its template
        /// through this property type, while the status controllers read ServiceDescriptionUpstream
        /// from it.
        /// </summary>
        public ServiceDescription ServiceDescription { get; set; }
        public ServiceDescription ServiceDescriptionUpstream { get; set; }
        [DataMember]
        public Subscription SMEMAMachineReadySubscription { get; set; }
        [DataMember]
        public Event SMEMABoardAvailableEvent { get; set; }
        [DataMember]
        public Event SMEMAFailedBoardAvailableEvent { get; set; }
        [DataMember]
        public int SMEMAMachineNotReadyDelay { get; set; }
        /// <summary>
        /// Each key name starts as "value" unless a different one is assigned.
        /// </summary>
        [DataMember]
        public string SMEMAMachineReadySubscriptionKey { get; set; } = "value";
        [DataMember]
        public string SMEMABoardAvailableEventKey { get; set; } = "value";
        [DataMember]
        public string SMEMAFailedBoardAvailableEventKey { get; set; } = "value";
    }
}

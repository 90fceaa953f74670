/*
 * Settings for passing Hermes messages on as events: Enabled, and one Event per message type on
 * each side of the line. The six upstream Events match the five messages that UpstreamStateMachine
 * takes in through On, plus CheckAlive. The six downstream Events cover CheckAlive,
 * ServiceDescription, MachineReady, StartTransport, StopTransport and Notification.
 */
using MultiPlug.Base;
using MultiPlug.Base.Exchange;
using System.Runtime.Serialization;

namespace MultiPlug.Ext.Hermes.Models.Components
{
    public class PassThroughProperties : MultiPlugBase
    {
        /// <summary>
        /// Defaults to true, whereas DownstreamProperties.Enabled starts false.
        /// </summary>
        [DataMember]
        public bool Enabled { get; set; } = true;
        [DataMember]
        public Event UpstreamCheckAliveEvent { get; set; }
        [DataMember]
        public Event UpstreamBoardAvailableEvent { get; set; }
        [DataMember]
        public Event UpstreamRevokeBoardAvailableEvent { get; set; }
        [DataMember]
        public Event UpstreamNotificationEvent { get; set; }
        [DataMember]
        public Event UpstreamServiceDescriptionEvent { get; set; }
        [DataMember]
        public Event UpstreamTransportFinishedEvent { get; set; }
        [DataMember]
        public Event DownstreamCheckAliveEvent { get; set; }
        [DataMember]
        public Event DownstreamServiceDescriptionEvent { get; set; }
        [DataMember]
        public Event DownstreamMachineReadyEvent { get; set; }
        [DataMember]
        public Event DownstreamStartTransportEvent { get; set; }
        [DataMember]
        public Event DownstreamStopTransportEvent { get; set; }
        [DataMember]
        public Event DownstreamNotificationEvent { get; set; }
    }
}

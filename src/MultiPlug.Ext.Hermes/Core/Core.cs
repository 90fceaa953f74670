/*
 * Builds the single shared Core, which owns the Hermes components and wires them together. The
 * private constructor is reached only through Instance. It creates the default service description
 * and a deserialiser and serialiser pair for each side. It then builds Upstream and Downstream on
 * those serialisers and PassThrough on both of them. Every deserialised message is hooked to both
 * its side's handler and to PassThrough. Component change notifications route to OnEventsUpdated
 * or OnSubscriptionsUpdated, and the constructor ends by building the first Subscriptions and
 * Events arrays.
 */
using MultiPlug.Ext.Hermes.Components.Downstream;
using MultiPlug.Ext.Hermes.Components.PassThrough;
using MultiPlug.Ext.Hermes.Components.ScanStation;
using MultiPlug.Ext.Hermes.Components.Upstream;
using MultiPlug.Ext.Hermes.Components.Utils;
using MultiPlug.Ext.Hermes.Models.HermesStandard;
using System.Runtime.Serialization;
using MultiPlug.Ext.Hermes.Components.SMEMAmimic;
using MultiPlug.Base;
using MultiPlug.Base.Exchange;

namespace MultiPlug.Ext.Hermes
{
    public partial class Core : MultiPlugBase
    {
        [DataMember]
        public DeserialiserComponent UpstreamDeserialiser { get; private set; }

        [DataMember]
        public SerialiserComponent UpstreamSerialiser { get; private set; }

        [DataMember]
        public DeserialiserComponent DownstreamDeserialiser { get; private set; }

        [DataMember]
        public SerialiserComponent DownstreamSerialiser { get; private set; }

        [DataMember]
        public UpstreamComponent Upstream { get; private set; }

        [DataMember]
        public DownstreamComponent Downstream { get; private set; }

        /// <summary>
        /// Created by the initializer, which runs before the constructor body, so the constructor
        /// can subscribe to it straight away.
        /// </summary>
        [DataMember]
        public ScanStationDeserialiser ScanStation { get; private set; } = new ScanStationDeserialiser();

        [DataMember]
        public ServiceDescription ServiceDescription { get; private set; }

        [DataMember]
        public PassThroughComponent PassThrough { get; private set; }

        /// <summary>
        /// The only component property here with a public setter and no DataMember attribute.
        /// </summary>
        public SMEMAmimicComponent SMEMAmimic { get; set; } = new SMEMAmimicComponent();

        private static Core m_Instance;

        /// <summary>
        /// Creates Core on first read and returns that same object afterwards. The Hermes extension
        /// goes through this for all of its access to Core.
        /// </summary>
        public static Core Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new Core();
                }

                return m_Instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to get a Core.
        /// </summary>
        private Core()
        {
            // Built first because AggregateEvents at the end of the constructor puts it into the
            // Events array. Its Guid is new on every construction while its Id stays fixed, and
            // UpdateUI and NotificationUI tag their payloads with that Id.
            UIStatusEvent = new Event
            {
                Object = UpdateStatusUI,
                Guid = System.Guid.NewGuid().ToString(),
                Id = "HermesUIStatusUpdate",
                Description = "Hermes Status Update"
            };

            // These defaults hold until UpdateServiceDescription overwrites them, and
            // ModeSMEMAAdaptor is left at false. The same object is handed to Upstream and
            // Downstream. Later updates change its fields in place, so those components keep
            // seeing current values.
            ServiceDescription = new ServiceDescription()
            {
                LaneId = "1",
                MachineId = "Conveyor",
                SupportedFeatures = new SupportedFeatures()
                {
                    FeatureBoardForecast = new FeatureBoardForecast(),
                    FeatureCheckAliveResponse = new FeatureCheckAliveResponse(),
                    FeatureSendBoardInfo = new FeatureSendBoardInfo()
                },
                Version = "1.1"
            };

            // Each deserialiser and serialiser is created and has its change event hooked before
            // the handler component that uses it is built.
            UpstreamDeserialiser = new DeserialiserComponent();
            UpstreamDeserialiser.SubscriptionsUpdated += OnSubscriptionsUpdated;
            UpstreamSerialiser = new SerialiserComponent();
            UpstreamSerialiser.EventsUpdated += OnEventsUpdated;
            Upstream = new UpstreamComponent(ServiceDescription, UpstreamSerialiser);

            Upstream.TransportFinished += Upstream_TransportFinished;
            Upstream.UpdateUI += UpdateUI;
            Upstream.EventsUpdated += OnEventsUpdated;
            Upstream.SubscriptionsUpdated += OnSubscriptionsUpdated;

            // Incoming upstream messages reach Upstream here and also reach PassThrough further
            // down. Both sets of handlers stay attached in either mode; UpdateServiceDescription
            // switches which components are enabled instead of rewiring them.
            UpstreamDeserialiser.CheckAlive += Upstream.OnDeserialised_CheckAlive;
            UpstreamDeserialiser.BoardAvailable += Upstream.OnDeserialised_BoardAvailable;
            UpstreamDeserialiser.RevokeBoardAvailable += Upstream.OnDeserialised_RevokeBoardAvailable;
            UpstreamDeserialiser.Notification += Upstream.OnDeserialised_Notification;
            UpstreamDeserialiser.ServiceDescription += Upstream.OnDeserialised_ServiceDescription;
            UpstreamDeserialiser.TransportFinished += Upstream.OnDeserialised_TransportFinished;
            UpstreamDeserialiser.Status += Upstream.OnDeserialised_Status; 

            DownstreamDeserialiser = new DeserialiserComponent();
            DownstreamDeserialiser.SubscriptionsUpdated += OnSubscriptionsUpdated;
            DownstreamSerialiser = new SerialiserComponent();
            DownstreamSerialiser.EventsUpdated += OnEventsUpdated;

            Downstream = new DownstreamComponent( ServiceDescription, DownstreamSerialiser);

            Downstream.UpdateUI += UpdateUI;
            Downstream.NotificationUI += NotificationUI;
            Downstream.EventsUpdated += OnEventsUpdated;         
            Downstream.SubscriptionsUpdated += OnSubscriptionsUpdated;

            DownstreamDeserialiser.CheckAlive += Downstream.OnDeserialised_CheckAlive;
            DownstreamDeserialiser.ServiceDescription += Downstream.OnDeserialised_ServiceDescription;
            DownstreamDeserialiser.MachineReady += Downstream.OnDeserialised_MachineReady;
            DownstreamDeserialiser.RevokeMachineReady += Downstream.OnDeserialised_RevokeMachineReady;
            DownstreamDeserialiser.StartTransport += Downstream.OnDeserialised_StartTransport;
            DownstreamDeserialiser.StopTransport += Downstream.OnDeserialised_StopTransport;
            DownstreamDeserialiser.Notification += Downstream.OnDeserialised_Notification;
            DownstreamDeserialiser.QueryBoardInfo += Downstream.OnDeserialised_QueryBoardInfo;

            // A scanned board is queued on Downstream, the same way as a board whose upstream
            // transport has finished.
            ScanStation.NewBoard += OnNewBoardScanned;
            ScanStation.SubscriptionsUpdated += OnSubscriptionsUpdated;

            // Built last because it needs both serialisers. It is the only component given both of
            // them.
            PassThrough = new PassThroughComponent(UpstreamSerialiser, DownstreamSerialiser);

            UpstreamDeserialiser.CheckAlive += PassThrough.OnUpstream_CheckAlive;
            UpstreamDeserialiser.BoardAvailable += PassThrough.OnUpstream_BoardAvailable;
            UpstreamDeserialiser.RevokeBoardAvailable += PassThrough.OnUpstream_RevokeBoardAvailable;
            UpstreamDeserialiser.Notification += PassThrough.OnUpstream_Notification;
            UpstreamDeserialiser.ServiceDescription += PassThrough.OnUpstream_ServiceDescription;
            UpstreamDeserialiser.TransportFinished += PassThrough.OnUpstream_TransportFinished;
            UpstreamDeserialiser.SendBoardInfo += PassThrough.OnUpstream_SendBoardInfo;
            UpstreamDeserialiser.Status += PassThrough.OnUpstream_Status;

            DownstreamDeserialiser.CheckAlive += PassThrough.OnDownstream_CheckAlive;
            DownstreamDeserialiser.ServiceDescription += PassThrough.OnDownstream_ServiceDescription;
            DownstreamDeserialiser.MachineReady += PassThrough.OnDownstream_MachineReady;
            DownstreamDeserialiser.StartTransport += PassThrough.OnDownstream_StartTransport;
            DownstreamDeserialiser.StopTransport += PassThrough.OnDownstream_StopTransport;
            DownstreamDeserialiser.Notification += PassThrough.OnDownstream_Notification;
            DownstreamDeserialiser.QueryBoardInfo += PassThrough.OnDownstream_QueryBoardInfo;
            DownstreamDeserialiser.Status += PassThrough.OnDownstream_Status;

            // Fills both arrays once. Without this they stay null until a component first reports
            // a change, and the extension's Events and Subscriptions getters would fail on ToList.
            AggregateSubscriptions();
            AggregateEvents();
        }
    }
}

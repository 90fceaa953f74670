/*
 * Keeps the extension's published lists of events and subscriptions in step with its components.
 * AggregateEvents and AggregateSubscriptions rebuild the Events and Subscriptions arrays from the
 * event and subscription objects the components hold at that moment. OnEventsUpdated and
 * OnSubscriptionsUpdated are hooked to the components' change events in the constructor. Each one
 * rebuilds its array first and then passes the change on to outside listeners.
 */
using MultiPlug.Ext.Hermes.Models.HermesStandard;
using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Components.Utils;

namespace MultiPlug.Ext.Hermes
{
    public partial class Core
    {
        /// <summary>
        /// Raises the UI status payloads. It is the Object of UIStatusEvent, so firing it publishes
        /// under that event's Id.
        /// </summary>
        private EventCreator UpdateStatusUI = new EventCreator();

        public event System.EventHandler EventsUpdated;

        public event System.EventHandler SubscriptionsUpdated;

        public Subscription[] Subscriptions { get; private set; }

        public Event[] Events { get; private set; }

        public Event UIStatusEvent { get; set; }

        private void AggregateEvents()
        {
            // Builds a new array on each call, holding 21 entries in a fixed order. Entries are
            // read at call time, so an event object that a component replaces later appears only
            // after the next rebuild.
            Events = new Event[]
            {
                UIStatusEvent,
                UpstreamSerialiser.Properties.WriteMessageEvent,
                Upstream.SMEMABoardAvailableEvent,
                Upstream.SMEMAFailedBoardAvailableEvent,

                DownstreamSerialiser.Properties.WriteMessageEvent,
                Downstream.SMEMAMachineReadyEvent,

                SMEMAmimic.MachineReadyToReceive,
                SMEMAmimic.BoardAvailable,
                SMEMAmimic.FailedBoardAvailable,

                PassThrough.UpstreamCheckAliveEvent,
                PassThrough.UpstreamBoardAvailableEvent,
                PassThrough.UpstreamNotificationEvent,
                PassThrough.UpstreamRevokeBoardAvailableEvent,
                PassThrough.UpstreamServiceDescriptionEvent,
                PassThrough.UpstreamTransportFinishedEvent,

                PassThrough.DownstreamCheckAliveEvent,
                PassThrough.DownstreamMachineReadyEvent,
                PassThrough.DownstreamNotificationEvent,
                PassThrough.DownstreamServiceDescriptionEvent,
                PassThrough.DownstreamStartTransportEvent,
                PassThrough.DownstreamStopTransportEvent
            };

        }

        private void AggregateSubscriptions()
        {
            // Six entries, rebuilt whole each time in the same way as Events.
            Subscriptions = new Subscription[]
            {
                UpstreamDeserialiser.Properties.ReadMessageSubscription,
                Upstream.SMEMAMachineReadySubscription,
                DownstreamDeserialiser.Properties.ReadMessageSubscription,
                Downstream.SMEMABoardAvailableSubscription,
                Downstream.SMEMAFailedBoardAvailableSubscription,
                ScanStation.Properties.ScanSubscription
            };
        }

        private void OnEventsUpdated(object sender, System.EventArgs e)
        {
            // Rebuilds before raising, so a listener that reads Events inside its handler already
            // sees the new array. The component's sender and args are passed on unchanged.
            AggregateEvents();
            EventsUpdated?.Invoke(sender, e);
        }

        private void OnSubscriptionsUpdated(object sender, System.EventArgs e)
        {
            AggregateSubscriptions();
            SubscriptionsUpdated?.Invoke(sender, e);
        }
    }
}

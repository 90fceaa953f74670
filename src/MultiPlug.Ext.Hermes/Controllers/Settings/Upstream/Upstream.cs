/*
 * Shows and saves the upstream settings page. Get passes the Core.Instance.Upstream component with
 * the upstream deserialiser and serialiser properties to the Hermes_Settings_Upstream template.
 * Post builds three property sets from the flat form: SMEMA signals with the not-ready delay, the
 * read-message subscription, and the write-message event. It applies each set through its
 * component's UpdateProperties and redirects to the referrer.
 */
using System.Net;
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;
using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Models.Components;
using MultiPlug.Ext.Hermes.Models.Settings;

namespace MultiPlug.Ext.Hermes.Controllers.Settings.Upstream
{
    [Route("upstream")]
    class UpstreamController : Controller
    {
        public Response Get()
        {
            return new Response
            {
                Model = new Models.Settings.Upstream
                {
                    Properties = Core.Instance.Upstream,
                    Deserialiser = Core.Instance.UpstreamDeserialiser.Properties,
                    Serialiser = Core.Instance.UpstreamSerialiser.Properties
                },
                Template = "Hermes_Settings_Upstream"
            };
        }

        public Response Post(UpstreamPost theModel)
        {
            // Both SMEMA events take id and description from the form, and the machine-ready
            // subscription only an Id. SMEMAMachineNotReadyDelay is copied as the posted integer.
            var Upstream = new UpstreamProperties
            {
                SMEMAMachineReadySubscription = new Subscription { Id = theModel.SMEMAMachineReadySubscriptionId },
                SMEMAMachineReadySubscriptionKey = theModel.SMEMAMachineReadySubscriptionKey,
                SMEMAMachineNotReadyDelay = theModel.SMEMAMachineNotReadyDelay,
                SMEMABoardAvailableEvent = new Event { Id = theModel.SMEMABoardAvailableEventId, Description = theModel.SMEMABoardAvailableEventDescription },
                SMEMABoardAvailableEventKey = theModel.SMEMABoardAvailableEventKey,
                SMEMAFailedBoardAvailableEvent = new Event { Id = theModel.SMEMAFailedBoardAvailableEventId, Description = theModel.SMEMAFailedBoardAvailableEventDescription },
                SMEMAFailedBoardAvailableEventKey = theModel.SMEMAFailedBoardAvailableEventKey
            };

            // The three UpdateProperties calls run in sequence without rollback. If a later one
            // throws, the earlier updates remain applied.
            Core.Instance.Upstream.UpdateProperties(Upstream);

            var Deserialiser = new DeserialiserProperties
            {
                ReadMessageSubscription = new Subscription { Id = theModel.ReadMessageSubscriptionId },
                ReadMessageSubscriptionKey = theModel.ReadMessageSubscriptionKey
            };

            // The deserialiser gets only the subscription it reads incoming messages from and the
            // key within it.
            Core.Instance.UpstreamDeserialiser.UpdateProperties(Deserialiser);

            var Serialiser = new SerialiserProperties
            {
                WriteMessageEvent = new Event { Id = theModel.WriteMessageEventId, Description = theModel.WriteMessageEventDescription },
                WriteMessageEventKey = theModel.WriteMessageEventKey
            };

            // The serialiser gets the event it writes outgoing messages through, with that event's
            // description and key.
            Core.Instance.UpstreamSerialiser.UpdateProperties(Serialiser);

            // A 301 with Location set to the referrer returns the browser to the upstream settings
            // form.
            return new Response
            {
                StatusCode = HttpStatusCode.MovedPermanently,
                Location = Context.Referrer
            };

        }
    }
}

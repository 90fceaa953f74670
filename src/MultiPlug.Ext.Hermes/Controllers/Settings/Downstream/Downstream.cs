/*
 * Shows and saves the downstream settings page. Get passes the Core.Instance.Downstream component
 * with the downstream deserialiser and serialiser properties to the Hermes_Settings_Downstream
 * template. Post splits the flat posted form into three property sets: SMEMA signals, the
 * read-message subscription and the write-message event. It hands each set to its component's
 * UpdateProperties and then redirects to the referrer.
 */
using System.Net;
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;
using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Models.Components;
using MultiPlug.Ext.Hermes.Models.Settings;

namespace MultiPlug.Ext.Hermes.Controllers.Settings.Downstream
{
    [Route("downstream")]
    class DownstreamController : Controller
    {
        public Response Get()
        {
            return new Response
            {
                Model = new Models.Settings.Downstream
                {
                    Properties = Core.Instance.Downstream,
                    Deserialiser = Core.Instance.DownstreamDeserialiser.Properties,
                    Serialiser = Core.Instance.DownstreamSerialiser.Properties
                },
                Template = "Hermes_Settings_Downstream"
            };
        }

        public Response Post(DownstreamPost theModel)
        {
            // The machine-ready event takes both id and description from the form, while each
            // subscription is built with only its Id. Every key name is copied as posted.
            var Downstream = new DownstreamProperties
            {
                SMEMAMachineReadyEvent = new Event { Id = theModel.SMEMAMachineReadyEventId, Description = theModel.SMEMAMachineReadyEventDescription },
                SMEMAMachineReadyEventKey = theModel.SMEMAMachineReadyEventKey,
                SMEMABoardAvailableSubscription = new Subscription { Id = theModel.SMEMABoardAvailableSubscriptionId },
                SMEMABoardAvailableSubscriptionKey = theModel.SMEMABoardAvailableSubscriptionKey,
                SMEMAFailedBoardAvailableSubscription = new Subscription { Id = theModel.SMEMAFailedBoardAvailableSubscriptionId },
                SMEMAFailedBoardAvailableSubscriptionKey = theModel.SMEMAFailedBoardAvailableSubscriptionKey
            };

            // The three UpdateProperties calls run one after another with nothing undoing them. If
            // a later call throws, the earlier updates stay applied.
            Core.Instance.Downstream.UpdateProperties(Downstream);

            var Deserialiser = new DeserialiserProperties
            {
                ReadMessageSubscription = new Subscription { Id = theModel.ReadMessageSubscriptionId },
                ReadMessageSubscriptionKey = theModel.ReadMessageSubscriptionKey
            };

            // The deserialiser receives only the subscription that feeds it incoming messages and
            // the key it reads from.
            Core.Instance.DownstreamDeserialiser.UpdateProperties(Deserialiser);

            var Serialiser = new SerialiserProperties
            {
                WriteMessageEvent = new Event { Id = theModel.WriteMessageEventId, Description = theModel.WriteMessageEventDescription },
                WriteMessageEventKey = theModel.WriteMessageEventKey
            };

            // The serialiser receives the event it writes outgoing messages through, with that
            // event's description and key.
            Core.Instance.DownstreamSerialiser.UpdateProperties(Serialiser);

            // A 301 with Location set to the referrer sends the browser back to the settings form
            // after saving.
            return new Response
            {
                StatusCode = HttpStatusCode.MovedPermanently,
                Location = Context.Referrer
            };
           
        }
    }
}

/*
 * Builds the Hermes Monitor home page from a snapshot of Core.Instance: the own, upstream and
 * downstream service descriptions, the downstream board queue, and the board id held on each side.
 * The page is subscribed to UIStatusEvent and rendered with the Hermes_Monitor_Home template.
 */
using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Models.Apps;
using MultiPlug.Base.Http;
using MultiPlug.Base.Attribute;

namespace MultiPlug.Ext.Hermes.Controllers.Apps.HermesMonitor
{
    [Route("")]
    class HomeController : Controller
    {
        public Response Get()
        {
            var Response = new Response();

            // A new Guid on every request keys this subscription, and its Id ties it to the core
            // UI status event.
            Response.Subscriptions = new Subscription[] { new Subscription { Guid = System.Guid.NewGuid().ToString(), Id = Core.Instance.UIStatusEvent.Id } };

            // Each board id becomes an empty string when no upstream BoardAvailable or downstream
            // TransportedBoard is held, so the template always receives a string rather than null.
            Response.Model = new Models.Apps.HermesStatus
            {
                ServiceDescription = Core.Instance.ServiceDescription,
                Upstream = Core.Instance.Upstream.ServiceDescriptionUpstream,
                Downstream = Core.Instance.Downstream.m_ServiceDescriptionDownstream,
                BoardQueue = Core.Instance.Downstream.BoardQueue,
                UpstreamBoard = Core.Instance.Upstream.BoardAvailable != null ? Core.Instance.Upstream.BoardAvailable.BoardAvailable.BoardId : "",
                DownstreamBoard = Core.Instance.Downstream.TransportedBoard != null ? Core.Instance.Downstream.TransportedBoard.BoardAvailable.BoardId : "",
            };
            Response.Template = "Hermes_Monitor_Home";
            return Response;
        }
    }
}

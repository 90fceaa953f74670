/*
 * Serves the SMEMA mimic page at smemamimic. It subscribes the page to the upstream
 * board-available and failed-board-available events and the downstream machine-ready event, and
 * passes the same event ids in the model. It also attaches three external events taken from
 * Core.Instance.SMEMAmimic.
 */
using MultiPlug.Base.Http;
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Models.Apps;

namespace MultiPlug.Ext.Hermes.Controllers.Apps.HermesStatus.SMEMAmimic
{
    [Route("smemamimic")]
    class SMEMAmimicController : Controller
    {
        public Response Get()
        {
            var Response = new Response();

            // Every subscription gets its own fresh Guid, while its Id points at the live event
            // currently configured on the upstream or downstream component.
            Response.Subscriptions = new Subscription[]
                {
                    new Subscription { Guid = System.Guid.NewGuid().ToString(), Id = Core.Instance.Upstream.SMEMABoardAvailableEvent.Id },
                    new Subscription { Guid = System.Guid.NewGuid().ToString(), Id = Core.Instance.Upstream.SMEMAFailedBoardAvailableEvent.Id },
                    new Subscription { Guid = System.Guid.NewGuid().ToString(), Id = Core.Instance.Downstream.SMEMAMachineReadyEvent.Id }
                };

            Response.Model = new Models.Apps.SMEMAmimic
            {
                SMEMABoardAvailableEventId = Core.Instance.Upstream.SMEMABoardAvailableEvent.Id,
                SMEMAFailedBoardAvailableEventId = Core.Instance.Upstream.SMEMAFailedBoardAvailableEvent.Id,
                SMEMAMachineReadyEventId = Core.Instance.Downstream.SMEMAMachineReadyEvent.Id
            };

            // The events are ordered machine-ready, board-available, failed-board-available, which
            // differs from the subscription order above.
            Response.Events = new EventExternal[]
            {
                Core.Instance.SMEMAmimic.MachineReadyToReceive,
                Core.Instance.SMEMAmimic.BoardAvailable,
                Core.Instance.SMEMAmimic.FailedBoardAvailable
            };

            Response.Template = "Hermes_SMEMAmimic";
            return Response;
        }
    }
}

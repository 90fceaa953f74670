/*
 * Handlers that Core attaches to its components. Two of them pass boards on to Downstream's queue.
 * The other two turn component changes into payloads fired through UpdateStatusUI under
 * UIStatusEvent's Id.
 */
using MultiPlug.Ext.Hermes.Models.Apps;
using MultiPlug.Ext.Hermes.Models.HermesStandard;
using Newtonsoft.Json;
using MultiPlug.Ext.Hermes.Components.Utils;
using MultiPlug.Base.Exchange;

namespace MultiPlug.Ext.Hermes
{
    public partial class Core
    {
        private void OnNewBoardScanned(object sender, BoardAvailableData e)
        {
            Downstream.QueueBoard(e);
        }

        private void Upstream_TransportFinished(object sender, BoardAvailableData theTransportedBoard)
        {
            Downstream.QueueBoard(theTransportedBoard);
        }

        private void UpdateUI(object sender, System.EventArgs e)
        {
            // Takes a snapshot of both sides and the board queue. A side with no current board
            // reports an empty string as its board id.
            var theStatus = new HermesStatusWebSocket
            {
                ServiceDescription = ServiceDescription,
                Upstream = Upstream.ServiceDescriptionUpstream,
                Downstream = Downstream.m_ServiceDescriptionDownstream,
                BoardQueue = Downstream.BoardQueue,
                UpstreamBoard = Upstream.BoardAvailable != null ? Upstream.BoardAvailable.BoardAvailable.BoardId : "",
                DownstreamBoard = Downstream.TransportedBoard != null ? Downstream.TransportedBoard.BoardAvailable.BoardId : ""
            };
            
            UpdateStatusUI.FireEvent(new Payload()
            {
                Id = UIStatusEvent.Id,
                Pairs = new Pair[]{ new Pair(){ Type = "Update", Value = JsonConvert.SerializeObject(theStatus) } }
            });
        }

        private void NotificationUI(object sender, BoardAvailableData e)
        {
            UpdateStatusUI.FireEvent(new Payload()
            {
                Id = UIStatusEvent.Id,
                Pairs = (e != null ? new Pair[] { new Pair() { Type = "Notification", Value = "Display" }, new Pair() { Type = "FailedBoard", Value = e.BoardAvailable.FailedBoard == 0? "false" : "true" } } : new Pair[] { new Pair() { Type = "Notification", Value = "Remove" } })
            });
        }
    }
}

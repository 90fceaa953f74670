/*
 * Accepts a Board posted to board/new. It wraps the board with a fresh Guid in a
 * BoardAvailableData, queues it on the downstream side, and answers OK with Location set to the
 * referrer.
 */
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;
using MultiPlug.Ext.Hermes.Models.HermesStandard;
using System.Net;

namespace MultiPlug.Ext.Hermes.Controllers.Apps.HermesStatus
{
    [Route("board/new")]
    public class BoardNewController : Controller
    {
        public Response Post(MultiPlug.Ext.Hermes.Models.HermesStandard.Board theNewBoard)
        {
            // Only a BoardId exactly equal to the empty string is turned away, with status 422.
            // Any other value, including whitespace, is queued.
            if(theNewBoard.BoardId != string.Empty)
            {
                Core.Instance.Downstream.QueueBoard(new BoardAvailableData
                {
                    Guid = System.Guid.NewGuid().ToString(),
                    BoardAvailable = theNewBoard
                });

                return new Response
                {
                    StatusCode = System.Net.HttpStatusCode.OK,
                    Location = Context.Referrer
                };
            }

            return new Response
            {
                StatusCode = (HttpStatusCode)422,
                Location = Context.Referrer
            };
        }
    }
}

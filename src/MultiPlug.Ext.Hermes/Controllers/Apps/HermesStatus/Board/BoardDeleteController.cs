/*
 * Handles board/delete by removing the board with the given id from the downstream queue, then
 * answers OK with Location pointing back to the referring page.
 */
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;
using System.Net;

namespace MultiPlug.Ext.Hermes.Controllers.Apps.HermesStatus
{
    [Route("board/delete")]
    public class BoardDeleteController : Controller
    {
        public Response Get( string id)
        {
            Core.Instance.Downstream.RemoveBoard(id);
 
            return new Response
            {
                StatusCode = System.Net.HttpStatusCode.OK,
                Location = Context.Referrer
            };
        }
    }
}

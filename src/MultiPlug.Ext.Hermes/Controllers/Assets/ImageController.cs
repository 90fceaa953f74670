using System;
using System.Drawing;
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;

namespace MultiPlug.Ext.Hermes.Controllers.Assets
{
    [Route("images/*")]
    class ImageController : Controller
    {
        public Response Get(string theName)
        {
            if (string.Equals(theName, "hermes-small.png"))
            {

                // ConvertTo with typeof(byte[]) encodes the resource image into a byte array,
                // which is sent as the raw response body.
                var imageConverter = new ImageConverter();
                return new Response
                {
                    RawBytes = (byte[])imageConverter.ConvertTo(MultiPlug.Ext.Hermes.Properties.Resources.Hermes_small, typeof(byte[])),
                    MediaType = "image/png"
                };
            }

            {
                var imageConverter = new ImageConverter();
                return new Response
                {
                    RawBytes = (byte[])imageConverter.ConvertTo(MultiPlug.Ext.Hermes.Properties.Resources.Hermes_small, typeof(byte[])),
                    MediaType = "image/png"
                };
            }
        }
    }
}

using System;
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;

namespace MultiPlug.Ext.Hermes.Controllers.Assets
{
    [Route("js/*")]
    public class JSController : Controller
    {
        public Response Get(string theName)
        {
            byte[] RawBytes = null;

            try
            {
                // Trimming and then appending one separator guarantees a single trailing
                // separator, so js cannot prefix-match a folder like js2 in the check below.
                string BaseFolder = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "js"))
                    .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                // Combining and then calling GetFullPath collapses .. segments. A rooted name
                // replaces the base entirely, and either case fails the prefix check.
                string FullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(BaseFolder, theName));

                // The check uses an ordinal, case-insensitive comparison against the normalised
                // base folder.
                if (!FullPath.StartsWith(BaseFolder, StringComparison.OrdinalIgnoreCase))
                {
                    return new Response
                    {
                        StatusCode = System.Net.HttpStatusCode.NotFound
                    };
                }

                RawBytes = System.IO.File.ReadAllBytes(FullPath);
            }
            catch (System.IO.FileNotFoundException)
            {
                // Only a missing file gives 404 here. A missing subfolder, a bad path format or an
                // access error falls to the general catch and gives 500.
                return new Response
                {
                    StatusCode = System.Net.HttpStatusCode.NotFound
                };
            }
            catch (Exception)
            {
                return new Response
                {
                    StatusCode = System.Net.HttpStatusCode.InternalServerError
                };
            }

            return new Response
            {
                RawBytes = RawBytes,
                MediaType = "text/javascript"
            };
        }
    }
}

// Stands in for MultiPlug.Base, the API of the MultiPlug host: only the members that the extension calls.
using System;
using System.Net;
using MultiPlug.Base.Exchange;

namespace MultiPlug.Base
{
    public class MultiPlugBase
    {
    }
}

namespace MultiPlug.Base.Attribute
{
    [AttributeUsage(AttributeTargets.Class)]
    public class Route : System.Attribute
    {
        public Route(string theRoute)
        {
            Value = theRoute;
        }

        public string Value { get; private set; }
    }
}

namespace MultiPlug.Base.Http
{
    public class Context
    {
        public Uri Referrer { get; set; }
    }

    public abstract class Controller
    {
        public Context Context { get; set; } = new Context();
    }

    public class Response
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public Uri Location { get; set; }
        public object Model { get; set; }
        public string Template { get; set; }
        public Subscription[] Subscriptions { get; set; }
        public EventExternal[] Events { get; set; }
        public byte[] RawBytes { get; set; }
        public string MediaType { get; set; }
    }
}

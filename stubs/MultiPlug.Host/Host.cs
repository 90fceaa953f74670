// Stands in for the MultiPlug host: loads the Hermes extension, joins its events to its subscriptions,
// serves the routes of its views and saves its settings. It does the host's part and no more.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Exchange;
using MultiPlug.Base.Http;
using MultiPlug.Ext.Hermes;
using MultiPlug.Ext.Hermes.Models.Load;
using MultiPlug.Extension.Core.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MultiPlug.Host
{
    public class Host
    {
        public Hermes Extension { get; } = new Hermes();

        // Every payload that the extension's events fired, in order.
        public List<Payload> Fired { get; } = new List<Payload>();

        private readonly Dictionary<string, Payload> m_Cache = new Dictionary<string, Payload>();
        private readonly List<Action> m_Unjoin = new List<Action>();

        public Host()
        {
            Extension.EventsUpdated += (sender, e) => Join();
            Extension.SubscriptionsUpdated += (sender, e) => Join();
        }

        public void Start(string theSettingsFile)
        {
            Extension.Initialise();
            if (theSettingsFile != null)
            {
                Extension.Load(JsonConvert.DeserializeObject<Root>(File.ReadAllText(theSettingsFile)));
            }
            Join();
            Extension.Start();
        }

        // A payload from outside the extension: the socket and I/O extensions, or the SMEMA mimic buttons.
        // theText is key=value pairs joined by '&' (values may be %-escaped), or the name of a PayloadStatus.
        public void Fire(string theEventId, string theText)
        {
            PayloadStatus theStatus;
            Payload thePayload = Enum.TryParse(theText, out theStatus)
                ? new Payload { Id = theEventId, Status = theStatus }
                : new Payload { Id = theEventId, Pairs = Parse(theText).Select(p => new Pair { Type = p.Key, Value = p.Value }).ToArray() };
            Deliver(theEventId, thePayload);
        }

        public Response Get(string thePath)
        {
            return Serve("Get", thePath, string.Empty);
        }

        public Response Post(string thePath, string theForm)
        {
            return Serve("Post", thePath, theForm);
        }

        // What is saved is what the extension marks [DataMember].
        public string Save()
        {
            return JsonConvert.SerializeObject(Extension.Save(), Formatting.Indented, new JsonSerializerSettings { ContractResolver = new DataMemberResolver() });
        }

        private void Join()
        {
            lock (m_Unjoin)
            {
                m_Unjoin.ForEach(anUnjoin => anUnjoin());
                m_Unjoin.Clear();

                foreach (Event anEvent in Extension.Events.Where(e => e.Object != null))
                {
                    MPEventHandler aHandler = thePayload =>
                    {
                        Console.WriteLine("[" + anEvent.Id + "] " + string.Join(" ", thePayload.Pairs.Select(p => p.Type + "=" + p.Value)));
                        Deliver(anEvent.Id, thePayload);
                    };
                    anEvent.Object.Update += aHandler;
                    m_Unjoin.Add(() => anEvent.Object.Update -= aHandler);
                }

                foreach (Subscription aSubscription in Extension.Subscriptions)
                {
                    aSubscription.EventConsumer.m_Cache = () => Cached(aSubscription.Id);
                }
            }
        }

        private void Deliver(string theEventId, Payload thePayload)
        {
            lock (Fired)
            {
                Fired.Add(thePayload);
                m_Cache[theEventId] = thePayload;
            }

            foreach (Subscription aSubscription in Extension.Subscriptions.Where(s => s.Id == theEventId))
            {
                aSubscription.EventConsumer.OnEvent(thePayload);
            }
        }

        private Payload Cached(string theEventId)
        {
            lock (Fired)
            {
                Payload thePayload;
                return m_Cache.TryGetValue(theEventId, out thePayload) ? thePayload : null;
            }
        }

        // thePath: settings/ROUTE, endpoint/ROUTE or apps/APP-NAME/ROUTE, with an optional ?query.
        private Response Serve(string theMethod, string thePath, string theForm)
        {
            string[] theParts = thePath.Split(new[] { '?' }, 2);
            string theRoute = theParts[0].Trim('/');
            Dictionary<string, string> theFields = Parse(theParts.Length > 1 ? theParts[1] + "&" + theForm : theForm);

            foreach (ViewBase aView in Extension.Apps.Value)
            {
                string thePrefix = aView.Type == ViewType.App ? "apps/" + aView.Name.ToLowerInvariant().Replace(' ', '-') : aView.Type.ToString().ToLowerInvariant();
                if (theRoute != thePrefix && !theRoute.StartsWith(thePrefix + "/"))
                {
                    continue;
                }

                string theRest = theRoute.Substring(thePrefix.Length).TrimStart('/');
                foreach (Controller aController in aView.Controllers)
                {
                    string thePattern = aController.GetType().GetCustomAttribute<Route>().Value;
                    bool isWildcard = thePattern.EndsWith("*") && theRest.StartsWith(thePattern.TrimEnd('*'));
                    MethodInfo theAction = aController.GetType().GetMethod(theMethod);
                    if ((isWildcard || thePattern == theRest) && theAction != null)
                    {
                        aController.Context = new Context { Referrer = new Uri("/" + theRoute, UriKind.Relative) };
                        string theWildcard = isWildcard ? theRest.Substring(thePattern.Length - 1) : null;
                        return (Response)theAction.Invoke(aController, theAction.GetParameters().Select(p => Bind(p, theFields, theWildcard)).ToArray());
                    }
                }
            }

            return new Response { StatusCode = HttpStatusCode.NotFound };
        }

        private static object Bind(ParameterInfo theParameter, Dictionary<string, string> theFields, string theWildcard)
        {
            string theValue;
            if (theParameter.ParameterType == typeof(string))
            {
                return theWildcard ?? (theFields.TryGetValue(theParameter.Name, out theValue) ? theValue : null);
            }

            object theModel = Activator.CreateInstance(theParameter.ParameterType);
            foreach (PropertyInfo aProperty in theParameter.ParameterType.GetProperties().Where(p => p.CanWrite))
            {
                if (theFields.TryGetValue(aProperty.Name, out theValue))
                {
                    aProperty.SetValue(theModel, Convert.ChangeType(theValue, aProperty.PropertyType, CultureInfo.InvariantCulture));
                }
            }
            return theModel;
        }

        private static Dictionary<string, string> Parse(string theText)
        {
            var theFields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string aField in theText.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] theKeyValue = aField.Split(new[] { '=' }, 2);
                theFields[theKeyValue[0].Trim()] = theKeyValue.Length > 1 ? Uri.UnescapeDataString(theKeyValue[1]) : string.Empty;
            }
            return theFields;
        }

        private class DataMemberResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                return base.CreateProperties(type, memberSerialization).Where(p => p.AttributeProvider.GetAttributes(typeof(DataMemberAttribute), true).Any()).ToList();
            }
        }
    }
}

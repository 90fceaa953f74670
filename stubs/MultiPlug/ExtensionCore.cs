// Stands in for MultiPlug.Extension.Core, the base of a MultiPlug extension: only the members that the extension calls.
using System;
using System.Collections.Generic;
using MultiPlug.Base.Exchange;
using MultiPlug.Base.Http;
using MultiPlug.Extension.Core.Collections;
using MultiPlug.Extension.Core.Views;

namespace MultiPlug.Extension.Core
{
    public class MultiPlugType<T>
    {
        public T Value { get; set; }
    }

    public class RazorTemplate
    {
        public RazorTemplate(string theName, string theTemplate)
        {
        }
    }

    public abstract class ExtensionBase
    {
        public abstract MultiPlugType<ViewBase[]> Apps { get; }
        public abstract List<Event> Events { get; }
        public abstract List<Subscription> Subscriptions { get; }
        public abstract RazorTemplate[] RazorTemplates { get; }

        public abstract event EventHandler<MultiPlugType<ViewBase[]>> AppsUpdated;
        public abstract event EventHandler<List<Event>> EventsUpdated;
        public abstract event EventHandler<RazorTemplate> NewRazorTemplate;
        public abstract event EventHandler<List<Subscription>> SubscriptionsUpdated;

        public abstract void Initialise();
        public abstract void Load(KeyValuesJson[] config);
        public abstract void OnUnhandledException(UnhandledExceptionEventArgs args);
        public abstract object Save();
        public abstract void Start();
        public abstract void Stop();
    }
}

namespace MultiPlug.Extension.Core.Collections
{
    public class KeyValuesJson
    {
    }
}

namespace MultiPlug.Extension.Core.Views
{
    public enum ViewType
    {
        App,
        Settings,
        EndPoint
    }

    public abstract class ViewBase
    {
        public abstract IEnumerable<Controller> Controllers { get; }
        public abstract Guid Id { get; }
        public abstract bool isPartial { get; }
        public abstract string Name { get; }
        public abstract ViewType Type { get; }
    }
}

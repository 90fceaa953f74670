/*
 * Hermes is the extension class the host works with, and it hands all real work to the Core
 * singleton. Its Events and Subscriptions getters copy Core's arrays into new lists. Its
 * constructor forwards Core's change notifications to the host, each with a fresh list. Load, Save
 * and Start pass through to Core, while Apps and RazorTemplates describe the extension's views and
 * their page templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MultiPlug.Base.Exchange;
using MultiPlug.Extension.Core;

using MultiPlug.Ext.Hermes.Controllers.Settings;
using MultiPlug.Ext.Hermes.Controllers.Apps.HermesStatus;
using MultiPlug.Ext.Hermes.Controllers.Apps.HermesMonitor;
using MultiPlug.Ext.Hermes.Controllers.Assets;
using MultiPlug.Ext.Hermes.Models.Load;
using MultiPlug.Extension.Core.Collections;

namespace MultiPlug.Ext.Hermes
{
    public class Hermes : ExtensionBase
    {
        public override MultiPlugType<Extension.Core.Views.ViewBase[]> Apps
        {
            get
            {
                return m_Apps;
            }
        }

        public override List<Event> Events
        {
            get
            {
                // ToList gives the caller its own list, so changing that list does not touch
                // Core's array.
                return Core.Instance.Events.ToList();
            }
        }

        public override List<Subscription> Subscriptions
        {
            get
            {
                return Core.Instance.Subscriptions.ToList();
            }
        }

        public override RazorTemplate[] RazorTemplates
        {
            get
            {
                // Builds a new array on every read: seven templates, each pairing a name with
                // template text from the assembly resources.
                return new RazorTemplate[] {
                    new RazorTemplate("Hermes_Settings_Downstream", Properties.Resources.SettingsDownstream),
                    new RazorTemplate("Hermes_Settings_Home", Properties.Resources.SettingsHome),
                    new RazorTemplate("Hermes_Settings_ScanStation", Properties.Resources.SettingsScanStation),
                    new RazorTemplate("Hermes_Settings_Upstream", Properties.Resources.SettingsUpstream),
                    new RazorTemplate("Hermes_Status_Home", Properties.Resources.HermesStatus),
                    new RazorTemplate("Hermes_SMEMAmimic", Properties.Resources.HermesSMEMAmimic),
                    new RazorTemplate("Hermes_Monitor_Home", Properties.Resources.HermesMonitorHome), };
            }
        }

        /// <summary>
        /// Four views, created once per Hermes object.
        /// </summary>
        private MultiPlugType<Extension.Core.Views.ViewBase[]> m_Apps = new MultiPlugType<Extension.Core.Views.ViewBase[]>
        {
            Value = new Extension.Core.Views.ViewBase[] { new AssetsEndpoint(), new SettingsApp(), new HermesStatusApp(), new HermesMonitorApp() }
        };

        public override event EventHandler<MultiPlugType<Extension.Core.Views.ViewBase[]>> AppsUpdated;
        public override event EventHandler<List<Event>> EventsUpdated;
        public override event EventHandler<RazorTemplate> NewRazorTemplate;
        public override event EventHandler<List<Subscription>> SubscriptionsUpdated;

        public Hermes()
        {
            // Reading Instance here also creates Core if this is its first use.
            Core.Instance.SubscriptionsUpdated += Instance_SubscriptionsUpdated;
            Core.Instance.EventsUpdated += Instance_EventsUpdated;
        }

        private void Instance_EventsUpdated(object sender, EventArgs e)
        {
            // The sender becomes this extension. The list is taken after Core has already rebuilt
            // its Events array.
            EventsUpdated?.Invoke(this, Core.Instance.Events.ToList());
        }

        private void Instance_SubscriptionsUpdated(object sender, EventArgs e)
        {
            SubscriptionsUpdated?.Invoke(this, Core.Instance.Subscriptions.ToList());
        }

        public override void Initialise()
        {
        }

        /// <summary>
        /// The host's key/value configuration is ignored; configuration arrives through the Root
        /// overload below.
        /// </summary>
        public override void Load(KeyValuesJson[] config)
        {
        }

        public void Load(Root config)
        {
            Core.Instance.Load(config);
        }

        public override void OnUnhandledException(UnhandledExceptionEventArgs args)
        {
        }

        public override object Save()
        {
            // Returns Core itself rather than a copy, so what is saved is whatever Core holds at
            // that moment.
            return Core.Instance;
        }

        public override void Start()
        {
            Core.Instance.Start();
        }

        public override void Stop()
        {
        }
    }
}

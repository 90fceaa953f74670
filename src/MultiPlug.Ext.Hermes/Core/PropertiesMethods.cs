/*
 * Applies settings to the running Core. UpdateServiceDescription copies a new service description
 * into the shared one. When the SMEMA adaptor mode changes, it also flips pinging and switches
 * which components are enabled. Load pushes each section of a loaded configuration to its
 * component, and Start starts the three handler components.
 */
using MultiPlug.Ext.Hermes.Models.HermesStandard;
using MultiPlug.Ext.Hermes.Models.Load;

namespace MultiPlug.Ext.Hermes
{
    public partial class Core
    {
        public void UpdateServiceDescription(ServiceDescription theNewServiceDescription)
        {
            // Fields are copied into the existing object rather than replacing it, because
            // Upstream and Downstream hold a reference to it.
            ServiceDescription.MachineId = theNewServiceDescription.MachineId;
            ServiceDescription.LaneId = theNewServiceDescription.LaneId;
            ServiceDescription.Version = theNewServiceDescription.Version;

            // Without a features block, the current feature settings are kept.
            if (theNewServiceDescription.SupportedFeatures != null)
            {
                ServiceDescription.SupportedFeatures.BoardForecast = theNewServiceDescription.SupportedFeatures.BoardForecast;
                ServiceDescription.SupportedFeatures.CheckAliveResponse = theNewServiceDescription.SupportedFeatures.CheckAliveResponse;
                ServiceDescription.SupportedFeatures.SendBoardInfo = theNewServiceDescription.SupportedFeatures.SendBoardInfo;
            }

            // The mode side effects run only on a change. Setting true while already true, or
            // setting false at startup while the default is false, leaves pinging and enabled
            // states untouched.
            if (ServiceDescription.ModeSMEMAAdaptor != theNewServiceDescription.ModeSMEMAAdaptor)
            {
                ServiceDescription.ModeSMEMAAdaptor = theNewServiceDescription.ModeSMEMAAdaptor;
                // With the adaptor on, both serialisers ping, Upstream and Downstream are enabled
                // and PassThrough is disabled. With the adaptor off, all five settings are
                // reversed.
                if (ServiceDescription.ModeSMEMAAdaptor)
                { 
                    UpstreamSerialiser.PingEnabled = true;
                    DownstreamSerialiser.PingEnabled = true;

                    Upstream.UpdateEnabled(true);
                    Downstream.UpdateEnabled(true);
                    PassThrough.UpdateEnabled(false);
                }
                else
                {
                    UpstreamSerialiser.PingEnabled = false;
                    DownstreamSerialiser.PingEnabled = false;

                    Upstream.UpdateEnabled(false);
                    Downstream.UpdateEnabled(false);
                    PassThrough.UpdateEnabled(true);
                }
            }
        }

        /// <summary>
        /// Each section is optional and skipped when null, but config itself must not be null. The
        /// service description is applied first so the mode is settled before component properties
        /// are set.
        /// </summary>
        internal void Load(Root config)
        {
            if (config.ServiceDescription != null)
            {
                UpdateServiceDescription(config.ServiceDescription);
            }

            if (config.UpstreamDeserialiser != null)
            {
                UpstreamDeserialiser.UpdateProperties(config.UpstreamDeserialiser.Properties);
            }

            if (config.DownstreamDeserialiser != null)
            {
                DownstreamDeserialiser.UpdateProperties(config.DownstreamDeserialiser.Properties);
            }

            if (config.UpstreamSerialiser != null)
            {
                UpstreamSerialiser.UpdateProperties(config.UpstreamSerialiser.Properties);
            }

            if (config.DownstreamSerialiser != null)
            {
                DownstreamSerialiser.UpdateProperties(config.DownstreamSerialiser.Properties);
            }

            if (config.Upstream != null)
            {
                Upstream.UpdateProperties(config.Upstream);
            }

            if (config.Downstream != null)
            {
                Downstream.UpdateProperties(config.Downstream);
            }

            if (config.ScanStation != null)
            {
                ScanStation.UpdateProperties(config.ScanStation.Properties);
            }

            if (config.PassThrough != null)
            {
                PassThrough.UpdateProperties(config.PassThrough);
            }
        }

        public void Start()
        {
            // Starts the components in a fixed order: Upstream, then Downstream, then PassThrough.
            Upstream.Start();
            Downstream.Start();
            PassThrough.Start();
        }
    }
}

/*
 * Settings view models that group existing component property objects by page. Upstream and
 * Downstream each hold a side's properties along with its deserialiser and serialiser settings.
 * ScanStation holds the scan properties, and HomePost carries the general service values as typed
 * fields.
 */
using Newtonsoft.Json.Linq;
using System;

namespace MultiPlug.Ext.Hermes.Models.Settings
{
	public class Upstream : MultiPlug.Base.MultiPlugBase
	{
        public Ext.Hermes.Models.Components.UpstreamProperties Properties { get; set; }

        public Ext.Hermes.Models.Components.DeserialiserProperties Deserialiser { get; set; }

        /// <summary>
        /// This property and the Downstream Deserialiser and Serialiser can be set only from inside
        /// this assembly.
        /// </summary>
        public MultiPlug.Ext.Hermes.Models.Components.SerialiserProperties Serialiser { get; internal set; }
    }

	public class Downstream : MultiPlug.Base.MultiPlugBase
	{
        public MultiPlug.Ext.Hermes.Models.Components.DeserialiserProperties Deserialiser { get; internal set; }

        public MultiPlug.Ext.Hermes.Models.Components.DownstreamProperties Properties { get; set; }

        public MultiPlug.Ext.Hermes.Models.Components.SerialiserProperties Serialiser { get; internal set; }
    }

    public class HomePost
	{
		/// <summary>
		/// Typed as bools here, whereas Settings uses strings and objects.
		/// </summary>
		public bool ModeSMEMAAdaptor { get; set; }

        //Home
        public string LaneId { get; set; }

		public string MachineId { get; set; }

		public string Version { get; set; }

		public bool FeatureBoardForecast { get; set; }

		public bool FeatureCheckAliveResponse { get; set; }

		public bool FeatureSendBoardInfo { get; set; }
    }

    public class ScanStation : MultiPlug.Base.MultiPlugBase
    {
        public Ext.Hermes.Models.Components.ScanStationProperties Properties { get; set; }
    }

}

/*
 * Carries the data for the status pages: three service descriptions, the downstream board queue,
 * and the board id on each side. HermesStatus derives from MultiPlugBase and is the model the home
 * controllers fill. HermesStatusWebSocket has the same six properties without that base.
 */
using MultiPlug.Base;
using MultiPlug.Ext.Hermes.Models.Components;
using MultiPlug.Ext.Hermes.Models.HermesStandard;

namespace MultiPlug.Ext.Hermes.Models.Apps
{
    public class HermesStatus : MultiPlugBase
    {
        public ServiceDescription ServiceDescription { get; set; }
        public ServiceDescription Upstream { get; set; }
        public ServiceDescription Downstream { get; set; }

        /// <summary>
        /// The home controllers fill this directly from the downstream board queue.
        /// </summary>
        public BoardInfo[] BoardQueue { get; set; }
        public string UpstreamBoard { get; set; }
        public string DownstreamBoard { get; set; }
    }

    public class HermesStatusWebSocket
    {
        public ServiceDescription ServiceDescription { get; set; }
        public ServiceDescription Upstream { get; set; }
        public ServiceDescription Downstream { get; set; }

        public BoardInfo[] BoardQueue { get; set; }
        public string UpstreamBoard { get; set; }
        public string DownstreamBoard { get; set; }
    }
}

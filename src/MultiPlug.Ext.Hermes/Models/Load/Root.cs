/*
 * Maps the settings loaded at start-up, one property for each saved section. Upstream and
 * downstream each have their own serialiser and deserialiser settings.
 */
using MultiPlug.Ext.Hermes.Models.Components;
using MultiPlug.Ext.Hermes.Models.HermesStandard;

namespace MultiPlug.Ext.Hermes.Models.Load
{
    // The saved settings, shaped as Hermes.Save() writes them.
    public class Root
    {
        public ServiceDescription ServiceDescription { get; set; }
        public Deserialiser UpstreamDeserialiser { get; set; }
        public Serialiser UpstreamSerialiser { get; set; }
        public Deserialiser DownstreamDeserialiser { get; set; }
        public Serialiser DownstreamSerialiser { get; set; }
        public UpstreamProperties Upstream { get; set; }
        public DownstreamProperties Downstream { get; set; }
        public Settings.ScanStation ScanStation { get; set; }
        public PassThroughProperties PassThrough { get; set; }
    }

    /// <summary>
    /// Serialiser and Deserialiser put their settings one level down, under Properties, to fit the
    /// saved shape.
    /// </summary>
    public class Deserialiser
    {
        public DeserialiserProperties Properties { get; set; }
    }

    public class Serialiser
    {
        public SerialiserProperties Properties { get; set; }
    }
}

using MultiPlug.Base;
using MultiPlug.Base.Exchange;
using System.Runtime.Serialization;

namespace MultiPlug.Ext.Hermes.Models.Components
{
    public class ScanStationProperties : MultiPlugBase
    {
        [DataMember]
        public Subscription ScanSubscription { get; set; }
        [DataMember]
        public string BoardIdKey { get; set; } = "value";
        [DataMember]
        public string BoardIdCreatedByKey { get; set; } = "value";
        [DataMember]
        public string FailedBoardKey { get; set; } = "value";
        [DataMember]
        public string ProductTypeIdKey { get; set; } = "value";
        [DataMember]
        public string FlippedBoardKey { get; set; } = "value";
        [DataMember]
        public string TopBarcodeKey { get; set; } = "value";
        [DataMember]
        public string BottomBarcodeKey { get; set; } = "value";
        [DataMember]
        public string LengthKey { get; set; } = "value";
        [DataMember]
        public string WidthKey { get; set; } = "value";
        [DataMember]
        public string ThicknessKey { get; set; } = "value";
        [DataMember]
        public string ConveyorSpeedKey { get; set; } = "value";
        [DataMember]
        public string TopClearanceHeightKey { get; set; } = "value";
        [DataMember]
        public string BottomClearanceHeightKey { get; set; } = "value";
        [DataMember]
        public string WeightKey { get; set; } = "value";
    }
}

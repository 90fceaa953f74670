/*
 * Settings that say which pair key of each payload from ScanSubscription holds which board
 * attribute. There are fourteen keys: the board id and who created it, the failed and flipped
 * flags, the product type, the top and bottom barcodes, length, width, thickness, conveyor speed,
 * the top and bottom clearance heights, and weight. BoardIdKey defaults to "value"; the other
 * thirteen default to an empty string.
 */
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
        public string BoardIdCreatedByKey { get; set; } = string.Empty;
        [DataMember]
        public string FailedBoardKey { get; set; } = string.Empty;
        [DataMember]
        public string ProductTypeIdKey { get; set; } = string.Empty;
        [DataMember]
        public string FlippedBoardKey { get; set; } = string.Empty;
        [DataMember]
        public string TopBarcodeKey { get; set; } = string.Empty;
        [DataMember]
        public string BottomBarcodeKey { get; set; } = string.Empty;
        [DataMember]
        public string LengthKey { get; set; } = string.Empty;
        [DataMember]
        public string WidthKey { get; set; } = string.Empty;
        [DataMember]
        public string ThicknessKey { get; set; } = string.Empty;
        [DataMember]
        public string ConveyorSpeedKey { get; set; } = string.Empty;
        [DataMember]
        public string TopClearanceHeightKey { get; set; } = string.Empty;
        [DataMember]
        public string BottomClearanceHeightKey { get; set; } = string.Empty;
        [DataMember]
        public string WeightKey { get; set; } = string.Empty;
    }
}

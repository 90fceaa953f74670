/*
 * Plain data classes for the settings pages, with settable properties and no logic. Settings
 * carries the general service values. UpstreamPost, DownstreamPost and ScanStationPost hold the
 * identifiers, descriptions and keys for each side's events and subscriptions and for the scan
 * fields.
 */
using System;

namespace MultiPlug.Ext.Hermes.Models.Settings
{
    /// <summary>
    /// Unlike HomePost, this class keeps feature flags as strings and the two modes as object. The
    /// modes have public getters but can be set only from inside this assembly.
    /// </summary>
    public class Settings : MultiPlug.Base.MultiPlugBase
    {
        public string LaneId { get; set; }

        public string MachineId { get; set; }

        public string Version { get; set; }

        public string FeatureBoardForecast { get; set; }

        public string FeatureCheckAliveResponse { get; set; }

        public string FeatureSendBoardInfo { get; set; }

        public Object ModePassThrough { get; internal set; }

        public Object ModeSMEMAAdaptor { get; internal set; }
    }

    /// <summary>
    /// Each event here has an Id, a Description and a Key, while each subscription has only an Id
    /// and a Key.
    /// </summary>
    public class UpstreamPost
    {
        //Upstream
        public string WriteMessageEventId { get; set; }

        public string WriteMessageEventDescription { get; set; }

        public string WriteMessageEventKey { get; set; }

        public string ReadMessageSubscriptionId { get; set; }

        public string ReadMessageSubscriptionKey { get; set; }

        public string SMEMABoardAvailableEventId { get; set; }

        public string SMEMABoardAvailableEventDescription { get; set; }

        public string SMEMABoardAvailableEventKey { get; set; }

        public string SMEMAFailedBoardAvailableEventId { get; set; }

        public string SMEMAFailedBoardAvailableEventDescription { get; set; }

        public string SMEMAFailedBoardAvailableEventKey { get; set; }

        public string SMEMAMachineReadySubscriptionId { get; set; }

        public string SMEMAMachineReadySubscriptionKey { get; set; }

        /// <summary>
        /// The only non-string value in these post classes. As an int, it is 0 unless set.
        /// </summary>
        public int SMEMAMachineNotReadyDelay { get; set; }
    }

    /// <summary>
    /// Same shape as UpstreamPost for the opposite message directions, but with no delay value.
    /// </summary>
    public class DownstreamPost
    {
        //Downstream
        public string WriteMessageEventId { get; set; }

        public string WriteMessageEventDescription { get; set; }

        public string WriteMessageEventKey { get; set; }

        public string ReadMessageSubscriptionId { get; set; }

        public string ReadMessageSubscriptionKey { get; set; }

        public string SMEMAMachineReadyEventId { get; set; }

        public string SMEMAMachineReadyEventDescription { get; set; }

        public string SMEMAMachineReadyEventKey { get; set; }

        public string SMEMABoardAvailableSubscriptionId { get; set; }

        public string SMEMABoardAvailableSubscriptionKey { get; set; }

        public string SMEMAFailedBoardAvailableSubscriptionId { get; set; }

        public string SMEMAFailedBoardAvailableSubscriptionKey { get; set; }
    }

    /// <summary>
    /// One subscription id plus one key string for each board field. Every field, size and speed
    /// included, is held as a string key, not as a value.
    /// </summary>
    public class ScanStationPost
    {
        public string ScanSubscriptionId { get; set; }

        public string BoardIdKey { get; set; }

        public string BoardIdCreatedByKey { get; set; }

        public string FailedBoardKey { get; set; }

        public string ProductTypeIdKey { get; set; }

        public string FlippedBoardKey { get; set; }

        public string TopBarcodeKey { get; set; }

        public string BottomBarcodeKey { get; set; }

        public string LengthKey { get; set; }

        public string WidthKey { get; set; }

        public string ThicknessKey { get; set; }

        public string ConveyorSpeedKey { get; set; }
        public string TopClearanceHeightKey { get; set; }

        public string BottomClearanceHeightKey { get; set; }

        public string WeightKey { get; set; }
    }
}

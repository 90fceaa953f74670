/*
 * Turns incoming payloads into board-available data. The scan subscription uses this object as its
 * consumer, so its payloads arrive in OnEvent. OnEvent finds pair values by the key names held in
 * Properties. It raises NewBoard only when a non-empty board id is present. Missing text fields
 * stay null, and missing or unparsable numbers become 0. UpdateProperties overwrites every key
 * name and merges the subscription, raising SubscriptionsUpdated only when the merge reports a
 * change.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Linq;

using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Models.HermesStandard;


namespace MultiPlug.Ext.Hermes.Components.ScanStation
{
    public class ScanStationDeserialiser : EventConsumer
    {
        [DataMemberAttribute]
        public Models.Components.ScanStationProperties Properties { get; internal set; }
        public event EventHandler SubscriptionsUpdated;
        public event EventHandler<BoardAvailableData> NewBoard;

        public ScanStationDeserialiser()
        {
            // The subscription names this instance as its EventConsumer, which is how scan
            // payloads reach OnEvent.
            Properties = new Models.Components.ScanStationProperties
            {
                ScanSubscription = new Subscription
                {
                    EventConsumer = this,
                    Guid = Guid.NewGuid().ToString(),
                    Id = "ManualBoardScan"
                }
            };
        }

        public override void OnEvent(Payload e)
        {
            // If several pairs share the board-id key, the first one wins; the same rule applies
            // to every other field through Value.
            Pair boardProperty = e.Pairs.FirstOrDefault(g => g.Type == Properties.BoardIdKey);

            // A payload with no board-id pair, or with an empty board id, is dropped without any
            // event.
            if (boardProperty != null && boardProperty.Value != String.Empty)
            {
                // Each accepted scan gets its own new GUID. FailedBoard and FlippedBoard are
                // truncated from double to int, so "2.9" becomes 2.
                NewBoard?.Invoke(this, new BoardAvailableData
                {
                    Guid = Guid.NewGuid().ToString(),
                    BoardAvailable = new Board
                    {
                        BoardId = boardProperty.Value,
                        BoardIdCreatedBy = Value(e, Properties.BoardIdCreatedByKey),
                        FailedBoard = (int)Number(e, Properties.FailedBoardKey),
                        ProductTypeId = Value(e, Properties.ProductTypeIdKey),
                        FlippedBoard = (int)Number(e, Properties.FlippedBoardKey),
                        TopBarcode = Value(e, Properties.TopBarcodeKey),
                        BottomBarcode = Value(e, Properties.BottomBarcodeKey),
                        Length = Number(e, Properties.LengthKey),
                        Width = Number(e, Properties.WidthKey),
                        Thickness = Number(e, Properties.ThicknessKey),
                        ConveyorSpeed = Number(e, Properties.ConveyorSpeedKey),
                        TopClearanceHeight = Number(e, Properties.TopClearanceHeightKey),
                        BottomClearanceHeight = Number(e, Properties.BottomClearanceHeightKey),
                        Weight = Number(e, Properties.WeightKey)
                    }
                });
            }
        }

        private static string Value(Payload thePayload, string theKey)
        {
            // Returns null when no pair has the key, and that null is stored in the text fields of
            // the board.
            return thePayload.Pairs.FirstOrDefault(g => g.Type == theKey)?.Value;
        }

        private static double Number(Payload thePayload, string theKey)
        {
            // The parse uses the invariant culture with NumberStyles.Float, so "12.5" and "1e3"
            // parse, while "12,5" or "1,000" fail. On failure, or on a null input, the out value
            // is 0, so an absent field reads as 0.
            double.TryParse(Value(thePayload, theKey), NumberStyles.Float, CultureInfo.InvariantCulture, out double theNumber);
            return theNumber;
        }


        public void UpdateProperties(Models.Components.ScanStationProperties theNewProperties)
        {
            // Each key is replaced by the incoming value as given. The subscription below is
            // merged instead of replaced.
            Properties.BoardIdCreatedByKey = theNewProperties.BoardIdCreatedByKey;
            Properties.BoardIdKey = theNewProperties.BoardIdKey;
            Properties.BottomBarcodeKey = theNewProperties.BottomBarcodeKey;
            Properties.BottomClearanceHeightKey = theNewProperties.BottomClearanceHeightKey;
            Properties.ConveyorSpeedKey = theNewProperties.ConveyorSpeedKey;
            Properties.FailedBoardKey = theNewProperties.FailedBoardKey;
            Properties.FlippedBoardKey = theNewProperties.FlippedBoardKey;
            Properties.LengthKey = theNewProperties.LengthKey;
            Properties.ProductTypeIdKey = theNewProperties.ProductTypeIdKey;
            Properties.ThicknessKey = theNewProperties.ThicknessKey;
            Properties.TopBarcodeKey = theNewProperties.TopBarcodeKey;
            Properties.TopClearanceHeightKey = theNewProperties.TopClearanceHeightKey;
            Properties.WeightKey = theNewProperties.WeightKey;
            Properties.WidthKey = theNewProperties.WidthKey;

            // Listeners are told only when Merge returns true, so an unchanged subscription causes
            // no resubscription.
            if (Subscription.Merge(Properties.ScanSubscription, theNewProperties.ScanSubscription))
            {
                SubscriptionsUpdated?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

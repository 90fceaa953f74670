/*
 * Shows and saves the scan station mapping. Get hands Core.Instance.ScanStation.Properties to the
 * Hermes_Settings_ScanStation template. Post builds a fresh ScanStationProperties from the form,
 * made of a scan subscription id plus the key name for each board field, applies it through
 * ScanStation.UpdateProperties, and redirects to the referrer with 301.
 */
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Exchange;
using MultiPlug.Base.Http;
using MultiPlug.Ext.Hermes.Models.Components;
using MultiPlug.Ext.Hermes.Models.Settings;
using System.Net;

namespace MultiPlug.Ext.Hermes.Controllers.Settings.ScanStation
{
    [Route("scanstation")]
    public class ScanStationController : Controller
    {
        public Response Get()
        {
            return new Response
            {
                Model = new Models.Settings.ScanStation
                {
                    Properties = Core.Instance.ScanStation.Properties
                },
                Template = "Hermes_Settings_ScanStation"
            };
        }

        public Response Post(ScanStationPost theModel)
        {
            // The subscription object gets only its Id, so its other members keep their defaults.
            // Every key name is taken exactly as posted.
            var Properties = new ScanStationProperties
            {
                ScanSubscription = new Subscription { Id = theModel.ScanSubscriptionId },
                BoardIdCreatedByKey = theModel.BoardIdCreatedByKey,
                BoardIdKey = theModel.BoardIdKey,
                BottomBarcodeKey = theModel.BottomBarcodeKey,
                BottomClearanceHeightKey = theModel.BottomClearanceHeightKey,
                ConveyorSpeedKey = theModel.ConveyorSpeedKey,
                FailedBoardKey = theModel.FailedBoardKey,
                FlippedBoardKey = theModel.FlippedBoardKey,
                LengthKey = theModel.LengthKey,
                ProductTypeIdKey = theModel.ProductTypeIdKey,
                ThicknessKey = theModel.ThicknessKey,
                TopBarcodeKey = theModel.TopBarcodeKey,
                TopClearanceHeightKey = theModel.TopClearanceHeightKey,
                WeightKey = theModel.WeightKey,
                WidthKey = theModel.WidthKey
            };

            // The whole property set is replaced in one call, so any key left blank in the form is
            // passed on blank as well.
            Core.Instance.ScanStation.UpdateProperties(Properties);

            return new Response
            {
                StatusCode = HttpStatusCode.MovedPermanently,
                Location = Context.Referrer
            };
        }
    }
}

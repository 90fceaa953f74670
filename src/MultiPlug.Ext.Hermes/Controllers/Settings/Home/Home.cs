/*
 * Renders and saves the general Hermes settings: lane id, machine id, version, three
 * supported-feature flags, and the choice between pass-through and SMEMA adaptor mode. Get turns
 * the current Core.Instance.ServiceDescription into strings the template uses as checkbox and
 * radio states. Post builds a new ServiceDescription from the form, passes it to
 * Core.Instance.UpdateServiceDescription, and redirects to the referrer.
 */
using System.Net;
using MultiPlug.Base.Attribute;
using MultiPlug.Base.Http;
using MultiPlug.Ext.Hermes.Models.Settings;
using MultiPlug.Ext.Hermes.Models.HermesStandard;

namespace MultiPlug.Ext.Hermes.Controllers.Settings.Home
{
    [Route("")]
    class HomeController : Controller
    {
        public Response Get()
        {
            // A feature shows as "checked" when its Feature object is non-null and as an empty
            // string otherwise. The two mode strings are exclusive: ModeSMEMAAdaptor true gives
            // "checked" to the adaptor option and "" to pass-through, and false gives the reverse.
            return new Response
            {
                Model = new Models.Settings.Settings
                {
                    LaneId = Core.Instance.ServiceDescription.LaneId,
                    MachineId = Core.Instance.ServiceDescription.MachineId,
                    Version = Core.Instance.ServiceDescription.Version,
                    FeatureBoardForecast = Core.Instance.ServiceDescription.SupportedFeatures.FeatureBoardForecast != null ? "checked" : "",
                    FeatureCheckAliveResponse = Core.Instance.ServiceDescription.SupportedFeatures.FeatureCheckAliveResponse != null ? "checked" : "",
                    FeatureSendBoardInfo = Core.Instance.ServiceDescription.SupportedFeatures.FeatureSendBoardInfo != null ? "checked" : "",
                    ModePassThrough = Core.Instance.ServiceDescription.ModeSMEMAAdaptor ? "" : "checked",
                    ModeSMEMAAdaptor = Core.Instance.ServiceDescription.ModeSMEMAAdaptor ? "checked" : ""
                },
                Template = "Hermes_Settings_Home"
            };
        }

        public Response Post(HomePost theModel)
        {
            // A fresh ServiceDescription is built rather than the current one being edited, so
            // only the fields set below carry posted values.
            var serviceDescriptionSettings = new ServiceDescription();

            serviceDescriptionSettings.ModeSMEMAAdaptor = theModel.ModeSMEMAAdaptor;
            serviceDescriptionSettings.LaneId = theModel.LaneId;
            serviceDescriptionSettings.MachineId = theModel.MachineId;
            serviceDescriptionSettings.Version = theModel.Version;

            // SupportedFeatures is always a new object, so no earlier feature state is carried
            // over into the update.
            serviceDescriptionSettings.SupportedFeatures = new SupportedFeatures();

            serviceDescriptionSettings.SupportedFeatures.BoardForecast = theModel.FeatureBoardForecast;
            serviceDescriptionSettings.SupportedFeatures.CheckAliveResponse = theModel.FeatureCheckAliveResponse;
            serviceDescriptionSettings.SupportedFeatures.SendBoardInfo = theModel.FeatureSendBoardInfo;

            // The whole settings change goes through this single call to the core.
            Core.Instance.UpdateServiceDescription(serviceDescriptionSettings);

            return new Response
            {
                StatusCode = HttpStatusCode.MovedPermanently,
                Location = Context.Referrer
            };
        }
    }
}

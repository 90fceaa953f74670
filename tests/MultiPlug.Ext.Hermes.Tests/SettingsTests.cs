/*
 * Checks that settings survive a save and load and that the settings routes work on the live
 * extension. Save returns JSON that is edited with Json.NET and fed back through Extension.Load.
 * The test then checks that the edits take effect and that saving again gives the edited JSON. The
 * other tests read each page's template and model, post new values, and then restore what
 * Line.Start set so later tests see the usual wiring.
 */
using MultiPlug.Ext.Hermes.Models.Load;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MultiPlug.Ext.Hermes.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsLoadAndLoadBack()
        {
            // With mode off in the snapshot, loading it with mode on makes the adaptor send a
            // fresh upstream ServiceDescription carrying the loaded MachineId.
            Line.Mode(false);
            string theSaved = Line.Host.Save();
            JObject theSettings = JObject.Parse(theSaved);
            theSettings["ServiceDescription"]["MachineId"] = "Loaded";
            theSettings["ServiceDescription"]["ModeSMEMAAdaptor"] = true;
            theSettings["Upstream"]["Enabled"] = true;
            theSettings["Downstream"]["Enabled"] = true;
            theSettings["PassThrough"]["Enabled"] = false;
            theSettings["ScanStation"]["Properties"]["ScanSubscription"]["Id"] = "scan-loaded";
            theSettings["ScanStation"]["Properties"]["BoardIdKey"] = "Barcode";
            theSettings["Upstream"]["SMEMAMachineNotReadyDelay"] = 250;

            int theMark = Line.Mark();
            Line.Host.Extension.Load(theSettings.ToObject<Root>());
            Line.WaitFor(theMark, Line.UpOut, "<ServiceDescription MachineId=\"Loaded\"");
            Line.ClearQueue();
            // With BoardIdKey set to Barcode, the value pair is ignored and loaded-1 is queued.
            Line.Fire("scan-loaded", "value=wrong-key&Barcode=loaded-1");
            Assert.Contains(Line.Status().BoardQueue, b => b.BoardId == "loaded-1");

            JObject theResaved = JObject.Parse(Line.Host.Save());
            Assert.True(JToken.DeepEquals(theSettings, theResaved), theResaved.ToString());

            // Reloading the first snapshot must give back exactly the same saved text.
            Line.Host.Extension.Load(JsonConvert.DeserializeObject<Root>(theSaved));
            Line.ClearQueue();
            Assert.Equal(theSaved, Line.Host.Save());

            // A settings object lacking UpstreamCheckAliveEvent must still load without changing
            // what is saved.
            JObject thePartial = JObject.Parse(theSaved);
            ((JObject)thePartial["PassThrough"]).Remove("UpstreamCheckAliveEvent");
            Line.Host.Extension.Load(thePartial.ToObject<Root>());
            Assert.Equal(theSaved, Line.Host.Save());
        }

        [Fact]
        public void SettingsPagesGiveTheirModels()
        {
            // Each page returns its template name and a model holding the values posted by
            // Line.Start.
            var theHome = Line.Host.Get("settings");
            Assert.Equal("Hermes_Settings_Home", theHome.Template);
            Assert.Equal("1", ((Models.Settings.Settings)theHome.Model).LaneId);
            var theUpstream = Line.Host.Get("settings/upstream");
            Assert.Equal("Hermes_Settings_Upstream", theUpstream.Template);
            Assert.Equal(Line.UpIn, ((Models.Settings.Upstream)theUpstream.Model).Deserialiser.ReadMessageSubscription.Id);
            var theDownstream = Line.Host.Get("settings/downstream");
            Assert.Equal("Hermes_Settings_Downstream", theDownstream.Template);
            Assert.Equal(Line.DownOut, ((Models.Settings.Downstream)theDownstream.Model).Serialiser.WriteMessageEvent.Id);
            var theScanStation = Line.Host.Get("settings/scanstation");
            Assert.Equal("Hermes_Settings_ScanStation", theScanStation.Template);
            Assert.Equal("ManualBoardScan", ((Models.Settings.ScanStation)theScanStation.Model).Properties.ScanSubscription.Id);
        }

        [Fact]
        public void SettingsPostsChangeTheLiveComponents()
        {
            Line.Host.Post("settings", Line.HomeForm(false, "1.3"));
            Assert.Equal("1.3", ((Models.Settings.Settings)Line.Host.Get("settings").Model).Version);
            // Rewires the upstream read and downstream write ids with a 40 ms not-ready delay.
            Line.Host.Post("settings/upstream", Line.UpstreamForm("up-in-2", 40));
            Line.Host.Post("settings/downstream", Line.DownstreamForm("down-out-2"));
            Assert.Equal(40, ((Models.Settings.Upstream)Line.Host.Get("settings/upstream").Model).Properties.SMEMAMachineNotReadyDelay);

            int theMark = Line.Mark();
            // A description fired on the new read id must come out on the new write id, so the
            // relay uses the posted wiring at once.
            Line.Fire("up-in-2", Line.Hermes("<ServiceDescription MachineId=\"Printer\" LaneId=\"1\" Version=\"1.2\"><SupportedFeatures /></ServiceDescription>"));
            Line.WaitFor(theMark, "down-out-2", "MachineId=\"Printer\"");
            // Restores the ids the other tests use.
            Line.Host.Post("settings/upstream", Line.UpstreamForm(Line.UpIn, 0));
            Line.Host.Post("settings/downstream", Line.DownstreamForm(Line.DownOut));

            // Turning the mode on sends the upstream machine the new version 1.3 in the adaptor's
            // description.
            Line.Host.Post("settings", Line.HomeForm(true, "1.3"));
            Line.WaitFor(theMark, Line.UpOut, "<ServiceDescription MachineId=\"Adaptor\" LaneId=\"1\" Version=\"1.3\"");
            Line.Mode(false);

            // A scan is read from the Id key on the new subscription.
            Line.Host.Post("settings/scanstation", "ScanSubscriptionId=scan-2&BoardIdKey=Id");
            Line.Fire("scan-2", "Id=scan-2-board");
            Assert.Contains(Line.Status().BoardQueue, b => b.BoardId == "scan-2-board");
            Line.Host.Post("settings/scanstation", "ScanSubscriptionId=ManualBoardScan&BoardIdKey=value");
            Line.ClearQueue();
        }
    }
}

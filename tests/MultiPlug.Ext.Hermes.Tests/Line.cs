/*
 * Runs one extension host for every test and gives tests helpers to configure it, drive it and
 * watch what it fires. The host is built, started and given upstream, downstream and home settings
 * the first time Line is used. Tests send form strings to settings routes and fire payloads whose
 * text is key=value pairs joined by &. Mark records how many payloads Host.Fired holds, and Sent
 * and WaitFor read only those after that index. Test parallelization is disabled for the assembly
 * because every test changes this one host.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Models.Apps;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MultiPlug.Ext.Hermes.Tests
{
    // The extension as the host stand-in runs it, its Hermes sockets on the ids below; one for all tests, as Core is a singleton.
    internal static class Line
    {
        /// <summary>
        /// The In ids are subscriptions the extension reads Hermes messages from; the Out ids are
        /// events it writes Hermes messages to, as wired by the two forms below.
        /// </summary>
        public const string UpIn = "up-in";
        public const string UpOut = "up-out";
        public const string DownIn = "down-in";
        public const string DownOut = "down-out";
        /// <summary>
        /// Subscription ids the tests fire to act as the SMEMA machines beside the adaptor.
        /// </summary>
        public const string MachineReady = "SMEMA-Mimic-Upstream-Machine-Ready";
        public const string BoardAvailable = "SMEMA-Mimic-Downstream-Board-Available";
        public const string FailedBoardAvailable = "SMEMA-Mimic-Downstream-Failed-Board-Available";

        /// <summary>
        /// Initialised by Start when Line is first touched, so every test class gets the same
        /// configured host.
        /// </summary>
        public static readonly MultiPlug.Host.Host Host = Start();

        private static MultiPlug.Host.Host Start()
        {
            var theHost = new MultiPlug.Host.Host();
            // Starts with upstream delay 0, the downstream output on DownOut and adaptor mode off.
            theHost.Start(null);
            theHost.Post("settings/upstream", UpstreamForm(UpIn, 0));
            theHost.Post("settings/downstream", DownstreamForm(DownOut));
            theHost.Post("settings", HomeForm(false, "1.2"));
            return theHost;
        }

        /// <summary>
        /// Every event and subscription uses the key value, matching the value=... payloads the
        /// tests fire. theDelay becomes SMEMAMachineNotReadyDelay, for example 40 in a settings
        /// test.
        /// </summary>
        public static string UpstreamForm(string theReadId, int theDelay)
        {
            return "ReadMessageSubscriptionId=" + theReadId + "&ReadMessageSubscriptionKey=value&WriteMessageEventId=up-out&WriteMessageEventDescription=Upstream&WriteMessageEventKey=value"
                + "&SMEMABoardAvailableEventId=SMEMABoardAvailableEvent&SMEMABoardAvailableEventDescription=Board Available&SMEMABoardAvailableEventKey=value"
                + "&SMEMAFailedBoardAvailableEventId=SMEMAFailedBoardAvailableEvent&SMEMAFailedBoardAvailableEventDescription=Failed Board Available&SMEMAFailedBoardAvailableEventKey=value"
                + "&SMEMAMachineReadySubscriptionId=" + MachineReady + "&SMEMAMachineReadySubscriptionKey=value&SMEMAMachineNotReadyDelay=" + theDelay;
        }

        /// <summary>
        /// theWriteId lets a test reroute downstream output, as the settings test does with
        /// down-out-2.
        /// </summary>
        public static string DownstreamForm(string theWriteId)
        {
            return "ReadMessageSubscriptionId=down-in&ReadMessageSubscriptionKey=value&WriteMessageEventId=" + theWriteId + "&WriteMessageEventDescription=Downstream&WriteMessageEventKey=value"
                + "&SMEMAMachineReadyEventId=SMEMAMachineReadyEvent&SMEMAMachineReadyEventDescription=Machine Ready&SMEMAMachineReadyEventKey=value"
                + "&SMEMABoardAvailableSubscriptionId=" + BoardAvailable + "&SMEMABoardAvailableSubscriptionKey=value"
                + "&SMEMAFailedBoardAvailableSubscriptionId=" + FailedBoardAvailable + "&SMEMAFailedBoardAvailableSubscriptionKey=value";
        }

        public static string HomeForm(bool isSMEMAAdaptor, string theVersion)
        {
            // The bool is concatenated as its text, so true gives ModeSMEMAAdaptor=True.
            return "ModeSMEMAAdaptor=" + isSMEMAAdaptor + "&MachineId=Adaptor&LaneId=1&Version=" + theVersion + "&FeatureBoardForecast=true&FeatureCheckAliveResponse=true&FeatureSendBoardInfo=true";
        }

        public static void Mode(bool isSMEMAAdaptor)
        {
            Host.Post("settings", HomeForm(isSMEMAAdaptor, "1.2"));
        }

        public static string Hermes(string theMessage)
        {
            // Wraps a message in a Hermes envelope with a fixed timestamp, as the value of a
            // value= payload.
            return "value=<Hermes Timestamp=\"2026-12-10T08:00:00\">" + theMessage + "</Hermes>";
        }

        public static void Fire(string theEventId, string theText)
        {
            Host.Fire(theEventId, theText);
        }

        public static HermesStatus Status()
        {
            return (HermesStatus)Host.Get("apps/hermes-status").Model;
        }

        public static void ClearQueue()
        {
            // The queue is read once and each board is deleted by its Guid through the status
            // app's delete route.
            foreach (var aBoard in Status().BoardQueue)
            {
                Host.Get("apps/hermes-status/board/delete?id=" + aBoard.Guid);
            }
        }

        // A new SMEMA adaptor session with the upstream machine: ours ServiceDescription out, theirs in.
        public static int UpstreamSession()
        {
            // The upstream signal is lowered first so no MachineReady from an earlier test is
            // outstanding.
            Fire(MachineReady, "value=0");
            Mode(false);
            // The mark sits between leaving and re-entering the mode, so the ServiceDescription
            // sent on re-entry is found after it.
            int theMark = Mark();
            Mode(true);
            WaitFor(theMark, UpOut, "<ServiceDescription");
            // The reply from the Printer machine completes the handshake that later tests rely on.
            Fire(UpIn, Hermes("<ServiceDescription MachineId=\"Printer\" LaneId=\"1\" Version=\"1.2\"><SupportedFeatures /></ServiceDescription>"));
            return theMark;
        }

        // A new SMEMA adaptor session with the downstream machine, with no board queued or offered.
        public static int DownstreamSession()
        {
            // Signals are lowered and the queue is emptied before the mark, so their effects fall
            // outside the test's window.
            Mode(true);
            Fire(BoardAvailable, "value=0");
            Fire(FailedBoardAvailable, "value=0");
            ClearQueue();
            int theMark = Mark();
            Fire(DownIn, Hermes("<ServiceDescription MachineId=\"Oven\" LaneId=\"1\" Version=\"1.2\"><SupportedFeatures /></ServiceDescription>"));
            // The adaptor answers the Oven machine's description with its own, named Adaptor by
            // HomeForm.
            WaitFor(theMark, DownOut, "<ServiceDescription MachineId=\"Adaptor\"");
            return theMark;
        }

        public static int Mark()
        {
            // Reads under the same lock on Host.Fired that Sent takes.
            lock (Host.Fired)
            {
                return Host.Fired.Count;
            }
        }

        // The values of the payloads fired on theEventId since theMark.
        public static List<string> Sent(int theMark, string theEventId)
        {
            lock (Host.Fired)
            {
                // Each payload is flattened to Type=Value pairs joined by &, in their order. For
                // example, pairs value and 1 give value=1.
                return Host.Fired.Skip(theMark).Where(p => p.Id == theEventId).Select(p => string.Join("&", p.Pairs.Select(q => q.Type + "=" + q.Value))).ToList();
            }
        }

        // Waits, for up to theSeconds, for a payload on theEventId since theMark that holds theText.
        public static string WaitFor(int theMark, string theEventId, string theText, int theSeconds = 5)
        {
            // Polls theSeconds × 50 times at 20 ms; the default of 5 gives 250 polls. It returns
            // the first match after theMark, and on timeout it fails the test with the text and
            // event id.
            for (int i = 0; i < theSeconds * 50; i++)
            {
                string theFound = Sent(theMark, theEventId).FirstOrDefault(v => v.Contains(theText));
                if (theFound != null)
                {
                    return theFound;
                }
                Thread.Sleep(20);
            }
            throw new Xunit.Sdk.XunitException("Nothing with " + theText + " on " + theEventId);
        }
    }
}

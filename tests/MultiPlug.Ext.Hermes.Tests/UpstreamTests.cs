/*
 * Tests the adaptor's upstream side. Each test opens an UpstreamSession with a Printer machine,
 * then fires Hermes messages on up-in and the SMEMA machine-ready signal. It checks what comes out
 * on up-out and on the SMEMA board events. The main path is: ready signal, MachineReady upstream,
 * BoardAvailable in, SMEMA board signal and StartTransport out. Then the ready signal drops,
 * giving StopTransport and a queued board, and TransportFinished lowers the board signal.
 */
using System.Linq;
using Xunit;

namespace MultiPlug.Ext.Hermes.Tests
{
    public class UpstreamTests
    {
        [Fact]
        public void BoardGoesFromHermesUpstreamOntoTheSmemaMachineAndIntoTheQueue()
        {
            int theMark = Line.UpstreamSession();
            Assert.Equal("Printer", Line.Status().Upstream.MachineId);

            // Raising the SMEMA ready signal makes the adaptor tell the upstream machine it is
            // ready.
            Line.Fire(Line.MachineReady, "value=1");
            Line.WaitFor(theMark, Line.UpOut, "<MachineReady FailedBoard=\"0\"");
            // FailedBoard 1 raises the ordinary board signal; the next test shows FailedBoard 2
            // using the failed-board one.
            Line.Fire(Line.UpIn, Line.Hermes("<BoardAvailable BoardId=\"u1\" FailedBoard=\"1\" />"));
            Line.WaitFor(theMark, "SMEMABoardAvailableEvent", "value=1");
            Line.WaitFor(theMark, Line.UpOut, "<StartTransport BoardId=\"u1\"");

            // The SMEMA machine dropping ready means it took the board, so the adaptor stops
            // transport and queues u1.
            Line.Fire(Line.MachineReady, "value=0");
            Line.WaitFor(theMark, Line.UpOut, "<StopTransport TransferState=\"3\" BoardId=\"u1\"");
            Assert.Contains(Line.Status().BoardQueue, b => b.BoardId == "u1");

            // A fresh mark means only a lowering fired after TransportFinished counts.
            int theFinish = Line.Mark();
            Line.Fire(Line.UpIn, Line.Hermes("<TransportFinished TransferState=\"3\" BoardId=\"u1\" />"));
            Line.WaitFor(theFinish, "SMEMABoardAvailableEvent", "value=0");
            // The drop of the ready signal must not have started a second transport.
            Assert.Single(Line.Sent(theMark, Line.UpOut), v => v.Contains("<StartTransport"));
            Line.ClearQueue();
        }

        [Fact]
        public void FailedBoardIsOfferedOnItsOwnSignalAndRevoked()
        {
            int theMark = Line.UpstreamSession();

            Line.Fire(Line.UpIn, Line.Hermes("<BoardAvailable BoardId=\"u2\" FailedBoard=\"2\" />"));
            Line.WaitFor(theMark, "SMEMAFailedBoardAvailableEvent", "value=1");
            Assert.Equal("u2", Line.Status().UpstreamBoard);

            // A revoke lowers the failed-board signal and clears the upstream board to an empty
            // string. The ordinary board signal is never raised.
            Line.Fire(Line.UpIn, Line.Hermes("<RevokeBoardAvailable />"));
            Line.WaitFor(theMark, "SMEMAFailedBoardAvailableEvent", "value=0");
            Assert.Equal("", Line.Status().UpstreamBoard);
            Assert.Empty(Line.Sent(theMark, "SMEMABoardAvailableEvent"));
        }

        [Fact]
        public void LostProviderOrUnexpectedMessageEndsTheLinkUntilTheSocketIsBack()
        {
            int theMark = Line.UpstreamSession();
            // A lost provider on the read socket drops the upstream link.
            Line.Fire(Line.UpIn, "EventProviderDisconnected");
            Assert.Null(Line.Status().Upstream);
            // Raised while the link is down, so it must not yet produce MachineReady.
            Line.Fire(Line.MachineReady, "value=1");

            int theBack = Line.Mark();
            // Any message arriving again makes the adaptor restart the handshake with its
            // ServiceDescription.
            Line.Fire(Line.UpIn, Line.Hermes("<Notification NotificationCode=\"1\" Severity=\"3\" Description=\"back\" />"));
            Line.WaitFor(theBack, Line.UpOut, "<ServiceDescription");
            Assert.DoesNotContain(Line.Sent(theMark, Line.UpOut), v => v.Contains("<MachineReady"));

            Line.Fire(Line.UpIn, Line.Hermes("<ServiceDescription MachineId=\"Printer\" LaneId=\"1\" Version=\"1.2\"><SupportedFeatures /></ServiceDescription>"));
            // Once the machine describes itself, the signal raised earlier is reported.
            Line.WaitFor(theBack, Line.UpOut, "<MachineReady");

            // TransportFinished while no board is even offered
            Line.Fire(Line.UpIn, Line.Hermes("<TransportFinished TransferState=\"3\" BoardId=\"x\" />"));
            // TransportFinished with nothing offered also ends the link, and a BoardAvailable that
            // follows is not taken up.
            Assert.Null(Line.Status().Upstream);
            Line.Fire(Line.UpIn, Line.Hermes("<BoardAvailable BoardId=\"u3\" FailedBoard=\"1\" />"));
            Assert.Equal("", Line.Status().UpstreamBoard);
            // Lowers the signal so later sessions start with it low.
            Line.Fire(Line.MachineReady, "value=0");
        }

        [Fact]
        public void CheckAliveIsAnsweredAndPingedAndLeavingTheModeIsNotified()
        {
            int theMark = Line.UpstreamSession();

            Line.Fire(Line.UpIn, Line.Hermes("<CheckAlive Type=\"1\" Id=\"ping-7\" />"));
            Line.WaitFor(theMark, Line.UpOut, "<CheckAlive Type=\"2\" Id=\"ping-7\"");
            // The adaptor also pings on its own; 8 seconds are allowed for that ping.
            Line.WaitFor(theMark, Line.UpOut, "<CheckAlive Type=\"1\"", 8);

            // Leaving adaptor mode tells the upstream machine the adaptor has been disabled.
            Line.Mode(false);
            Line.WaitFor(theMark, Line.UpOut, "Description=\"SMEMA Hermes Adaptor has been disabled\"");
        }
    }
}

/*
 * With adaptor mode off, the extension relays Hermes messages between the upstream and downstream
 * sockets. It also fires a per-message event such as UpstreamBoardAvailable with the message's
 * attributes as pairs. These tests also check that unparsable XML is dropped, and that scan events
 * add boards to the queue.
 */
using System.Linq;
using Xunit;

namespace MultiPlug.Ext.Hermes.Tests
{
    public class PassThroughTests
    {
        [Fact]
        public void MessagesAreRelayedBothWaysEachWithItsEvent()
        {
            Line.Mode(false);
            int theMark = Line.Mark();

            Line.Fire(Line.UpIn, Line.Hermes("<BoardAvailable BoardId=\"p1\" FailedBoard=\"1\" TopBarcode=\"T-1\" Length=\"120.5\" />"));
            Line.WaitFor(theMark, Line.DownOut, "<BoardAvailable BoardId=\"p1\"");
            // The flattened attributes keep their pairs separated by &, so both the barcode and
            // the id are matched as whole pairs.
            Assert.Contains("BoardId=p1&", Line.WaitFor(theMark, "UpstreamBoardAvailable", "TopBarcode=T-1&"));

            Line.Fire(Line.DownIn, Line.Hermes("<StopTransport TransferState=\"2\" BoardId=\"p1\" />"));
            Line.WaitFor(theMark, Line.UpOut, "<StopTransport TransferState=\"2\" BoardId=\"p1\"");
            // The exact text shows the event carries just BoardId and TransferState, in that
            // order.
            Assert.Equal("BoardId=p1&TransferState=2", Line.WaitFor(theMark, "DownstreamStopTransport", "p1"));
        }

        [Fact]
        public void MalformedMessageIsDropped()
        {
            Line.Mode(false);
            int theMark = Line.Mark();

            // The envelope is never closed, so the message cannot be parsed.
            Line.Fire(Line.UpIn, "value=<Hermes><BoardAvailable BoardId=\"bad\"");
            Line.Fire(Line.UpIn, Line.Hermes("<CheckAlive Type=\"1\" Id=\"after\" />"));
            // Waiting for the valid message after it shows the bad one has already been handled,
            // so its absence below is meaningful.
            Line.WaitFor(theMark, Line.DownOut, "<CheckAlive Type=\"1\" Id=\"after\"");
            Assert.DoesNotContain(Line.Sent(theMark, Line.DownOut), v => v.Contains("bad"));
            Assert.Empty(Line.Sent(theMark, "UpstreamBoardAvailable"));
        }

        [Fact]
        public void ScannedBoardIdJoinsTheQueue()
        {
            Line.ClearQueue();
            // An empty board id adds nothing, and pairs under other keys are ignored; only the
            // value key is read as BoardId here.
            Line.Fire("ManualBoardScan", "value=");
            Line.Fire("ManualBoardScan", "other=x&value=scan-1");
            Assert.Equal(new[] { "scan-1" }, Line.Status().BoardQueue.Select(b => b.BoardId));
            Line.ClearQueue();

            int theMark = Line.DownstreamSession();
            // Maps extra keys so a scan can carry barcode, length and failed flag. failed=1 is
            // sent out as FailedBoard 1 and FlippedBoard defaults to 0.
            Line.Host.Post("settings/scanstation", "ScanSubscriptionId=ManualBoardScan&BoardIdKey=value&TopBarcodeKey=top&LengthKey=length&FailedBoardKey=failed");
            Line.Fire("ManualBoardScan", "value=scan-2&top=T-2&length=120.5&failed=1");
            Line.Fire(Line.DownIn, Line.Hermes("<MachineReady FailedBoard=\"0\" />"));
            Line.Fire(Line.BoardAvailable, "value=1");
            Line.WaitFor(theMark, Line.DownOut, "<BoardAvailable BoardId=\"scan-2\" FailedBoard=\"1\" FlippedBoard=\"0\" TopBarcode=\"T-2\" Length=\"120.5\"");
            Line.Fire(Line.BoardAvailable, "value=0");
            // Restores the scan settings the other tests expect.
            Line.Host.Post("settings/scanstation", "ScanSubscriptionId=ManualBoardScan&BoardIdKey=value");
            Line.ClearQueue();
        }
    }
}

/*
 * Tests the adaptor's downstream side. Each test opens a downstream session on the shared Line
 * host, fires Hermes messages on down-in and SMEMA signals on their subscription ids, then polls
 * the payloads fired since its mark for the expected down-out output. Offer and Transport hold the
 * common handshake: queue a board, get MachineReady, raise a SMEMA board signal and expect
 * BoardAvailable, then StartTransport, the machine-ready pulse and TransportFinished. Tests lower
 * the signals and empty the queue they used, because state in the one host carries over to later
 * tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace MultiPlug.Ext.Hermes.Tests
{
    public class DownstreamTests
    {
        /// <summary>
        /// All three steps come before the wait. A board, downstream readiness and a raised signal
        /// are each needed for BoardAvailable to appear. With the signal but an empty queue, the
        /// next test shows it is not sent.
        /// </summary>
        private static void Offer(int theMark, string theBoardForm, string theSignal, string theExpected)
        {
            Line.Host.Post("apps/hermes-status/board/new", theBoardForm);
            Line.Fire(Line.DownIn, Line.Hermes("<MachineReady FailedBoard=\"0\" />"));
            Line.Fire(theSignal, "value=1");
            Line.WaitFor(theMark, Line.DownOut, theExpected);
        }

        /// <summary>
        /// StartTransport should raise the SMEMA machine-ready event. Dropping theSignal to 0, as
        /// the SMEMA machine does once the board has left, should then lower it and yield
        /// TransportFinished with TransferState 3. Every wait searches from the session's mark, so
        /// a matching payload fired anywhere in the session satisfies it.
        /// </summary>
        private static void Transport(int theMark, string theSignal, string theBoardId)
        {
            Line.Fire(Line.DownIn, Line.Hermes("<StartTransport BoardId=\"" + theBoardId + "\" />"));
            Line.WaitFor(theMark, "SMEMAMachineReadyEvent", "value=1");
            Line.Fire(theSignal, "value=0");
            Line.WaitFor(theMark, "SMEMAMachineReadyEvent", "value=0");
            Line.WaitFor(theMark, Line.DownOut, "<TransportFinished TransferState=\"3\" BoardId=\"" + theBoardId + "\"");
        }

        [Fact]
        public void QueuedBoardGoesFromTheSmemaMachineToHermesDownstream()
        {
            // The mark is taken before the ServiceDescription exchange, so the later waits look at
            // everything fired in the session.
            int theMark = Line.DownstreamSession();
            Assert.Equal("Oven", Line.Status().Downstream.MachineId);
            // A CheckAlive request (Type 1) must be answered with Type 2 carrying the same Id.
            Line.Fire(Line.DownIn, Line.Hermes("<CheckAlive Type=\"1\" Id=\"down-ping\" />"));
            Line.WaitFor(theMark, Line.DownOut, "<CheckAlive Type=\"2\" Id=\"down-ping\"");

            Offer(theMark, "BoardId=d1&TopBarcode=TOP-1", Line.BoardAvailable, "<BoardAvailable BoardId=\"d1\"");

            Transport(theMark, Line.BoardAvailable, "d1");
            // After transport the board leaves the queue and its id becomes the current downstream
            // board.
            Assert.Empty(Line.Status().BoardQueue);
            Assert.Equal("d1", Line.Status().DownstreamBoard);

            // The queued barcode is TOP-1 and the query uses top-1, so the lookup is expected to
            // ignore case.
            Line.Fire(Line.DownIn, Line.Hermes("<QueryBoardInfo TopBarcode=\"top-1\" />"));
            Line.WaitFor(theMark, Line.DownOut, "<SendBoardInfo BoardId=\"d1\"");
            // An unknown barcode still gets a reply carrying that barcode, but with no BoardId in
            // it.
            Line.Fire(Line.DownIn, Line.Hermes("<QueryBoardInfo TopBarcode=\"unknown\" />"));
            Assert.DoesNotContain("BoardId", Line.WaitFor(theMark, Line.DownOut, "TopBarcode=\"unknown\""));
            Line.Fire(Line.DownIn, Line.Hermes("<StopTransport TransferState=\"3\" BoardId=\"d1\" />"));
        }

        [Fact]
        public void BoardOfferedWithNoneQueuedIsNotifiedThenSentOnceQueuedOrRevoked()
        {
            int theMark = Line.DownstreamSession();
            // The machine is ready and the signal is high, but DownstreamSession emptied the
            // queue.
            Line.Fire(Line.DownIn, Line.Hermes("<MachineReady FailedBoard=\"0\" />"));
            Line.Fire(Line.BoardAvailable, "value=1");
            // With nothing to offer, the UI is notified instead, and no BoardAvailable goes
            // downstream.
            Line.WaitFor(theMark, "HermesUIStatusUpdate", "Notification=Display&FailedBoard=false");
            Assert.DoesNotContain(Line.Sent(theMark, Line.DownOut), v => v.Contains("<BoardAvailable"));

            // Queuing a board while the signal is still high sends BoardAvailable without another
            // signal edge.
            Line.Host.Post("apps/hermes-status/board/new", "BoardId=d2");
            Line.WaitFor(theMark, Line.DownOut, "<BoardAvailable BoardId=\"d2\"");

            // Lowering the signal before any StartTransport withdraws the offer.
            Line.Fire(Line.BoardAvailable, "value=0");
            Line.WaitFor(theMark, Line.DownOut, "<RevokeBoardAvailable");
            // d2 was never transported and is still queued, so it is removed for the later tests.
            Line.ClearQueue();
        }

        [Fact]
        public void FailedBoardIsSentAsFailedAndTransported()
        {
            int theMark = Line.DownstreamSession();
            // The failed-board signal marks the offer with FailedBoard 2.
            Offer(theMark, "BoardId=d3", Line.FailedBoardAvailable, "<BoardAvailable BoardId=\"d3\" FailedBoard=\"2\"");

            // The same transport sequence, ended by dropping the failed-board signal instead.
            Transport(theMark, Line.FailedBoardAvailable, "d3");
            Assert.Empty(Line.Status().BoardQueue);
        }

        [Fact]
        public void StartTransportBeforeAnyBoardIsOfferedIsIgnored()
        {
            int theMark = Line.DownstreamSession();
            Line.Fire(Line.DownIn, Line.Hermes("<MachineReady FailedBoard=\"0\" />"));
            // StartTransport with no offer outstanding must not raise SMEMA machine-ready.
            Line.Fire(Line.DownIn, Line.Hermes("<StartTransport BoardId=\"d4\" />"));
            Assert.Empty(Line.Sent(theMark, "SMEMAMachineReadyEvent"));
        }

        // The first MachineReady replays the SMEMA signal that was fired before: a fresh host, as Core is a singleton.
        [Fact]
        public void BoardOfferedBeforeTheFirstMachineReadyIsTransported()
        {
            // A separate host process is driven through stdin lines and watched through stdout, so
            // its extension starts with no earlier state.
            var theHost = new Process { StartInfo = new ProcessStartInfo("mono", "MultiPlug.Host.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            } };
            var theOutput = new StringBuilder();
            // Output lines arrive on another thread, and the polling loop below reads the same
            // builder, so both sides lock it.
            theHost.OutputDataReceived += (sender, e) => { lock (theOutput) theOutput.AppendLine(e.Data); };
            theHost.Start();
            theHost.BeginOutputReadLine();

            // The signal is raised before any subscription uses it. The downstream form below
            // swaps the board-available id for smema-early, so the settings subscribe afterwards.
            theHost.StandardInput.WriteLine("smema-early value=1");
            theHost.StandardInput.WriteLine("POST settings/downstream " + Line.DownstreamForm(Line.DownOut).Replace(Line.BoardAvailable, "smema-early"));
            // Adaptor mode is switched on only after the signal and the downstream settings are in
            // place.
            theHost.StandardInput.WriteLine("POST settings " + Line.HomeForm(true, "1.2"));
            theHost.StandardInput.WriteLine("down-in " + Line.Hermes("<ServiceDescription MachineId=\"Oven\" LaneId=\"1\" Version=\"1.2\"><SupportedFeatures /></ServiceDescription>"));
            theHost.StandardInput.WriteLine("POST apps/hermes-status/board/new BoardId=c1");
            // The first MachineReady must pick up the signal that was already high and offer c1.
            theHost.StandardInput.WriteLine("down-in " + Line.Hermes("<MachineReady FailedBoard=\"0\" />"));
            theHost.StandardInput.WriteLine("down-in " + Line.Hermes("<StartTransport BoardId=\"c1\" />"));
            // Dropping the signal completes the transport of c1.
            theHost.StandardInput.WriteLine("smema-early value=0");

            bool isFinished = false;
            // Polls up to 500 times at 20 ms, about 10 seconds, for the TransportFinished line.
            for (int i = 0; i < 500 && !isFinished; i++)
            {
                Thread.Sleep(20);
                lock (theOutput) isFinished = theOutput.ToString().Contains("<TransportFinished TransferState=\"3\" BoardId=\"c1\"");
            }
            // The host is told to quit either way. On failure, the collected output is the
            // assertion message.
            theHost.StandardInput.WriteLine("quit");
            theHost.WaitForExit(5000);
            Assert.True(isFinished, theOutput.ToString());
        }
    }
}

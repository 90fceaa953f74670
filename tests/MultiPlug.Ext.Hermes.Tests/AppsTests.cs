/*
 * Drives the extension's views through the GET and POST routes of Line.Host and checks what comes
 * back: status codes, templates, models, subscriptions, events and raw bytes. Board queue state
 * lives on past a single test, which is why the queue test first calls Line.ClearQueue.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using MultiPlug.Ext.Hermes.Models.Apps;
using Xunit;

namespace MultiPlug.Ext.Hermes.Tests
{
    public class AppsTests
    {
        [Fact]
        public void StatusAppQueuesAndDeletesBoards()
        {
            // Runs first because the later Single and Empty checks count every board in the queue,
            // including any left by another test.
            Line.ClearQueue();
            Assert.Equal(HttpStatusCode.OK, Line.Host.Post("apps/hermes-status/board/new", "BoardId=a1").StatusCode);
            // A blank BoardId gets 422 and adds nothing, so the queue still holds only a1.
            Assert.Equal((HttpStatusCode)422, Line.Host.Post("apps/hermes-status/board/new", "BoardId=").StatusCode);

            var theHome = Line.Host.Get("apps/hermes-status");
            Assert.Equal("Hermes_Status_Home", theHome.Template);
            Assert.Equal("HermesUIStatusUpdate", theHome.Subscriptions.Single().Id);
            var theBoard = ((HermesStatus)theHome.Model).BoardQueue.Single();
            Assert.Equal("a1", theBoard.BoardId);

            // The delete route takes the board's Guid from the query string.
            Line.Host.Get("apps/hermes-status/board/delete?id=" + theBoard.Guid);
            Assert.Empty(Line.Status().BoardQueue);
        }

        [Fact]
        public void SmemaMimicAndMonitorPagesGiveTheirModels()
        {
            var theMimic = Line.Host.Get("apps/hermes-status/smemamimic");
            Assert.Equal("Hermes_SMEMAmimic", theMimic.Template);
            // Assert.Equal on sequences compares element by element, so the three event ids must
            // also come in this order.
            Assert.Equal(new[] { Line.MachineReady, Line.BoardAvailable, Line.FailedBoardAvailable }, theMimic.Events.Select(e => e.Id));
            Assert.Equal("SMEMAMachineReadyEvent", ((SMEMAmimic)theMimic.Model).SMEMAMachineReadyEventId);

            var theMonitor = Line.Host.Get("apps/hermes-monitor");
            Assert.Equal("Hermes_Monitor_Home", theMonitor.Template);
            Assert.Equal("Adaptor", ((HermesStatus)theMonitor.Model).ServiceDescription.MachineId);
        }

        [Fact]
        public void AssetsServeTheImageAndFilesUnderTheBaseFolder()
        {
            var theImage = Line.Host.Get("endpoint/images/hermes-small.png");
            Assert.Equal("image/png", theImage.MediaType);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, theImage.RawBytes.Take(4));

            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "css"));
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "css", "hermes.css"), "h3 { }");
            // secret.css sits beside the css folder, not inside it, so the request through css/../
            // below can only reach it by climbing out of that folder.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "secret.css"), "no");
            var theStyle = Line.Host.Get("endpoint/css/hermes.css");
            Assert.Equal("text/css", theStyle.MediaType);
            Assert.Equal("h3 { }", System.Text.Encoding.UTF8.GetString(theStyle.RawBytes));
            Assert.Equal(HttpStatusCode.NotFound, Line.Host.Get("endpoint/css/missing.css").StatusCode);
            // A path that climbs out of css gets 404 even though the file exists.
            Assert.Equal(HttpStatusCode.NotFound, Line.Host.Get("endpoint/css/../secret.css").StatusCode);
        }
    }
}

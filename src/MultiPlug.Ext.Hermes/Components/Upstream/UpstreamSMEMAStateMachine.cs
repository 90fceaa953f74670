/*
 * Turns edges of a SMEMA Machine Ready level, read from the "value" pair of each payload, into
 * events, and holds at most one board in transport at a time. m_MachineReady keeps the last level
 * and m_Transporting the claimed board. On(BoardAvailableData) claims a board, the next falling
 * edge finishes it after TransportFinishedDelay, and On(TransportFinishedData) and
 * On(ServiceDescriptionData) raise MachineReady again while the level is still high.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Models.HermesStandard;

namespace MultiPlug.Ext.Hermes.Components.Upstream
{
    // The SMEMA Machine Ready signal of the machine that takes the boards from the upstream link.
    public class UpstreamSMEMAStateMachine : EventConsumer
    {
        public event EventHandler MachineReady;
        public event EventHandler MachineNotReady;
        public event EventHandler<BoardAvailableData> TransportFinished;

        public int TransportFinishedDelay { get; set; }

        private bool m_MachineReady;
        private BoardAvailableData m_Transporting;

        public override void OnEvent(Payload thePayload)
        {
            Pair theValue = thePayload.Pairs.FirstOrDefault(p => p.Type.Equals("value", StringComparison.OrdinalIgnoreCase));
            // Only "1" reads as ready; "0", "true" or any other text reads as not ready. A level
            // equal to the stored one is a repeat and is dropped, so two "1" payloads raise
            // MachineReady once.
            if (theValue == null || (theValue.Value == "1") == m_MachineReady)
            {
                return;
            }

            m_MachineReady = !m_MachineReady;

            if (m_MachineReady)
            {
                MachineReady?.Invoke(this, EventArgs.Empty);
            }
            else if (m_Transporting != null)
            {
                BoardAvailableData theBoard = m_Transporting;
                m_Transporting = null;
                // This falling edge raises no MachineNotReady. The event comes later, from the
                // continuation, after TransportFinishedDelay milliseconds; Task.Delay waits
                // forever on -1 and throws on anything lower.
                Task.Delay(TransportFinishedDelay).ContinueWith(t => TransportFinished?.Invoke(this, theBoard));
            }
            else
            {
                MachineNotReady?.Invoke(this, EventArgs.Empty);
            }
        }

        public void On(ServiceDescriptionData theServiceDescription)
        {
            OfferMachineReady();
        }

        // Whether the SMEMA machine takes the board now; if it does, the transport is under way.
        public bool On(BoardAvailableData theBoardAvailable)
        {
            if (!m_MachineReady || m_Transporting != null)
            {
                return false;
            }

            m_Transporting = theBoardAvailable;
            return true;
        }

        public void On(TransportFinishedData theTransportFinished)
        {
            m_Transporting = null;
            OfferMachineReady();
        }

        private void OfferMachineReady()
        {
            if (m_MachineReady)
            {
                MachineReady?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

/*
 * Tracks the SMEMA side of a downstream handover as a state machine fed by two level signals, good
 * board and failed board, each carried as a payload whose value pair is 1 for high and anything
 * else for low. The good signal arrives through OnEvent as an EventConsumer, and the failed signal
 * through the DownstreamSMEMAProxy event. Hermes MachineReady, StartTransport and StopTransport
 * come in through the On overloads, and the end of a transport dequeues the head of the shared
 * ObservedBoardQueue. After signals and queue changes, CheckStateLogic decides whether to offer
 * the queued board or report a detected board, which it does only while a MachineReady is held.
 */
using System;
using System.Linq;

using MultiPlug.Base.Exchange;
using MultiPlug.Ext.Hermes.Components.Utils;
using MultiPlug.Ext.Hermes.Models.HermesStandard;

namespace MultiPlug.Ext.Hermes.Components.Downstream
{
    public class DownstreamSMEMAStateMachine : EventConsumer
    {
        public event EventHandler<BoardAvailableData> BoardAvailable;
        public event EventHandler BoardNotAvailable;
        public event EventHandler<BoardAvailableData> FailedBoardAvailable;
        public event EventHandler<BoardAvailableData> TransportFinished;
        public event EventHandler<BoardAvailableData> BoardDetected;

        /// <summary>
        /// Unknown is the starting state and is left by a signal or the first MachineReady.
        /// AvailableAndReady waits for a rising signal, the two board states wait for
        /// StartTransport, and Transporting ends on StopTransport or on either signal falling.
        /// </summary>
        private enum ProcessState
        {
            Unknown,
            AvailableAndReady,
            BoardAvailable,
            FailedBoardAvailable,
            Transporting
        }

        /// <summary>
        /// Non-null while the peer's MachineReady is held; it is cleared at the end of each
        /// transport, so the next board waits for a fresh MachineReady.
        /// </summary>
        private MachineReadyData m_MachineReady;
        private ObservedBoardQueue m_BoardQueue;

        private ProcessState m_TransportState;

        private DownstreamSMEMAProxy m_FailedProxy;

        public DownstreamSMEMAStateMachine(DownstreamSMEMAProxy theFailedProxy, ObservedBoardQueue theBoardQueue)
        {
            m_BoardQueue = theBoardQueue;
            theFailedProxy.OnEventProxy += OnFailedBoardReceive;
            m_FailedProxy = theFailedProxy;
            theBoardQueue.Changed += OnBoardQueue_Changed;
        }

        private void OnBoardQueue_Changed(object sender, BoardAvailableData[] e)
        {
            CheckStateLogic();
        }

        public override void OnEvent(Payload e)
        {
            // A payload without a value pair is ignored entirely and triggers no state check.
            var ev = e.Pairs.FirstOrDefault(p => p.Type.Equals("value", StringComparison.OrdinalIgnoreCase));
            if(ev is null)
            {
                return;
            }
            
            // Only the exact string 1 counts as high; 0, an empty string or any other value is
            // treated as low.
            if (ev.Value == "1")
            {
                OnGoodBoardHigh();
            }
            else
            {
                OnGoodBoardLow();
            }

            CheckStateLogic();
        }

        public void OnFailedBoardReceive(object sender, Payload e)
        {
            var ev = e.Pairs.FirstOrDefault(p => p.Type.Equals("value", StringComparison.OrdinalIgnoreCase));
            if (ev is null)
            {
                return;
            }
            if (ev.Value == "1")
            {
                OnBadBoardHigh();
            }
            else
            {
                OnBadBoardLow();
            }

            CheckStateLogic();
        }

        /// <summary>
        /// A rising good signal is taken only from Unknown or AvailableAndReady, and it is ignored
        /// while a failed board is offered or a transport runs.
        /// </summary>
        private void OnGoodBoardHigh()
        {
            switch (m_TransportState)
            {
                case ProcessState.Unknown:
                case ProcessState.AvailableAndReady:
                        m_TransportState = ProcessState.BoardAvailable;                    
                    break;
            }
        }

        /// <summary>
        /// From Transporting, a falling good signal completes the transport just as StopTransport
        /// does; from a board state, it withdraws the offer through BoardNotAvailable.
        /// </summary>
        private void OnGoodBoardLow()
        {
            switch (m_TransportState)
            {
                case ProcessState.Unknown:
                case ProcessState.BoardAvailable:
                    m_TransportState = ProcessState.AvailableAndReady;      
                    // Cancel any board available.
                    BoardNotAvailable?.Invoke(this, EventArgs.Empty);
                    break;
                case ProcessState.Transporting:
                    m_TransportState = ProcessState.AvailableAndReady;
                    m_MachineReady = null;
                    TransportFinished?.Invoke(this, m_BoardQueue.Dequeue());
                    break;
                case ProcessState.AvailableAndReady:
                case ProcessState.FailedBoardAvailable:
                default:
                    return;
            }
        }

        /// <summary>
        /// Mirrors OnGoodBoardHigh for the failed signal, so whichever signal rises first holds the
        /// state until it falls.
        /// </summary>
        private void OnBadBoardHigh()
        {
            switch (m_TransportState)
            {
                case ProcessState.Unknown:
                case ProcessState.AvailableAndReady:
                        m_TransportState = ProcessState.FailedBoardAvailable;
                    break;
            }
        }

        /// <summary>
        /// Mirrors OnGoodBoardLow, so a falling failed signal also ends a transport that was
        /// started from a good board.
        /// </summary>
        private void OnBadBoardLow()
        {
            switch (m_TransportState)
            {
                case ProcessState.Unknown:
                case ProcessState.FailedBoardAvailable:
                    m_TransportState = ProcessState.AvailableAndReady;
                    BoardNotAvailable?.Invoke(this, EventArgs.Empty);
                    break;
                case ProcessState.Transporting:
                    m_TransportState = ProcessState.AvailableAndReady;
                    m_MachineReady = null;
                    TransportFinished?.Invoke(this, m_BoardQueue.Dequeue());
                    break;
                case ProcessState.AvailableAndReady:
                case ProcessState.BoardAvailable:
                default:
                    return;
            }
        }

        /// <summary>
        /// Stores the peer's readiness. On the first call, in Unknown, it replays the cached good
        /// payload and then the failed one so a level that was already high is not lost. The
        /// replays see m_MachineReady set, so a board can be offered at once. If the good cache was
        /// high, the failed replay is ignored. With neither high, the state becomes
        /// AvailableAndReady. Later calls only run CheckStateLogic again.
        /// </summary>
        public void On(MachineReadyData theMachineReady)
        {
            m_MachineReady = theMachineReady;

            if(m_TransportState == ProcessState.Unknown)
            {
                var aValue = GetCachedValue();
                if(aValue is object)
                {
                    OnEvent(aValue);
                }
                var aFailedValue = m_FailedProxy.Cache();
                if (aFailedValue != null)
                {
                    OnFailedBoardReceive(this, aFailedValue);
                }
                if (m_TransportState == ProcessState.Unknown)
                {
                    m_TransportState = ProcessState.AvailableAndReady;
                }
            }
            else
            { 
                CheckStateLogic();
            }
        }

        /// <summary>
        /// Starts a transport only while a good or failed board is offered; in any other state the
        /// request is ignored.
        /// </summary>
        public void On(StartTransportData theStartTransport)
        {
            switch (m_TransportState)
            {
                case ProcessState.BoardAvailable:
                case ProcessState.FailedBoardAvailable:
                        m_TransportState = ProcessState.Transporting;                   
                    break;
            }
        }
        /// <summary>
        /// Ends a transport by dequeuing the head board, passing it with TransportFinished and
        /// clearing readiness.
        /// </summary>
        public void On(StopTransportData theStopTransport)
        {
            switch (m_TransportState)
            {
                case ProcessState.Transporting:
                    m_TransportState = ProcessState.AvailableAndReady;
                    m_MachineReady = null;
                    // Complete transport
                    TransportFinished?.Invoke(this, m_BoardQueue.Dequeue());
                    break;
            }
        }

        /// <summary>
        /// Acts only while MachineReady is held and a board signal is high. It offers the head of
        /// the queue, marking it failed with FailedBoard 2 when the failed signal is high, or it
        /// reports a generated board with a new Guid when the queue is empty. It runs after each
        /// signal and each queue change, so in these states the same announcement is raised again
        /// on each call.
        /// </summary>
        private void CheckStateLogic()
        {
            if (m_MachineReady != null)
            {
                switch (m_TransportState)
                {
                    case ProcessState.BoardAvailable:
                    case ProcessState.FailedBoardAvailable:
                        {
                            // Try to find an existing board instead of creating a new one.
                            BoardAvailableData aQueuedBoard = m_BoardQueue.Peek();
                            if (aQueuedBoard is object)
                            {
                                switch (m_TransportState)
                                {
                                    case ProcessState.BoardAvailable:
                                        BoardAvailable?.Invoke(this, aQueuedBoard);
                                        break;

                                    case ProcessState.FailedBoardAvailable:
                                        // This sets the flag on the queued object itself, so the
                                        // flag stays set if the board is offered again.
                                        aQueuedBoard.BoardAvailable.FailedBoard = 2;
                                        FailedBoardAvailable?.Invoke(this, aQueuedBoard);
                                        break;
                                }
                            }
                            else
                            {
                                switch (m_TransportState)
                                {
                                    case ProcessState.BoardAvailable:
                                        {
                                            // The generated board is only reported and is not
                                            // added to the queue here.
                                            var aBoardAvailable = new BoardAvailableData
                                            {
                                                Guid = Guid.NewGuid().ToString(),
                                                BoardAvailable = new Board()
                                            };
                                            BoardDetected?.Invoke(this, aBoardAvailable);
                                        }
                                        break;

                                    case ProcessState.FailedBoardAvailable:
                                        var aFailedBoardAvailable = new BoardAvailableData
                                        {
                                            Guid = Guid.NewGuid().ToString(),
                                            BoardAvailable = new Board { FailedBoard = 2 }
                                        };
                                        BoardDetected?.Invoke(this, aFailedBoardAvailable);
                                        break;
                                }
                            }
                        }
                        break;
                }
            }
        }
    }
}

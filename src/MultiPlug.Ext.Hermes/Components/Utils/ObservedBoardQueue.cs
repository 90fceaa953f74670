/*
 * Wraps a FIFO queue of available boards and raises Changed with a snapshot of its contents after
 * each change.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MultiPlug.Ext.Hermes.Models.HermesStandard;

namespace MultiPlug.Ext.Hermes.Components.Utils
{
    public class ObservedBoardQueue
    {
        /// <summary>
        /// Handlers get an array copy of the queue in order, head first, not the live queue.
        /// </summary>
        public event EventHandler<BoardAvailableData[]> Changed;
        
        /// <summary>
        /// Returns null on an empty queue and then raises no Changed event.
        /// </summary>
        public BoardAvailableData Dequeue()
        {
            BoardAvailableData oBoard = null;
            if (m_Queue.Count > 0)
            {
                oBoard = m_Queue.Dequeue();                
                Changed?.Invoke(this, m_Queue.ToArray());
            }

            return oBoard;
        }

        public void Enqueue(BoardAvailableData item)
        {
            m_Queue.Enqueue(item);
            Changed?.Invoke(this, m_Queue.ToArray());
        }

        public BoardAvailableData Peek()
        {
            BoardAvailableData oBoard = null;
            if (m_Queue.Count > 0)
            {
                oBoard = m_Queue.Peek();
            }

            return oBoard;
        }

        /// <summary>
        /// Rebuilds the queue without every entry whose Guid matches the item's, keeping the order
        /// of the rest; Changed fires even when nothing matched.
        /// </summary>
        public void Remove(BoardAvailableData item)
        {   
            m_Queue = new Queue<BoardAvailableData>(m_Queue.Where(b => b.Guid != item.Guid));
            Changed?.Invoke(this, m_Queue.ToArray());
        }

        private Queue<BoardAvailableData> m_Queue = new Queue<BoardAvailableData>();

    }
}

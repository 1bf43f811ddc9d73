/*
 * Keeps idle SocketAsyncEventArgs in a locked FIFO, so a connection can borrow one on accept and
 * hand it back on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
 
namespace ObleRen
{
    public class SocketAsyncEventArgsPool
    {
        //池中的SocketAsyncEventArgs数组
        private Queue<SocketAsyncEventArgs> m_pool;
 
        public SocketAsyncEventArgsPool(int capacity)
        {
            // The capacity only presizes the queue; it does not cap how many items can be pushed.
            this.m_pool = new Queue<SocketAsyncEventArgs>(capacity);
        }      
        // Add a SocketAsyncEventArg instance to the pool
        //
        // <param name="item">SocketAsyncEventArgs instance to add to the pool</param>
        public void Push(SocketAsyncEventArgs item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("Items added to a SocketAsyncEventArgsPool cannot be null");
            }
            lock (m_pool)
            {
                m_pool.Enqueue(item);
            }
        }
 
        // Removes a SocketAsyncEventArgs instance from the pool and returns the object removed from the pool
        //
        // <returns>SocketAsyncEventArgs removed from the pool</returns>
        public SocketAsyncEventArgs Pop()
        {
            lock (m_pool)
            {
                // Dequeue throws InvalidOperationException on an empty pool; callers must keep Pop
                // calls within the number of pushed items.
                return m_pool.Dequeue();
            }
        }
 
        // The number of SocketAsyncEventArgs instances in the pool
        public int Count
        {
            // Count and Clear do not take the lock, so they are only consistent while no other
            // thread pushes or pops.
            get { return this.m_pool.Count; }
        }
        /// <summary>
        /// 清除
        /// </summary>
        public void Clear()
        {
            this.m_pool.Clear();
        }
    }
}

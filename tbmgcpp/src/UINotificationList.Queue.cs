/*
 * Queues notification items: Enqueue adds an item under a lock on the queue and then sets m_Evt,
 * and Dequeue hands items back oldest first, returning null once none is left. m_NotifCnt is
 * changed only while that lock is held, in step with each add, take and clear, so it tracks the
 * queue's size; ReleaseResources empties both and closes the event handle.
 */
using System;
using System.Collections.Generic;

namespace tbmgcpp
{
    public partial class UINotificationList
    {
        public unsafe UINotificationList()
        {
            m_NotificationQueue = new Queue<tbNotificationItem>();
            m_Evt = Module1.CreateEvent(false);
            m_NotifCnt = 0;
        }

        /// <summary>
        /// Queues a notification and signals the event.
        /// </summary>
        public unsafe void Enqueue(tbNotificationItem item)
        {
            lock (m_NotificationQueue)
            {
                m_NotificationQueue.Enqueue(item);
                ++m_NotifCnt;
            }
            // The event is set after the lock is released and the item is already queued, so a
            // thread woken by it finds the item.
            Module1.SetEvent(m_Evt);
        }

        /// <summary>
        /// The oldest notification, or null when none is waiting.
        /// </summary>
        public tbNotificationItem Dequeue()
        {
            lock (m_NotificationQueue)
            {
                if (m_NotificationQueue.Count == 0)
                {
                    return null;
                }
                --m_NotifCnt;
                return m_NotificationQueue.Dequeue();
            }
        }

        public int Count
        {
            get { return m_NotifCnt; }
        }

        private unsafe void ReleaseResources()
        {
            lock (m_NotificationQueue)
            {
                m_NotificationQueue.Clear();
                m_NotifCnt = 0;
            }
            Module1.CloseHandle(m_Evt);
        }
    }
}

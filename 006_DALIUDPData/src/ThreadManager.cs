using System;
using System.Collections.Generic;
using System.Threading;

namespace DALIUDPData
{
    /// <summary>
    /// Runs the run method on its worker threads and hands each message sent to the main side to
    /// the receive method, in the order sent. Start runs that message loop on the calling thread
    /// until Stop, which is why its callers start it on a thread of their own. A manager is
    /// started once: after Stop, even one that came before Start, nothing runs.
    /// </summary>
    public class ThreadManager : IThreadManager
    {
        private readonly int m_ThreadCount;
        private readonly List<Thread> m_Workers = new List<Thread>();
        private readonly Queue<object> m_Messages = new Queue<object>();
        private readonly object m_Locker = new object();
        private MethodNoParam m_Run;
        private MethodWithParam m_Receive;
        private bool m_Stop;

        public ThreadManager(int threadCount)
        {
            m_ThreadCount = threadCount;
        }

        /// <summary>
        /// The number of worker threads still running the run method.
        /// </summary>
        public int ThreadCount
        {
            get
            {
                lock (m_Locker)
                {
                    return m_Workers.FindAll(t => t.IsAlive).Count;
                }
            }
        }

        public void SetRunMethod(MethodNoParam Run)
        {
            m_Run = Run;
        }

        public void SetMessageReceiveMethod(MethodWithParam Receive)
        {
            m_Receive = Receive;
        }

        /// <summary>
        /// Starts the workers, then delivers messages until Stop is called. The workers are
        /// background threads and are not waited for: a worker blocked in a socket read ends when
        /// its owner closes the socket.
        /// </summary>
        public void Start()
        {
            lock (m_Locker)
            {
                if (m_Stop)
                {
                    return;
                }

                if (m_Run != null)
                {
                    for (int i = 0; i < m_ThreadCount; i++)
                    {
                        Thread worker = new Thread(new ThreadStart(m_Run));
                        worker.IsBackground = true;
                        worker.Name = "Thread Manager worker " + (i + 1).ToString();
                        m_Workers.Add(worker);
                        worker.Start();
                    }
                }
            }

            while (true)
            {
                object message;
                lock (m_Locker)
                {
                    while (!m_Stop && m_Messages.Count == 0)
                    {
                        Monitor.Wait(m_Locker);
                    }

                    if (m_Stop)
                    {
                        m_Messages.Clear();
                        return;
                    }

                    message = m_Messages.Dequeue();
                }

                // A failing receiver loses its message, not the loop.
                try
                {
                    if (m_Receive != null)
                    {
                        m_Receive(message as string ?? Convert.ToString(message));
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void Stop()
        {
            lock (m_Locker)
            {
                m_Stop = true;
                Monitor.PulseAll(m_Locker);
            }
        }

        /// <summary>
        /// Queues the message for the receive method. Messages sent after Stop are dropped; those
        /// sent before Start wait for it.
        /// </summary>
        public void SendMessageToMain(object Message)
        {
            lock (m_Locker)
            {
                if (m_Stop)
                {
                    return;
                }

                m_Messages.Enqueue(Message);
                Monitor.PulseAll(m_Locker);
            }
        }
    }
}

// Stand-in for the outside library DataClass (DataClass.ThreadClassBase), written from what the
// program calls.
using System.Threading;

namespace DataClass
{
    /// <summary>
    /// A background task: ExcuteTask runs its loop on a thread of its own until StopThread is set,
    /// waiting on ResetEvent between rounds.
    /// </summary>
    public abstract class ThreadClassBase
    {
        private volatile bool stopThread;

        public abstract string LogKey { get; }

        public abstract string ThreadName { get; }

        public abstract void ExcuteTask();

        public bool StopThread
        {
            get { return stopThread; }
        }

        /// <summary>Set to wake the loop for its next round.</summary>
        public ManualResetEvent ResetEvent { get; } = new ManualResetEvent(false);

        /// <summary>Runs ExcuteTask on a new background thread named ThreadName.</summary>
        public void StartTask()
        {
            stopThread = false;
            Thread thread = new Thread(ExcuteTask);
            thread.Name = ThreadName;
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Sets StopThread, then wakes the loop so that it ends.</summary>
        public void StopTask()
        {
            stopThread = true;
            ResetEvent.Set();
        }
    }
}

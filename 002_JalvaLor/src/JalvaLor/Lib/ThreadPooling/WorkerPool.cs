using System;
using System.Collections.Generic;

namespace JalvaLor.Lib.ThreadPooling
{
    /// <summary>
    /// Helps to manage all worker threads.
    /// </summary>
    public class WorkerPool : IDisposable
    {
        private bool _isDisposed;
        private int _maxThreads;
        private int _minThreads;
        private List<WorkerThread> _threadList;
        private Queue<WorkerItem> _workQueue;

        /// <summary>
        /// Set idle threshold time for all threads.
        /// </summary>
        public int IdleThresholdTime
        {
            get { return _idleThresholdTime; }
            set { _idleThresholdTime = value; }
        }
        private int _idleThresholdTime = 60000;

        /// <summary>
        /// Get or set maximum threads allowed to run.
        /// </summary>
        public int MaxThreads
        {
            get { return _maxThreads; }
            set { _maxThreads = value; }
        }

        /// <summary>
        /// Get or set minimum threads allowed to run.
        /// </summary>
        public int MinThreads
        {
            get { return _minThreads; }
            set { _minThreads = value; }
        }

        /// <summary>
        /// Check whether pool has any threads running.
        /// </summary>
        public bool IsPoolIdle
        {
            // The pool counts as idle only when the queue is empty and no thread is busy. The list
            // is read under its lock, as threads leave it when they retire.
            get
            {
                if (_workQueue.Count == 0)
                {
                    lock (_threadList)
                    {
                        foreach (WorkerThread thread in _threadList)
                        {
                            if (thread.Busy)
                            {
                                return false;
                            }
                        }
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Get current queue length.
        /// </summary>
        public int QueueLength
        {
            get { return _workQueue.Count; }
        }

        /// <summary>
        /// Creates new instance of WorkerPool class.
        /// </summary>
        /// <param name="minThreads">Minimum threads allowed to run.</param>
        /// <param name="maxThreads">Maximum threads allowed to run.</param>
        public WorkerPool(int minThreads, int maxThreads)
        {
            _workQueue = new Queue<WorkerItem>();
            _threadList = new List<WorkerThread>();
            _minThreads = minThreads;
            _maxThreads = maxThreads;
        }

        /// <summary>
        /// Adds new WorkerItem into the work queue.
        /// </summary>
        /// <param name="workItem">WorkerItem to add.</param>
        /// <returns>Returns true otherwise false.</returns>
        /// <exception cref="JalvaLor.Lib.LibException">If parameter is null or not provided.</exception>
        public bool AddWorkToQueue(WorkerItem workItem)
        {
            if (workItem == null)
            {
                throw new LibException("Parameter : workItem cannot be null.");
            }
            if (workItem.WorkDelegate == null)
            {
                throw new LibException("Parameter : WorkDelegate is null, No work is provided in the work item.");
            }

            // The queue is locked because worker threads share it and dequeue from it.
            lock (_workQueue)
            {
                _workQueue.Enqueue(workItem);
            }

            bool isWorkAssigned = false;
            WorkerThread[] threads;
            // A copy taken under the list's lock, as threads leave the list when they retire.
            lock (_threadList)
            {
                threads = _threadList.ToArray();
            }
            // Only the first non-busy thread is woken; if WakeUp returns false a new thread may be
            // created below.
            foreach (WorkerThread workerThread in threads)
            {
                if (!workerThread.Busy)
                {
                    isWorkAssigned = workerThread.WakeUp();
                    break;
                }
            }

            if (!isWorkAssigned)
            {
                // Each new thread receives the shared queue and thread list along with the idle
                // timeout and minimum count. The count is checked and the thread created under
                // the list lock, so concurrent callers stay within MaxThreads and a thread that
                // ends at once cannot leave the list before it is added.
                lock (_threadList)
                {
                    if (_threadList.Count < _maxThreads)
                    {
                        WorkerThread workerThread = new WorkerThread(_workQueue, _threadList,
                            _idleThresholdTime, _minThreads);
                        _threadList.Add(workerThread);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// To add new work into the queue.
        /// </summary>
        /// <param name="workDelegate">Work to add.</param>
        /// <returns>Returns true is success otherwise false.</returns>
        /// <exception cref="JalvaLor.Lib.LibException">If work is not provided.</exception>
        public bool AddWorkToQueue(WorkerItem.Work workDelegate)
        {
            if (workDelegate == null)
            {
                throw new LibException("Parameter : workDelegate cannot be null.");
            }
            WorkerItem workItem = new WorkerItem();
            workItem.WorkDelegate = workDelegate;
            return AddWorkToQueue(workItem);
        }

        /// <summary>
        /// To remove all allocated threads for this pool.
        /// </summary>
        /// <see cref="Dispose"/>
        public void Shutdown()
        {
            Dispose();
        }

        #region IDisposable Members

        /// <summary>
        /// Release all allocated resources for this pool.
        /// </summary>
        /// <see cref="Shutdown"/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this._isDisposed)
            {
                // Copies the list first so threads can remove themselves from it while they are
                // being disposed.
                WorkerThread[] threads = _threadList.ToArray();
                foreach (WorkerThread thread in threads)
                {
                    thread.Dispose();
                }
                // After disposal the queue and list are null, so further calls to AddWorkToQueue,
                // QueueLength or IsPoolIdle throw NullReferenceException.
                _threadList = null;
                _workQueue = null;
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~WorkerPool()
        {
            // The finalizer also disposes the worker threads, since the disposing flag is not
            // checked.
            Dispose(false);
        }

        #endregion
    }
}

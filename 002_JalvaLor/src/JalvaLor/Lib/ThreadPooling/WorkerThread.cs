#region Using directives

using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;

#endregion

namespace JalvaLor.Lib.ThreadPooling
{
    /// <summary>
    /// WorkerThread class represents a Worker thread, it checks for workitems
    /// in the global queue and processes the available work items.
    /// </summary>
    class WorkerThread : IDisposable
    {
        #region declarations

        private bool _isBusy;
        private bool _keepRunning = true;
        private bool _isDisposed;

        private int _minThreads;

        private List<WorkerThread> _threadList;
        private Queue<WorkerItem> _workQueue;

        private Thread _workerThread;
        private int _threadSleepTime;

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the thread is doing work
        /// or waiting for work to arrive
        /// </summary>
        internal bool Busy
        {
            get
            {
                return _isBusy;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The queue and the thread list belong to the pool. The queue must be locked on itself for
        /// every access. The thread starts running in the constructor.
        /// </summary>
        internal WorkerThread(Queue<WorkerItem> workQueue, 
            List<WorkerThread> threadList, int threadSleepTime, int minThreads)
        {
            //bind workerqueue with this thread
            _workQueue = workQueue;
            //a link to threadpool thread collection
            _threadList = threadList;
            //sleep time of the thread when idle
            _threadSleepTime = threadSleepTime;
            _minThreads = minThreads;

            //create new thread
            _workerThread = new Thread(Worker);
            _workerThread.Start();
        }

        #endregion

        #region private and public methods

        /// <summary>
        /// Wakes up the thread. This is called by WorkerPool.AddWorkToQueue, only when
        /// a thread is sleeping
        /// </summary>
        internal bool WakeUp()
        {
            // Marks the thread busy before it actually resumes, so the pool does not pick it for a
            // second wakeup.
            _isBusy = true;
            // The Worker loop checks the queue, waits and retires under this same lock, so the
            // pulse cannot fall between its check and its wait (the same holds for Dispose), and a
            // thread that has retired answers false.
            lock (this)
            {
                if (_workerThread != null)
                {
                    Monitor.Pulse(this);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The thread function running on separate thread
        /// responsible for perform work, if no  work arrives the thread
        /// goes idle for threadSleepTime milliseconds
        /// </summary>
        private void Worker()
        {
            while (_keepRunning)
            {
                // The unlocked count check is a hint only. The count is checked again under the
                // lock because another thread may take the last item first.
                while (_workQueue.Count > 0)
                {
                    //get the global lock for workQueue
                    Monitor.Enter(_workQueue);
                    WorkerItem item = null;
                    try
                    {
                        if (_workQueue.Count > 0)
                        {
                            item = _workQueue.Dequeue();
                        }
                    }
                    finally
                    {
                        //release the lock
                        Monitor.Exit(_workQueue);
                    }

                    if (item != null)
                    {
                        _isBusy = true;
                        try
                        {
                            // The work delegate gets the run flag by reference and can stop this
                            // thread by setting it false.
                            item.WorkDelegate(ref _keepRunning, item.State);

                            if (item.OnCompletionDelegate != null)
                            {
                                item.OnCompletionDelegate(item.State);
                            }
                        }
                        catch (Exception ex)
                        {
                            // WE SHOULDN'T DO NOT LET THE THREAD TO DIE/CRASH
                            if (item.OnExceptionDelegate != null)
                            {
                                item.OnExceptionDelegate(item.State, ex);
                            }
                            else
                            {
                                string source = "SIS-Lib";
                                string message = "Unhandled exception: " + 
                                    ex.Message + " " + ex.StackTrace;

                                // Creating an event source needs administrative rights, so on
                                // other accounts this logging throws; that is ignored, so the
                                // thread lives on.
                                try
                                {
                                    if (!EventLog.SourceExists(source))
                                    {
                                        EventLog.CreateEventSource(
                                            source, "Application");
                                    }

                                    EventLog.WriteEntry(source, message, EventLogEntryType.Error);
                                }
                                catch
                                {
                                }
                            }
                        }
                        _isBusy = false;
                    }
                }
                
                //the workqueue empty and hence go to sleep
                try
                {
                    if (_keepRunning)
                    {
                        _isBusy = false;
                        lock (this)
                        {
                            // A pulse from WakeUp or Dispose, work queued since the check above, a
                            // stop, or a WakeUp on its way goes back to the top of the loop; only an
                            // idle timeout goes on to retire.
                            if (_workQueue.Count > 0 || !_keepRunning || Monitor.Wait(this, _threadSleepTime) || _isBusy)
                            {
                                continue;
                            }

                            // Decided and retired under the list lock, so threads retiring together
                            // leave at least the minimum.
                            lock (_threadList)
                            {
                                if (_threadList.Count > _minThreads)
                                {
                                    _keepRunning = false;
                                    Shutdown();
                                }
                            }
                        }
                    }
                }
                catch (ThreadInterruptedException)
                {
                    //if the thread gets interrupted(wake up) just go back to top of while loop.
                }
            }

            // A work item that cleared the run flag ends the thread here, so it leaves the pool's
            // list; a retired thread has already left it.
            if (_threadList != null)
            {
                lock (_threadList)
                {
                    _threadList.Remove(this);
                }
            }
        }

        /// <summary>
        /// Releases all resources used by this.
        /// </summary>
        private void Shutdown()
        {
            // Called from the worker thread itself, so the thread is not joined here. Clearing the
            // fields ends the loop because _keepRunning is already false.
            _isDisposed = true;
            lock (_threadList)
            {
                _threadList.Remove(this);
            }

            _workerThread = null;
            _workQueue = null;
            _threadList = null;
            GC.SuppressFinalize(this);
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Dispose of the managed and unmanaged resources.
            Dispose(true);

            // Suppress finalization for this object, since we've already done 
            // the cleanup in Dispose(). If the Dispose() operation had not
            // been called, this would release the managed and unmanaged 
            // resources.
            
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by this.
        /// </summary>
        /// <param name="disposing">A Boolean value indicating disposal state</param>
        void Dispose(bool disposing)
        {
            // If already disposed do nothing
            if (!_isDisposed)
            {
                // A copy, because a thread retiring at this moment clears the field.
                Thread workerThread = _workerThread;
                if (workerThread != null)
                {
                    // stop the thread which is sleeping
                    _keepRunning = false;
                    _isBusy = false;
                    lock (this)
                    {
                        Monitor.Pulse(this);
                    }
                    workerThread.Join();
                    _workerThread = null;
                }
                //detach/nullify efferent couplings, but we don't own them
                _workQueue = null;
                _threadList = null;
                _isDisposed = true;
            }
        }

        #endregion

        ~WorkerThread()
        {
            // Runs on the finalizer thread and can still join the worker.
            Dispose(false);
        }

        #endregion
    }
}

/*
 * Bundles one unit of thread-pool work: a work delegate, an object state, and completion and
 * exception callbacks, each settable by property and null until assigned.
 */
using System;

namespace JalvaLor.Lib.ThreadPooling
{
    public class WorkerItem
    {
        #region Delegates
        /// <summary>
        /// keepRunning is passed by reference, so any value the work method writes to it is seen by
        /// the caller once the call returns.
        /// </summary>
        public delegate void Work(ref bool keepRunning, object state);
        public delegate void OnCompletion(object state);
        public delegate void OnException(object state,Exception exceptionObj);

        #endregion
        
        #region Public Properties
        public OnCompletion OnCompletionDelegate
        {
            get
            {
                return _onCompletionDelegate;
            }
            set
            {
                _onCompletionDelegate = value;
            }
        }

        public OnException OnExceptionDelegate
        {
            get
            {
                return _onExceptionDelegate;
            }
            set
            {
                _onExceptionDelegate = value;
            }
        }

        public object State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }

        public Work WorkDelegate
        {
            get
            {
                return _workDelegate;
            }
            set
            {
                _workDelegate = value;
            }

        }
        #endregion

        #region Private Variables
        private OnCompletion _onCompletionDelegate = null;
        private OnException _onExceptionDelegate = null;
        /// <summary>
        /// Typed as object, so delegates receiving it must cast it back to the caller's own type.
        /// </summary>
        private object _state = null;
        /// <summary>
        /// Stays null until assigned; invoking a null delegate throws NullReferenceException.
        /// </summary>
        private Work _workDelegate = null;

        #endregion
    }
}

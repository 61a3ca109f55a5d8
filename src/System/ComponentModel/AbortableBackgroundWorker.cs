/*
 * A BackgroundWorker that can be stopped by aborting its thread. OnDoWork records the thread
 * running the DoWork handlers so that Abort can call Thread.Abort on it. The ThreadAbortException
 * is caught there: the run is marked cancelled and the abort reset, so completion still follows.
 * RunWork runs the same sequence synchronously on the caller's thread.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Threading;

namespace System.ComponentModel
{
    public class AbortableBackgroundWorker : BackgroundWorker
    {
        private Thread workerThread;

        public AbortableBackgroundWorker()
        {
            WorkerSupportsCancellation = true;
            WorkerReportsProgress = true;
        }

        public void RunWork(object objectState)
        {
            DoWorkEventArgs doWorkEventArgs = new DoWorkEventArgs(objectState);
            Exception ex = null;
            try
            {
                OnDoWork(doWorkEventArgs);
            }
            catch (Exception exception)
            {
                ex = exception;
            }
            // Exceptions from the handlers go into the completion args instead of being thrown.
            OnRunWorkerCompleted(new RunWorkerCompletedEventArgs(doWorkEventArgs.Result, ex, doWorkEventArgs.Cancel));
        }

        public object Tag { get; set; }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            workerThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
                workerThread = null;
            }
            catch (ThreadAbortException)
            {
                e.Cancel = true;
                Thread.ResetAbort();
            }
        }

        public void Abort()
        {
            if (!IsBusy)
            {
                return;
            }
            CancelAsync();
            try
            {
                if (workerThread != null)
                {
                    workerThread.Abort();
                    workerThread = null;
                }
            }
            catch
            {
            }
        }
    }
}

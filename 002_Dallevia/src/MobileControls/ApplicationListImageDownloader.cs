/*
 * Downloads row icons one at a time on a single lowest-priority worker thread that the constructor
 * starts. The thread wakes every 100 ms. While enabled, it takes the head of a lock-guarded queue,
 * loads the image by UniqueName and IconSize through ImageDownloader with MainForm.CacheFolder,
 * draws it into the item and removes it. When the queue empties it disables itself and raises
 * Finished. AddToQueue enables it, Pause and Stop disable it, Stop also empties the queue, and
 * Dispose ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using Dallevia.Communication;

namespace Dallevia.MobileControls
{
    internal class ApplicationListImageDownloader : IDisposable
    {

        #region Events
        public event CustomEventHandler Aborted;
        public event CustomEventHandler Finished;
        public event CustomEventHandler Started;
        public event CustomEventHandler Paused;
        public event CustomEventHandler Resumed;
        #endregion Events

        #region Fields
        /// <summary>
        /// Guards _Queue; the worker holds it for a whole download, so Stop and AddToQueue wait
        /// until the current image is done.
        /// </summary>
        private object _Lock = new object();
        private List<ApplicationListItem> _Queue;

        private Thread _WorkerThread;

        private int _Interval = 100;
        private bool _Enabled;
        /// <summary>
        /// Set only by Dispose, and it ends the Run loop.
        /// </summary>
        private bool _Stopped;
        #endregion

        #region Props
        public bool Enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }
        #endregion

        #region Constructors
        public ApplicationListImageDownloader()
        {
            _Queue = new List<ApplicationListItem>();
            _Interval = 100;

            _WorkerThread = new Thread(Run);
            _WorkerThread.Priority = ThreadPriority.Lowest;

            _WorkerThread.Start();
        }
        #endregion

        #region Start, stop, pause and resume

        public void AddToQueue(ApplicationListItem Item)
        {
            lock (_Lock)
                this._Queue.Add(Item);
            // Enabling after each add wakes the worker again even after it disabled itself on an
            // empty queue.
            Start();
        }

        private void Start()
        {
            OnStarted();
            this.Enabled = true;
        }

        public void Pause()
        {
            this.Enabled = false;
            OnPaused();
        }

        public void Resume()
        {
            this.Enabled = true;
            OnResumed();
        }

        /// <summary>
        /// Enabled is cleared before waiting for the lock, so a download in progress sees it and
        /// discards its image instead of drawing it into an old row.
        /// </summary>
        public bool Stop()
        {
            this.Enabled = false;
            lock (_Lock)
                this._Queue.Clear();

            return true;
        }

        #endregion

        public void Dispose()
        {
            Aborted = null;
            Finished = null;
            Started = null;
            Paused = null;
            Resumed = null;

            _Stopped = true;
            _Enabled = false;

            Stop();
            // Waits up to three seconds for the worker to notice _Stopped, which takes at most one
            // sleep plus any download in progress, then aborts it.
            if(!_WorkerThread.Join(3000))
                _WorkerThread.Abort();
        }

        #region Events firing

        private void OnFinished()
        {
            if (Finished != null)
                Finished();
        }

        private void OnAborted()
        {
            if (Aborted != null)
                Aborted();
        }

        private void OnStarted()
        {
            if (Started != null)
                Started();
        }

        private void OnPaused()
        {
            if (Paused != null)
                Paused();
        }

        private void OnResumed()
        {
            if (Resumed != null)
                Resumed();
        }

        /// <summary>
        /// Started, Paused and Resumed fire on the caller's thread, but Finished and Aborted fire
        /// from this worker thread.
        /// </summary>
        private void Run()
        {
            while (!_Stopped)
            {
                if (_Enabled)
                    WorkerThread_Tick(null, null);
                Thread.Sleep(this._Interval);
            }
        }

        private void WorkerThread_Tick(object sender, EventArgs e)
        {
            try 
            {
                lock (_Lock)
                {

                    if (this._Queue.Count == 0)
                    {
                        OnFinished();
                        return;
                    }

                    ApplicationListItem item = this._Queue[0];

                    if (item == null)
                    {
                        OnAborted();
                        return;
                    }

                    Bitmap img = ImageDownloader.Load(item.UniqueName, item.IconSize, MainForm.CacheFolder);

                    // If Pause or Stop happened during the download, the image is dropped and the
                    // item stays at the head: Resume retries it, and Stop's Clear removes it.
                    if (!Enabled)
                    {
                        Utils.DisposeObject(img);
                        return; // if disabled during image download
                    }

                    item.DrawImage(img);

                    _Queue.Remove(item);

                    // Disabling after the last item stops Finished from firing again on every
                    // later tick.
                    if (_Queue.Count == 0)
                    {
                        Enabled = false;
                        OnFinished();
                    }
                }
            }
            catch { OnAborted(); }
        }

        #endregion Events firing
    }
}

/*
 * Downloads a .cab file over HTTP on a background thread and reports the outcome through five
 * events: Started, Progress, Finished, Canceled and Error. Start works out the target path,
 * creates a fresh worker thread and returns. The worker streams the response into a temporary file
 * named after the target with a trailing underscore, and renames it to the target only after a
 * complete read. Stop and the worker share the _Canceled and _Downloading flags: Stop sets
 * _Canceled, the read loop checks it between blocks, and each ending path clears both flags.
 * Events raised by the worker arrive on that thread, so UI subscribers have to marshal them.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace Dallevia.MobileControls
{
    // CAB Downloader
    internal class ApplicationDownloader : IDisposable
    {
        #region Properties

        /// <summary>
        /// Partial data is written here, so the final path exists only once a download has
        /// completed; DownloadPanel.IsDownloaded tests that final path.
        /// </summary>
        private string TempFile
        {
            get
            {
                return _FileName + "_";
            }
        }

        #endregion

        #region Events

        #region Delegates

        public delegate void FinishedEventHandler();
        public delegate void ErrorEventHandler(Exception Exception);
        /// <summary>
        /// ProgressPercent is on a 0–100 scale; OnFinished sends exactly 100.
        /// </summary>
        public delegate void ProgressEventHandler(Single ProgressPercent);
        /// <summary>
        /// FileSize is in kilobytes, not bytes, as computed in DownloadFile.
        /// </summary>
        public delegate void StartedEventHandler(Int32 FileSize);

        #endregion

        #region Private Members

        /// <summary>
        /// Backing delegates for the events below. Each one is raised only when it is non-null, and
        /// Dispose clears them so a worker that is still running stops notifying.
        /// </summary>
        private StartedEventHandler StartedHandler;
        private ProgressEventHandler ProgressHandler;
        private FinishedEventHandler FinishedHandler;
        private CustomEventHandler CanceledHandler;
        private ErrorEventHandler ErrorHandler;

        #endregion

        public event StartedEventHandler Started
        {
            add{StartedHandler += value;}
            remove{StartedHandler -= value;}
        }
        public event ProgressEventHandler Progress
        {
            add{ProgressHandler += value;}
            remove{ProgressHandler -= value;}
        }
        public event FinishedEventHandler Finished
        {
            add{FinishedHandler += value;}
            remove{FinishedHandler -= value;}
        }
        public event CustomEventHandler Canceled
        {
            add{CanceledHandler += value;}
            remove{CanceledHandler -= value;}
        }
        public event ErrorEventHandler Error
        {
            add{ErrorHandler += value;}
            remove{ErrorHandler -= value;}
        }

        #endregion

        #region Private Members

        private String _DownloadUrl;
        private String _FileName;
        
        /// <summary>
        /// _Downloading stays true from Start until OnFinished, OnCanceled or OnError runs.
        /// _Canceled is the stop request that the download loop polls. Both the calling thread and
        /// the worker write them.
        /// </summary>
        private Boolean _Downloading;
        private Boolean _Canceled;
        private Thread _WorkerThread;
        #endregion

        #region Constructors

        // Initialize Downloader
        public ApplicationDownloader()
        {
            // Start replaces this thread with a new one before starting anything, because a Thread
            // object can be started only once.
            _WorkerThread = new Thread(this.Run);
            _WorkerThread.Priority = ThreadPriority.BelowNormal;
        }

        #endregion

        #region Public Methods

        // Call this method to start downloading
        public Boolean Start(String DownloadUrl)
        {
            // With no file name given, the target is derived from the URL and placed in the cache
            // folder.
            return Start(DownloadUrl, String.Empty);
        }
        /// <summary>
        /// Returns true when a worker was launched. Any failure before that, such as an unusable
        /// file name, is reported through Error on the calling thread and makes the result false,
        /// because OnError clears _Downloading.
        /// </summary>
        public Boolean Start(String DownloadUrl, String FileName)
        {
            try
            {
                _DownloadUrl = DownloadUrl;
                _FileName = FileName;

                if (String.IsNullOrEmpty(_FileName))
                {
                    _FileName = FileNameFromUrl(DownloadUrl);
                }
                // A name shorter than five characters cannot hold even one character plus ".cab".
                // An empty result from FileNameFromUrl ends up here: a URL ending in "/file.zip"
                // yields "", and the request is rejected with InvalidRequestException.
                if (_FileName.Length < 5)
                {
                    throw new InvalidRequestException(ErrorCode.INVALID_DOWNLOAD_URL, String.Empty);
                }

                // A worker that does not end in time is still downloading: no second one starts.
                if (_Downloading && !Stop())
                    return false;

                // Begin downloading
                _Canceled = false;
                _Downloading = true;
                // A new Thread is needed each time, since a Thread object can be started only
                // once.
                _WorkerThread = new Thread(this.Run);
                _WorkerThread.Start();
            }
            catch (Exception e)
            {
                OnError(e);
            }

            return _Downloading;
        }
        // Call this method to stop downloading
        public Boolean Stop()
        {
            // Asks the worker to stop and waits up to three seconds for it. Returns true if
            // nothing was running or the worker ended in time, and false if it is still busy;
            // Start relies on that false to refuse a second download.
            Boolean Aborted = true;
            if (_Downloading)
            {
                _Canceled = true;

                // Wait for the worker thread
                Aborted = _WorkerThread != null ? _WorkerThread.Join(3000) : true;
            }
            return Aborted;
        }

        public static String FileNameFromUrl(String FileUrl)
        {
            String FileName = String.Empty;
            
            if (!FileUrl.EndsWith(".cab", StringComparison.InvariantCultureIgnoreCase) || !Regex.IsMatch(FileUrl, "^http\\://[a-zA-Z0-9\\-\\.]+\\.[a-zA-Z]{2,3}(/\\S*)?$"))
                return FileName;

            Int32 LastSlash = FileUrl.LastIndexOf("/");
            if (LastSlash >= 0)
                FileName = FileUrl.Substring(LastSlash + 1);

            if (FileName.Length < 5)
                return String.Empty;

            return Path.Combine(MainForm.CacheFolder, FileName);
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Handlers are dropped before Stop, so a worker that is still finishing raises nothing
        /// into a disposed subscriber; Stop then waits up to three seconds.
        /// </summary>
        public void Dispose()
        {
            StartedHandler = null;
            ProgressHandler = null;
            FinishedHandler = null;
            FinishedHandler = null;
            CanceledHandler = null;
            ErrorHandler = null;
            Stop();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs on the worker after the temp file stream has been closed, which lets the rename
        /// succeed. An older file at the target is deleted first because File.Move fails when the
        /// destination exists. If the move still throws, the exception reaches Run and is reported
        /// as Error instead of Finished.
        /// </summary>
        private void OnFinished()
        {
            _Canceled = _Downloading = false;
            OnProgress(100);
            if (File.Exists(_FileName))
                File.Delete(_FileName);
            File.Move(TempFile, _FileName);
            if (FinishedHandler != null)
                FinishedHandler();
        }

        /// <summary>
        /// Resets both flags and removes the partial temp file so that no half-written download is
        /// left behind.
        /// </summary>
        private void OnCanceled()
        {
            _Canceled = _Downloading = false;
            if (File.Exists(TempFile))
                File.Delete(TempFile);
            if (CanceledHandler != null)
                CanceledHandler();
        }
        /// <summary>
        /// Called from Start on the calling thread or from Run on the worker. Either way it resets
        /// both flags and deletes any partial temp file before notifying.
        /// </summary>
        private void OnError(Exception Exception)
        {
            _Canceled = _Downloading = false;
            if (File.Exists(TempFile))
                File.Delete(TempFile);
            if (ErrorHandler != null)
                ErrorHandler(Exception);
        }
        private void OnStarted(Int32 FileSize)
        {
            // Raise event if not null for ease use
            if (StartedHandler != null)
                StartedHandler(FileSize);
        }
        private void OnProgress(Single ProgressPercent)
        {
            // Raise event if not null for ease use
            if (ProgressHandler != null)
                ProgressHandler(ProgressPercent);
        }

        /// <summary>
        /// Worker entry point. It returns without fetching if a cancel was requested before the
        /// thread got here. Every exception from DownloadFile becomes an Error event, including the
        /// ones DownloadFile throws itself for bad responses or short reads.
        /// </summary>
        private void Run()
        {
            if (_Canceled)
                return;

            try
            {
                DownloadFile();
            }
            catch (Exception e)
            {
                OnError(e);
            }
        }

        /// <summary>
        /// Fetches the URL and copies the body into TempFile in 10 KB reads, raising Started once
        /// and Progress as data arrives. A normal run ends with either Finished or Canceled;
        /// anything else is thrown to Run.
        /// </summary>
        private void DownloadFile()
        {
            try
            {
                // The wait cursor covers only the connection phase. It is reset once the response
                // has been accepted, and again in finally.
                Cursor.Current =  Cursors.WaitCursor;

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_DownloadUrl);
                request.Referer = "http://freewarepocketpc.net";
                request.Method = "GET";
                // Timeout is in milliseconds. A status other than 200, or a declared length under
                // 1024 bytes (including -1 when the length is unknown), is thrown as
                // ApplicationException and ends as an Error event.
                request.Timeout = 120 * 1000;

                // Initialize Response object
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Check downloaded file
                    if (response.StatusCode != HttpStatusCode.OK || response.ContentLength < 1024)
                        throw new ApplicationException();

                    // Set progress value
                    Int64 FileSize = response.ContentLength;
                    // Readed totals the bytes written. It must equal ContentLength at the end for
                    // the download to count as finished.
                    Int32 Readed = 0;

                    // Throw event
                    OnStarted((int)(FileSize / 1024));

                    // Open response stream
                    using (Stream s = response.GetResponseStream())
                    {
                        // Create the local tmp file which will contain the data
                        using (FileStream fs = File.Open(TempFile, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            Int32 BlockSize = 1024 * 10;
                            // ProgressBlocks is a byte threshold of FileSize / 10240, not a block
                            // count. For a 1,024,000-byte file it is 100, so nearly every read
                            // raises Progress. The percentage is Readed / FileSize × 100; for
                            // example, 512,000 of 1,024,000 bytes gives 50.
                            Int32 ProgressBlocks = (Int32)FileSize / BlockSize;
                            Byte[] Buffer = new Byte[BlockSize];
                            Int32 bytesRead = 0;
                            Int32 progressCount = 0;

                            Cursor.Current = Cursors.Default;

                            // Download loop
                            while (!_Canceled && (bytesRead = s.Read(Buffer, 0, BlockSize)) > 0)
                            {
                                // Each chunk is written before the cancel flag is checked again,
                                // so a stop takes effect at the next read.
                                Readed += bytesRead;
                                progressCount += bytesRead;
                                fs.Write(Buffer, 0, bytesRead);
                                // Trigger Progress event
                                if (!_Canceled && progressCount >= ProgressBlocks)
                                {
                                    OnProgress(((Single)Readed / FileSize) * 100);
                                    progressCount = 0;
                                }
                            }
                        }
                    }

                    // Entire file downloaded
                    if (!_Canceled)
                    {
                        // Reached after both streams are disposed. A body shorter or longer than
                        // ContentLength is thrown and reported as Error, which deletes the temp
                        // file.
                        if (FileSize == Readed)
                            OnFinished();
                        else
                            throw new ApplicationException();
                    }
                    else
                        OnCanceled();
                }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

        }

        #endregion
    }
}

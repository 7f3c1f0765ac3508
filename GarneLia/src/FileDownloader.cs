/*
 * Streams one HTTP response into a file on a BackgroundWorker thread, 8192 bytes at a time, while
 * other threads steer it through Pause, Resume, Abort and the worker's own CancelAsync. OnDoWork
 * reads a block, writes it, updates the speed, the ETA and the reported percent, then waits on the
 * _running gate before the next read. Pause closes that gate and Resume opens it. Abort raises a
 * flag, opens the gate and aborts the request, so a blocked read ends too. The status field
 * records what ended the loop, and a failure is rethrown so the worker passes it on as its Error.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace GarneLia
{
    /// <summary>
    /// None lasts until OnDoWork starts. Pause and Resume only move between Downloading and Paused,
    /// and OnDoWork sets the final value.
    /// </summary>
    public enum DownloadStatus
    {
        None, Downloading, Paused, Completed, Canceled, Aborted, Failed
    }

    /// <summary>
    /// Downloads one URL to dir/file on a worker thread. Progress is reported in percent;
    /// a canceled or aborted download ends with Cancelled set and a failed one with its Error.
    /// </summary>
    class FileDownloader : BackgroundWorker
    {
        private readonly string _url;
        private readonly string _path;
        /// <summary>
        /// Starts signaled, so the loop runs straight on. Pause resets it, and Resume and Abort set
        /// it again.
        /// </summary>
        private readonly ManualResetEvent _running = new ManualResetEvent(true);
        /// <summary>
        /// Abort reads this from another thread. It stays null until OnDoWork creates the request,
        /// so an Abort before that only sets the flag, which the loop checks before its first read.
        /// </summary>
        private volatile HttpWebRequest _request;
        private volatile bool _aborted;
        /// <summary>
        /// Written only by the worker thread and read by the public properties without a lock.
        /// </summary>
        private double _speed;
        private long _eta;
        private volatile DownloadStatus _status = DownloadStatus.None;

        public FileDownloader(string url, string dir, string file)
        {
            _url = url;
            _path = Path.Combine(dir, file);
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Bytes a second, over the time spent downloading (pauses left out).
        /// </summary>
        public double DownloadSpeed
        {
            get { return _speed; }
        }

        /// <summary>
        /// Seconds left at the current speed.
        /// </summary>
        public long ETA
        {
            get { return _eta; }
        }

        public DownloadStatus DownloadStatus
        {
            get { return _status; }
        }

        public void Pause()
        {
            // A second Pause, or a Pause after the download ended, changes nothing.
            if (_status == DownloadStatus.Downloading)
            {
                _status = DownloadStatus.Paused;
                _running.Reset();
            }
        }

        public void Resume()
        {
            if (_status == DownloadStatus.Paused)
            {
                _status = DownloadStatus.Downloading;
                _running.Set();
            }
        }

        /// <summary>
        /// Ends the download at once, where CancelAsync waits for the next block.
        /// </summary>
        public void Abort()
        {
            _aborted = true;
            // Wakes a paused loop so it sees _aborted at once instead of waiting for Resume.
            _running.Set();
            // Aborting the request makes a pending GetResponse or Read throw. The exception is
            // then caught by the handler filtered on _aborted.
            if (_request != null)
                _request.Abort();
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            _status = DownloadStatus.Downloading;
            try
            {
                _request = (HttpWebRequest)WebRequest.Create(_url);
                _request.Proxy = Helper.InitialProxy();
                // File.Create replaces an existing file at the path, so a restarted download
                // begins from an empty file.
                using (WebResponse response = _request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(_path))
                {
                    // ContentLength is -1 when the server sends no length. Then no progress is
                    // reported and the ETA stays 0.
                    long total = response.ContentLength, received = 0;
                    byte[] buffer = new byte[8192];
                    Stopwatch watch = Stopwatch.StartNew();
                    int read, percent = -1;
                    // The flags are tested before every read. A read of 0 bytes means the stream
                    // has ended.
                    while (!_aborted && !CancellationPending && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        received += read;
                        // The floor of 0.001 s keeps an early block from dividing by zero. For
                        // example, 8192 bytes after 0.0002 s gives 8192 / 0.001 = 8,192,000 bytes
                        // a second.
                        _speed = received / Math.Max(watch.Elapsed.TotalSeconds, 0.001);
                        // For example, with a total of 262144, 131072 received and a speed of
                        // 65536 bytes a second, the ETA is 2 seconds. Once received equals total
                        // it is 0.
                        _eta = total > 0 ? (long)((total - received) / _speed) : 0;
                        // Integer percent is reported only when it changes. For example, 8192 of
                        // 262144 gives 819200 / 262144 = 3. The last block always gives 100 when
                        // the length was sent.
                        if (total > 0 && received * 100 / total != percent)
                        {
                            percent = (int)(received * 100 / total);
                            ReportProgress(percent);
                        }
                        // The stopwatch stands still while the loop waits on the gate, so paused
                        // time does not lower the speed.
                        watch.Stop();
                        // Polls every 100 ms so that a CancelAsync during a pause ends the wait
                        // without Resume.
                        while (!_running.WaitOne(100) && !CancellationPending)
                        {
                        }
                        watch.Start();
                    }
                }
                if (_aborted || CancellationPending)
                {
                    e.Cancel = true;
                    _status = _aborted ? DownloadStatus.Aborted : DownloadStatus.Canceled;
                }
                else
                {
                    _status = DownloadStatus.Completed;
                }
            }
            catch (Exception) when (_aborted)
            {
                // Any exception after Abort counts as an abort, not a failure. Setting e.Cancel
                // makes the completed event report Cancelled.
                e.Cancel = true;
                _status = DownloadStatus.Aborted;
            }
            catch (Exception)
            {
                _status = DownloadStatus.Failed;
                // Rethrowing lets BackgroundWorker deliver the exception as
                // RunWorkerCompletedEventArgs.Error.
                throw;
            }
        }
    }
}

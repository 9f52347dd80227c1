/*
 * Plays alert sounds one after another on one background STA thread. Callers queue file paths, and
 * the worker takes them in order and plays each through MCI, blocking until the sound ends. Stop
 * marks the queue complete, so the worker exits once the remaining paths are played.
 */
using VellaTro.configure;
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;

namespace VellaTro.utility
{
    public class SoundPlayer
    {
        /// <summary>
        /// Each construction starts its own worker thread, so this shared instance is the one the
        /// rest of the code should use.
        /// </summary>
        public static SoundPlayer Current = new SoundPlayer();
        #region MCI.
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName(string lpszLongPath, string shortFile, int cchBuffer);

        [DllImport("winmm.dll", CharSet = CharSet.Auto, SetLastError = false)]
        public static extern int mciSendString(string lpstrCommand, string lpstrReturnString, int uReturnLength, int hwndCallback);
        #endregion

        private BlockingCollection<string> m_playQueue = new BlockingCollection<string>();
        private Thread m_worker;

        public SoundPlayer()
        {
            m_worker = new Thread(new ThreadStart(Execute));
            // TrySet: where there is no COM (not Windows) the thread stays as it is instead of throwing.
            m_worker.TrySetApartmentState(ApartmentState.STA);
            m_worker.IsBackground = true;
            m_worker.Start();
        }

        public void Stop()
        {
            m_playQueue.CompleteAdding();
        }

        public void Player(string path)
        {
            // Paths are dropped, not queued, while the sound setting is off or after Stop.
            if (ConfirmParam.Current.IsEnabled(ConfirmType.SOUND_CONFIRM))
            {
                try
                {
                    m_playQueue.Add(path);
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        private void Execute()
        {
            while (!m_playQueue.IsCompleted)
            {
                try
                {
                    // Take blocks while the queue is empty. If the queue is completed during the
                    // wait it throws, and the catch swallows that so the loop condition can end
                    // the thread.
                    var task = m_playQueue.Take();
                    PlayWait(task);
                }
                catch (Exception)
                {
                    //ignore exception due to add when queue has completed
                }
            }
        }

        private void PlayWait(string file)
        {
            // Every file reuses the alias "media", so close must run before the next open. The
            // quotes allow spaces in the path, and the MCI return codes are ignored.
            mciSendString(string.Format("open \"{0}\" type mpegvideo alias media", file), null, 0, 0);
            mciSendString("play media wait", null, 0, 0);
            mciSendString("close media", null, 0, 0);
        }
    }
}

/*
 * Registry of the windows that may be open only once: a window adds itself under its id when it
 * opens and removes itself when it closes; ShowWnd brings an open one to the front instead of
 * opening a second.
 */
using System.Collections.Generic;
using System.Windows;

namespace VellaTro.cmpt
{
    public static class WndManager
    {
        private static readonly Dictionary<string, Window> s_wndMap = new Dictionary<string, Window>();

        /// <summary>
        /// A second window under the same id replaces the first in the registry.
        /// </summary>
        public static void AddWnd(string id, Window wnd)
        {
            lock (s_wndMap)
            {
                s_wndMap[id] = wnd;
            }
        }

        public static void RemoveWnd(string id)
        {
            lock (s_wndMap)
            {
                s_wndMap.Remove(id);
            }
        }

        /// <summary>
        /// Restores and activates the window registered under id; false when there is none.
        /// </summary>
        public static bool ShowWnd(string id)
        {
            Window wnd;
            lock (s_wndMap)
            {
                if (id == null || !s_wndMap.TryGetValue(id, out wnd))
                {
                    return false;
                }
            }
            if (wnd.WindowState == WindowState.Minimized)
            {
                wnd.WindowState = WindowState.Normal;
            }
            if (!wnd.IsVisible)
            {
                wnd.Show();
            }
            wnd.Activate();
            return true;
        }
    }
}

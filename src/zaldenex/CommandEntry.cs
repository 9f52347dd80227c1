/*
 * Runs startup: it switches to auto mode when given exactly one argument, refuses a second running
 * copy through a named system-wide event, and then shows the login progress dialog modally.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using VellaTro.utility;
using zaldenex.core;

namespace zaldenex
{
    class CommandEntry
    {
        private List<string> m_commandList = new List<string>();
        public static CommandEntry INSTANCE = new CommandEntry();
        public CommandEntry()
        {
        }

        public bool IsEmpty()
        {
            return m_commandList.Count == 0;
        }
       

        /// <summary>
        /// Kept in a field so the named event handle stays open for the life of the process; while
        /// it is open, later launches see isNew as false.
        /// </summary>
        EventWaitHandle m_startFlag; //启动事件，用于主要防止多开
        public void Exec(string[] args)
        {
            if(args.Length == 1)
            {
                AppCore.IsAutoMode = true;
                AppCore.OnAutoMode(args[0]);
            }
            
            bool isNew;
            // The event name comes from the PRODUCT_FLAG resource, or the given default if it is
            // absent, under the Global prefix so the name is shared across sessions.
            var magic = Helper.GetResource<string>("PRODUCT_FLAG", "bq-teldevo-2022");
            m_startFlag = new EventWaitHandle(false, EventResetMode.AutoReset, "Global\\" + magic, out isNew);
            if (!isNew)
            {
                Logger.WriteLog("程序已运行,本次启动退出!!!");
                MessageBox.Show("程序已运行，如无法关闭，请联系技术支持!", "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
                System.Windows.Application.Current.Shutdown();
                // Environment.Exit follows Shutdown so the process ends at once instead of going
                // on to the login dialog.
                System.Environment.Exit(0);
                return;
            }
             
            LoginProgressWnd dlg = new LoginProgressWnd();
            dlg.ShowDialog();
        }
    }
   
}

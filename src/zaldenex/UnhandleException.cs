/*
 * Routes unhandled exceptions from the UI dispatcher, unobserved tasks and other threads into an
 * error message box.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace zaldenex
{
    public class UnhandleException
    {
        // 系统初始化后，调用即可
        public static void Init()
        {
            Application.Current.DispatcherUnhandledException += AppUnhandledException;
            // 线程异常
            TaskScheduler.UnobservedTaskException += TaskUnhandledException;
            // 非UI线程异常
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OtherThreadUnhandledException);
        }

        /// <summary>
        /// Marking the exception handled keeps the application running after the message. If
        /// building or showing the message throws, a plain fatal-error box is shown instead.
        /// </summary>
        private static void AppUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                e.Handled = true;
                showException("UI捕获未处理异常:", e.Exception);
            }
            catch (Exception)
            {
                MessageBox.Show("程序发生致命错误，将终止，请联系运营商！");
            }
        }

        /// <summary>
        /// These exceptions can't be marked handled. Exception objects go through showException,
        /// and only non-Exception objects use the built text, which carries the terminating notice
        /// when IsTerminating is set.
        /// </summary>
        private static void OtherThreadUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            StringBuilder msg = new StringBuilder();
            if (e.IsTerminating)
            {
                msg.Append("程序发生致命错误，将终止，请联系运营商！\n");
            }
            msg.Append("捕获未处理异常:");
            if (e.ExceptionObject is Exception)
            {
                showException("捕获未处理异常:", (Exception)e.ExceptionObject);
            }
            else
            { 
                msg.Append(e.ExceptionObject);
                MessageBox.Show(msg.ToString());
            }
        }

        /// <summary>
        /// Marks the task exception as observed after showing it, so the runtime treats it as dealt
        /// with.
        /// </summary>
        private static void TaskUnhandledException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            showException("捕获线程内未处理异常:", e.Exception);
            e.SetObserved();
        }

        /// <summary>
        /// Puts the prefix, the exception message, a "stack" line and the stack trace into one
        /// error box.
        /// </summary>
        private static void showException(string msg, Exception e)
        {
            StringBuilder msgStr = new StringBuilder();
            msgStr.Append(msg);
            msgStr.Append(e.Message);
            msgStr.Append("\nstack\n");
            msgStr.Append(e.StackTrace);
            MessageBox.Show(msgStr.ToString(), "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }
}

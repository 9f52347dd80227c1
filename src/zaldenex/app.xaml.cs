/*
 * Starts the application by installing the global unhandled-exception handling, attaching to the
 * launching process's console, and passing the command-line arguments to CommandEntry. Any
 * exception raised on the way is written to the console and shuts the application down.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Ink;

namespace zaldenex
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            this.Startup += new StartupEventHandler(App_Startup);
            this.Exit += new ExitEventHandler(App_Exit);
        }

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern void AttachConsole(int dwProcessId);

        private void App_Startup(object sender, StartupEventArgs e)
        {
            // 应用程序启动时
            UnhandleException.Init();

            try
            {
                AttachConsole(-1); // ATTACH_PARENT_PROCESS
                CommandEntry.INSTANCE.Exec(e.Args);
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("启动失败({0})，请联系技术支持!", ex.Message));
                Application.Current.Shutdown();
            }
        }
        private void App_Exit(object sender, ExitEventArgs e)
        {
            // 应用程序退出前
        }
    }
}

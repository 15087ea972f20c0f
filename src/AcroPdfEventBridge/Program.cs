/*
 * Registers a last-chance exception logger, then hands control to AppRunner, whose Start result
 * becomes the process exit code.
 */
using System;
using System.Windows.Forms;

namespace AcroPdfEventBridge
{
    class Program
    {
        /// <summary>
        /// 응용 프로그램의 주 진입점입니다.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // The handler is attached before the runner is constructed, so exceptions thrown while
            // building or starting it are also logged.
            AppDomain.CurrentDomain.UnhandledException += Program_UnhandledException;
            AppRunner runner = new AppRunner();

            return runner.Start();

        }


        private static void Program_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {

            // If the thrown object is not an Exception, the cast fails; this catch swallows that
            // and any logging failure.
            try
            {
                SupportLogger.Instance.Log("예외 발생", LogLevel.Error);


                Exception ex = (Exception)e.ExceptionObject;
                SupportLogger.Instance.Log(StringResources.Get(2502) + ex.Message, LogLevel.Error);

                
            }
            catch (Exception)
            {

            }
        }
    }
}

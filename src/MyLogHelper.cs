/*
 * Sets up log4net once, appending to mes.log in the current folder, and offers a single Error call
 * that logs the title and text on one line.
 */
using System.IO;

using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace MyLog4Net
{
    /// <summary>log4net, writing to mes.log in the working folder.</summary>
    public static class MyLogHelper
    {
        /// <summary>
        /// Configure runs once, when the class is first used.
        /// </summary>
        static readonly ILog log = Configure();

        static ILog Configure()
        {
            PatternLayout layout = new PatternLayout("%date %-5level %message%newline");
            layout.ActivateOptions();
            FileAppender appender = new FileAppender
            {
                File = Path.GetFullPath("mes.log"),
                AppendToFile = true,
                Layout = layout,
                LockingModel = new FileAppender.MinimalLock(),
            };
            appender.ActivateOptions();
            // Only the logger repository of this assembly is configured.
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(MyLogHelper).Assembly), appender);
            return LogManager.GetLogger(typeof(MyLogHelper));
        }

        public static void Error(string title, string text)
        {
            log.Error(title + ": " + text);
        }
    }
}

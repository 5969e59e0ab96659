/*
 * Writes log entries through a single log4net logger, which is configured from the XML
 * configuration the first time the class is used. The logging methods push a nested-context entry
 * and pop it in a finally block. Most of them also set the "user" context property. Exceptions
 * thrown while writing an entry are swallowed so they do not reach callers. Each LogLevel maps to
 * the matching log4net call, with Debug as the fallback.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using log4net;

namespace prinoRa.calnoLio
{
    public sealed class Logging
    {
        // Log levels and directive of output
        public enum LogLevel
        {
            Debug,
            Info,
            Warn,
            /// <summary>
            /// Maps to log4net's Error level.
            /// </summary>
            Err,
            Fatal
        }

        private const string WINDOWS_APPLICATION = "Windows Application";
        private const string USER = "user";

        /// <summary>
        /// Shared by all methods and created in the static constructor before any of them runs.
        /// </summary>
        private static ILog logger;

        #region Constructors
        static Logging()
        {
            logger = LogManager.GetLogger(typeof(Logging));
            // Configuration errors are ignored, so the first use of the class does not throw
            // because of them.
            try
            {
                log4net.Config.XmlConfigurator.Configure();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Logging class constructor
        /// </summary>
        public Logging()
        {
        }
        #endregion

        #region Public Methods


        /// <summary>
        ///  This method gets the class name and Method name using the Stack Trace.
        /// </summary>
        /// <returns></returns>
        public static string GetModuleAndMethodName()
        {
            string sMethod = string.Empty;
            // Passing true captures file and source-line information from debug symbols when they
            // are available.
            StackTrace StackTrc = new StackTrace(true);
            if (StackTrc.FrameCount < 1)
            {
                sMethod = string.Empty;
            }
            else
            {
                StackFrame StkFrame = StackTrc.GetFrame(1);
                if (StkFrame == null)
                {
                    // Retries with a trace captured without file information.
                    StackTrc = new StackTrace();
                    StkFrame = StackTrc.GetFrame(1);
                }
                MethodBase M = StkFrame.GetMethod();
                sMethod = M.DeclaringType.Name + "." + M.Name + " on line number [" + StkFrame.GetFileLineNumber().ToString() + "] ";
            }
            return sMethod;
        }

        /// <summary>
        /// This method logs the message
        /// </summary>
        /// <param name="message">Hit Message to log</param>
        /// <param name="level">LogLevel</param>
        public static void Log(string message, LogLevel level)
        {
            // Delegates with an empty context, so the nested-context entry it pushes is empty.
            Log(message, level, string.Empty);
        }

        /// <summary>
        /// This method logs a message with the corresponding app context
        /// </summary>
        /// <param name="message"></param>
        /// <param name="level"></param>
        /// <param name="context"></param>
        public static void Log(string message, LogLevel level, string context)
        {
            try
            {
                log4net.MDC.Set(USER, WINDOWS_APPLICATION);
                // Popped in the finally block so the entry does not carry over into later log
                // calls on this thread.
                log4net.NDC.Push(context);
                if (level == LogLevel.Debug)
                {
                    logger.Debug(message);
                }
                else if (level == LogLevel.Err)
                {
                    logger.Error(message);
                }
                else if (level == LogLevel.Fatal)
                {
                    logger.Fatal(message);
                }
                else if (level == LogLevel.Info)
                {
                    logger.Info(message);
                }
                else if (level == LogLevel.Warn)
                {
                    logger.Warn(message);
                }
                else
                {
                    // Reached only for values outside the enum, such as (LogLevel)7.
                    logger.Debug(message);
                }
            }
            catch
            {
            }
            finally
            {
                log4net.NDC.Pop();
            }
        }

        /// <summary>
        /// This method logs a message with the corresponding class and module name
        /// </summary>
        /// <param name="AdditionalMessage"></param>
        /// <param name="classAndModuleName"></param>
        /// <param name="level"></param>
        public static void LogData(string AdditionalMessage, string classAndModuleName, LogLevel level)
        {
            try
            {
                StringBuilder sb = new StringBuilder("");
                // No separator is added: "Foo.Bar" and "done" become "Foo.Bardone", so callers
                // supply any spacing.
                sb.Append(classAndModuleName + AdditionalMessage);
                log4net.NDC.Push( "");
                log4net.MDC.Set(USER, WINDOWS_APPLICATION);
                LogWithLevel(sb.ToString(), level);
            }
            catch
            {
            }
            finally
            {
                log4net.NDC.Pop();
            }
        }

        /// <summary>
        /// This method log appropriate message for exception
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="AdditionalMessage"></param>
        public static void LogException(Exception ex, string AdditionalMessage)
        {
            try
            {
                StringBuilder sb = new StringBuilder("");

                sb.Append( AdditionalMessage + " ");
                sb.Append(ex.ToString());
                Exception InnerException = ex.InnerException;
                // Appends each nested exception from outermost to innermost. For A wrapping B
                // wrapping C, the text is the message, a space, then A, B and C with nothing
                // between them.
                while (InnerException != null)
                {
                    sb.Append(InnerException.ToString());

                    if (InnerException.InnerException == null)
                    {
                        InnerException = null;
                    }
                    else
                    {
                        InnerException = InnerException.InnerException;
                    }
                }
                log4net.NDC.Push(string.Empty);
                // Written as one Error entry. This overload doesn't set the user property, so the
                // entry carries whatever value the current thread last set.
                logger.Error(sb.ToString());
            }
            catch
            {
            }
            finally
            {
                log4net.NDC.Pop();
            }
        }

        /// <summary>
        /// This method logs the error message
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="AdditionalMessage"></param>
        /// <param name="classAndModuleName"></param>
        public static void LogException(Exception ex, string AdditionalMessage, string classAndModuleName)
        {
            try
            {
                StringBuilder sb = new StringBuilder("");
                // Example: "" gives "Foo.Bar has an error!!!" and "timeout" gives "Foo.Bar -
                // timeout".
                AdditionalMessage = AdditionalMessage == string.Empty ? " has an error!!!" : " - " + AdditionalMessage;
                sb.Append(classAndModuleName + AdditionalMessage);
                log4net.MDC.Set(USER, WINDOWS_APPLICATION);
                log4net.NDC.Push(string.Empty);
                // The exception is passed to log4net as a separate argument, so how it is rendered
                // depends on the configured layout.
                logger.Error(sb.ToString(), ex);

            }
            catch
            {
            }
            finally
            {
                log4net.NDC.Pop();
            }
        }

        /// <summary>
        /// The method logs the statement with the desired log level to trace file
        /// </summary>
        /// <param name="message">Message string to log</param>
        /// <param name="level">Log level</param>
        private static void LogWithLevel(string message, LogLevel level)
        {
            // Uses the same level mapping as Log; the caller handles the context properties.
            if (level == LogLevel.Debug)
            {
                logger.Debug(message);
            }
            else if (level == LogLevel.Err)
            {
                logger.Error(message);
            }
            else if (level == LogLevel.Fatal)
            {
                logger.Fatal(message);
            }
            else if (level == LogLevel.Info)
            {
                logger.Info(message);
            }
            else if (level == LogLevel.Warn)
            {
                logger.Warn(message);
            }
            else
            {
                logger.Debug(message);
            }
        }
        #endregion
    }
}

/*
 * Starts the web server when constructed and logs its progress. Any exception during startup is
 * logged as two error entries, the message and the stack trace, and is not rethrown, so
 * construction still completes.
 */
using System;
using System.Collections.Generic;

namespace prinoRa.calnoLio
{
    public class MainProgram
    {
        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public MainProgram()
        {
            try
            {
                Logging.Log("Main Program execution started....", Logging.LogLevel.Info);
                WebServer.startServer();
                Logging.Log("Waiting for responses....", Logging.LogLevel.Info);
            }
            catch (Exception e)
            {
                Logging.Log("Main Program execution Stoped.Error :" + e.Message, Logging.LogLevel.Err);
                Logging.Log("Stack Trace :" + e.StackTrace, Logging.LogLevel.Err);
            }
        }
        #endregion

    }
}

/*
 * Error text goes to standard error; ReportNullArgumentAndThrowException writes its message there
 * and then throws, so a caller never returns from it.
 */
using System;

namespace PRIRETIA.ACE.LOG.Foundation
{
    /// <summary>
    /// Writes log lines to standard error.
    /// </summary>
    public static class LogMessages
    {
        public static void LogError(string message)
        {
            Console.Error.WriteLine(message);
        }

        public static void Exception(Exception ex)
        {
            Console.Error.WriteLine(ex.GetType().Name + ": " + ex.Message);
        }

        public static void ReportNullArgumentAndThrowException(string argumentName)
        {
            Console.Error.WriteLine("Argument [" + argumentName + "] is null.");
            // The exception is thrown after the line is written, so the message reaches standard
            // error even when a caller catches it.
            throw new ArgumentNullException(argumentName);
        }
    }
}

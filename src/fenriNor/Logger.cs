/*
 * Appends timestamped lines to fenriNor.log in the executing assembly's directory. Log(string)
 * stamps the line with local time and passes it to LogToFile. Log(Exception) routes the exception
 * and up to two inner exceptions through Log(string), writing one file line for each.
 */
using System;
using System.Reflection;
using System.IO;

namespace bravaNix
{
    class Logger
    {
        /// <summary>
        /// Directory of the executing assembly's file, recomputed on each read.
        /// </summary>
        public static string LogFolder
        {
            get
            {
                string executableLocation = Assembly.GetExecutingAssembly().Location;
                return Path.GetDirectoryName(executableLocation);
            }
        }

        private static string LogPath
        {
            get
            {
                string logPath = "";
                if (LogFolder.Length > 0)
                {
                    logPath = Path.Combine(LogFolder, "fenriNor.log");
                }

                return logPath;
            }
        }

        /// <summary>
        /// Opens the file, appends one line and closes it for every message, so no handle stays
        /// open between calls; an empty LogPath skips writing.
        /// </summary>
        private static void LogToFile(string Message)
        {
            if (LogPath.Length > 0)
            {
                StreamWriter sw = File.AppendText(LogPath);
                sw.WriteLine(Message);
                sw.Close();
            }
        }

        /// <summary>
        /// Inner exceptions deeper than two levels are not logged. For an exception with one inner
        /// exception, the result is "stamp A; stamp B", each part also written as its own file
        /// line.
        /// </summary>
        public static string Log(System.Exception ex)
        {
            string logResult = Log(String.Format("Error - Message: {0}, Source: {1}, StackTrace: {2}", ex.Message, ex.Source, ex.StackTrace));

            if (ex.InnerException != null)
            {
                logResult += "; " + Log(String.Format("Error - Message: {0}, Source: {1}, StackTrace: {2}", ex.InnerException.Message, ex.InnerException.Source, ex.InnerException.StackTrace));
                if (ex.InnerException.InnerException != null)
                {
                    logResult += "; " + Log(String.Format("Error - Message: {0}, Source: {1}, StackTrace: {2}", ex.InnerException.InnerException.Message, ex.InnerException.InnerException.Source, ex.InnerException.InnerException.StackTrace));
                }
            }

            return logResult;
        }

        public static string Log(string Message)
        {
            string logResult = String.Format("{0} {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Message);

            LogToFile(logResult);

            return logResult;
        }
    }
}

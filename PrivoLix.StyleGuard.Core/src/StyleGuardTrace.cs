using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace PrivoLix.StyleGuard.Core
{
    public static class StyleGuardTrace
    {
        static TraceMessage traceWindow = null;
        static StreamWriter traceFile = null;

        const int maxFileSize = 2097152;   // 2 mb

        // Checks whether tracing of a particular type is turned on and the trace file is enabled
        public static bool IsTracingOn(StyleGuardTraceType type)
        {
            if (traceFile == null)
                return false;

            return (type >= StyleGuardSystem.TraceLevel);
        }

        // Called by TraceWindow form when it registers itself to receive trace messages
        public static void RegisterTraceWindow(TraceMessage tm)
        {
            traceWindow = tm;
        }

        public static void RegisterTraceFile(string logPath, string sgVersion, bool appendFile = false)
        {
            try
            {
                FileInfo fi = new FileInfo(logPath);
                if (fi.Exists && fi.Length > maxFileSize)
                    appendFile = false;
            }
            catch
            {
                appendFile = false;
            }
            
            try
            {
                RegisterTraceFile(new StreamWriter(logPath, appendFile), sgVersion);
            }
            catch
            {
            }
        }

        // Called at the beginning to register the stream writer to write to the trace file
        public static void RegisterTraceFile(StreamWriter sw, string sgVersion)
        {
            if (sw == null)
                return;
            
            traceFile = sw;
            sw.WriteLine("==========================================");
            sw.WriteLine("StyleGuard Version {0} - {1} {2} - {3}", sgVersion, Settings.CurrentAppType, Settings.CurrentAppVersion, Environment.OSVersion);
            sw.WriteLine("Date: {0} {1}", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString());
            sw.WriteLine("------------------------------------------");
            sw.Flush();
        }

        public static void CloseTraceFile()
        {
            if (traceFile == null)
                return;

            traceFile.WriteLine("============== END ==============");
            traceFile.Flush();

            traceFile.Close();
            traceFile = null;
        }

        private static void AddMsg(StyleGuardTraceType type, string title, string details)
        {
            string titletext = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(title))
                {
                    titletext = string.Format("{0}{1}", title, title.EndsWith("\n") ? "" : "\n");
                }

                if (traceWindow != null)
                {
                    traceWindow.Invoke(type, titletext, details);
                }

                if (Debugger.IsAttached)
                {
                    System.Diagnostics.Trace.Write(titletext + " " + details);
                }

                if (traceFile != null && (type >= StyleGuardSystem.TraceLevel))
                {
                    // Log header
                    traceFile.WriteLine(title);

                    // Log description about the exception
                    if (!string.IsNullOrEmpty(details))
                    {
                        traceFile.WriteLine("Exception Details:");
                        traceFile.WriteLine(details);
                    }
                    traceFile.Flush();
                }
            }
            catch
            {
                // Something failed - eating the exception for now.
                // Note: Care not to call any logging functions to avoid endless loops.
            }
        }

        public static void Debug(StyleGuardTraceType type, string msg, Exception ex = null)
        {
        }

        // Called by any component whom wants to log something
        public static void Log(StyleGuardTraceType type, string msg, Exception ex = null)
        {
            string details = string.Empty;
            if (ex != null)
            {
                StringBuilder sb = new StringBuilder(string.Empty);
                sb.AppendLine("==========BEGIN==========");
                sb.AppendLine(ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                if (!string.IsNullOrEmpty(ex.StackTrace))
                {
                    sb.AppendLine("   ---------------------");
                    sb.AppendLine(ex.StackTrace);
                }
                sb.AppendLine("==========END==========");

                details = sb.ToString();
            }
            AddMsg(type, msg, details);
        }

        /// <summary>
        /// CAUTION:
        /// This method is used when we want to log the text which was reported by some customer, either using the Browser Plugin or using Microsoft Word Plugin.
        /// If we simply log a long text, we won't be able to view the already existing logs, as the log file will become large very quickly.
        /// So this function transforms the input given to it converting the actual Line feeds and carriage returns to their string representations.
        /// This way what is output by this function is logged in the trace file and it become possible for us to view already existing logs.
        /// </summary>
        public static string TransformTextForLogging(string docText)
        {
            if (docText == null)
                return "(NULL)";

            if (string.IsNullOrWhiteSpace(docText))
                return docText;

            StringBuilder log = new StringBuilder(docText);
            log.Replace("\r", @"\r");
            log.Replace("\f", @"\f");
            log.Replace("\n", @"\n");
            log.Replace("\v", @"\v");
            log.Replace("\a", @"\a");
            log.Replace("\t", @"\t");
            return log.ToString();
        }
    }
}

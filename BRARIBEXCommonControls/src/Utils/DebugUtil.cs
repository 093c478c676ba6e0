/*
 * Static logging helpers: each method forwards to one shared logger named after the library, and
 * two separate start marks let callers log milliseconds elapsed since a start call.
 */
using BRARIBEX.Debug.Log;
using BRARIBEX.Shell.Registry;
using System;

namespace BRARIBEX.Common.Controls.Utils
{
    internal class DebugUtil
    {
        private static BRARIBEXLog logger = new BRARIBEXLog("BRARIBEXCommonControls");

        /// <summary>
        /// The shared settings store, handed over at start-up by Util.Init. The logger writes to
        /// standard error and reads no setting from it.
        /// </summary>
        private static BRARIBEXRegistry registry;

        public static void Init(BRARIBEXRegistry settings)
        {
            registry = settings;
        }

        public static void LogInfo(string str, params object[] args)
        {
            logger.Info(str, args);
        }

        public static void LogWarning(string str, params object[] args)
        {
            logger.Warning(str, args);
        }

        public static void LogError(string str, params object[] args)
        {
            logger.Error(str, args);
        }

        public static void LogFatal(string str, params object[] args)
        {
            logger.Fatal(str, args);
        }

        public static void LogReg(string str, params object[] args)
        {
            logger.Reg(str, args);
        }

        private static DateTime m_T1;

        /// <summary>
        /// Resets the shared mark; LogT2 and LogT3 both measure from it, so calling them in turn
        /// gives two readings against one start.
        /// </summary>
        public static void LogT1()
        {
            m_T1 = DateTime.Now;
            logger.Reg("T1");
        }

        public static void LogT2()
        {
            // The 0000 format rounds and pads to at least four digits, so 42.6 ms logs as T2 =
            // 0043; before any LogT1 the mark is the default DateTime and the value is huge.
            string str = "T2 = {0:0000}";
            logger.Reg(str, (DateTime.Now - m_T1).TotalMilliseconds);
        }

        public static void LogT3()
        {
            string str = "T3 = {0:0000}";
            logger.Reg(str, (DateTime.Now - m_T1).TotalMilliseconds);
        }

        private static DateTime m_ElaspedT1;
        public static void BeginStopWatch()
        {
            // One field holds the start, so a second BeginStopWatch before EndStopWatch overwrites
            // it and timings cannot nest.
            m_ElaspedT1 = DateTime.Now;
        }

        public static void EndStopWatch(string str)
        {
            logger.Reg(" {0} costs {1:0000}", str, (DateTime.Now - m_ElaspedT1).TotalMilliseconds);
        }
    }
}

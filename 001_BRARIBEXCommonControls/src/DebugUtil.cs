using System;
using System.Windows;
using System.Windows.Controls;


using BRARIBEX.Debug.Log;

namespace BRARIBEX.Common.Controls
{
    /// <summary>
    /// Logs under the "BRARIBEXCommonControls" name, with simple elapsed-time markers for
    /// diagnostics.
    /// </summary>
    class DebugUtil
    {
        static BRARIBEXLog logger;
        private static DateTime m_T1;
        private static DateTime m_ElaspedT1;

        static DebugUtil()
        {
            logger = new BRARIBEXLog("BRARIBEXCommonControls");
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

        /// <summary>
        /// LogT2 and LogT3 both measure from the latest LogT1. Before any LogT1, m_T1 is
        /// DateTime.MinValue and the reported time is meaningless.
        /// </summary>
        public static void LogT1()
        {
            m_T1 = System.DateTime.Now;
            logger.Reg("T1");
        }

        public static void LogT2()
        {
            // Milliseconds are padded to at least four digits, e.g. 37.2 logs as "0037".
            logger.Reg("T2 = {0:0000}", (System.DateTime.Now - m_T1).TotalMilliseconds);
        }

        public static void LogT3()
        {
            logger.Reg("T3 = {0:0000}", (System.DateTime.Now - m_T1).TotalMilliseconds);
        }

        /// <summary>
        /// This stopwatch is separate from the T1 markers, so both can run at once. It is a single
        /// shared static, so nested timings overwrite each other.
        /// </summary>
        public static void BeginStopWatch()
        {
            m_ElaspedT1 =  System.DateTime.Now;
        }

        public static void EndStopWatch(string str)
        {
            logger.Reg(" {0} costs {1:0000}", str, (System.DateTime.Now - m_ElaspedT1).TotalMilliseconds);
        }

    }
}

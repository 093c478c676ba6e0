using System;

namespace BRARIBEX.Debug.Log
{
    /// <summary>
    /// The library's logger: each call writes one formatted line, with its level and the logger's
    /// name, to standard error.
    /// </summary>
    public class BRARIBEXLog
    {
        private readonly string name;

        public BRARIBEXLog(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Its one caller passes 1 without saying what it means; the logger keeps nothing of it.
        /// </summary>
        public BRARIBEXLog(string name, int option) : this(name)
        {
        }

        public void Info(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public void Warning(string format, params object[] args)
        {
            Write("WARNING", format, args);
        }

        public void Error(string format, params object[] args)
        {
            Write("ERROR", format, args);
        }

        public void Fatal(string format, params object[] args)
        {
            Write("FATAL", format, args);
        }

        public void Reg(string format, params object[] args)
        {
            Write("REG", format, args);
        }

        /// <summary>
        /// A text passed without arguments is written as it is, so braces in it need no escaping.
        /// </summary>
        private void Write(string level, string format, object[] args)
        {
            string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
            Console.Error.WriteLine("[{0}] {1}: {2}", level, this.name, text);
        }
    }
}

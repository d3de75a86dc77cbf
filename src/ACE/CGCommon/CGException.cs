using System;

namespace ACE.CGCommon
{
    /// <summary>
    /// Base of all coded errors. Source is set to the module (or the source's type name) and the
    /// method; the message is the given text, or the module, method and code when none is given.
    /// </summary>
    public class CGException : Exception
    {
        /// <summary>
        /// Code of an error without one of its own; also the program's generic exit code.
        /// </summary>
        public const int ERROR_NUM_unCategorized = 24000;

        public CGException(object source, string method, int code, string msg) : this(LogHandler.SourceName(source), method, code, msg) { }
        public CGException(string module, string method, int code, string msg) : base(msg)
        {
            ErrorCode = code;
            Source = module + "." + method;
        }
        public CGException(object source, string method, string msg) : this(source, method, ERROR_NUM_unCategorized, msg) { }
        public CGException(string module, string method, string msg) : this(module, method, ERROR_NUM_unCategorized, msg) { }
        public CGException(object source, string method, int code) : this(LogHandler.SourceName(source), method, code) { }
        public CGException(string module, string method, int code) : this(module, method, code, Format(module + "." + method + " failed", code)) { }

        public int ErrorCode { get; private set; }

        /// <summary>
        /// Text followed by the code, e.g. "Login failed [14003]".
        /// </summary>
        public static string Format(string text, int code)
        {
            return text + " [" + code + "]";
        }
    }

    /// <summary>
    /// A log file could not be written. The program shows it and goes on.
    /// </summary>
    public class CGLogException : CGException
    {
        public CGLogException(object source, string method, string msg) : base(source, method, msg) { }
    }
}

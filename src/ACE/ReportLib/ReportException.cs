/*
 * Gives the report library its own exception type on top of CGException, so report errors can be
 * caught apart from other coded errors. Each constructor passes its arguments unchanged to the
 * matching base constructor; the source is an object or a module name, and the error carries a
 * code, a message, or both.
 */
using System;
using ACE.CGCommon;

namespace ACE.ReportLib
{
    /// <summary>
    /// Base of the coded errors raised by the report library.
    /// </summary>
    public class ReportException : CGException
    {
        public ReportException(Object source, string method, int code, string msg) : base(source, method, code, msg) { }
        public ReportException(string module, string method, int code, string msg) : base(module, method, code, msg) { }
        public ReportException(Object source, string method, string msg) : base(source, method, msg) { }
        public ReportException(string module, string method, string msg) : base(module, method, msg) { }
        public ReportException(Object source, string method, int code) : base(source, method, code) { }
        public ReportException(string module, string method, int code) : base(module, method, code) { }
    }
}

/*
 * Declares trace logging. The message is a Func<string>, so it is built only when called. The
 * compiler fills the method name and line number at each call site.
 */
using System;
using System.Runtime.CompilerServices;

namespace Valvonix.Toolbox.Tools
{
    public interface IBestLogger
    {
        bool TraceEnabled { get; }

        void Trace(Func<string> s, bool traceEnabled = true, [CallerMemberName] string method = null, [CallerLineNumber] int lineNumber = 0);
    }
}

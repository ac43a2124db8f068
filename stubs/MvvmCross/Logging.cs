// Stand-in for MvvmCross 6.1 (MvvmCross.Logging), written from this repository's callers.
using System;

namespace MvvmCross.Logging
{
    /// <summary>
    /// The levels stop at Error in this stub; MvvmCross's MvxLogLevel also has Fatal.
    /// </summary>
    public enum MvxLogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error
    }

    public interface IMvxLog
    {
        bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters);
    }

    public interface IMvxLogProvider
    {
        IMvxLog GetLogFor(Type type);
        IMvxLog GetLogFor(string name);
    }

    // The message goes to IMvxLog.Log as given; the log formats it with the arguments, if any.
    public static class MvxLogExtensions
    {
        public static void Trace(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Trace, () => message, null, args);

        public static void Debug(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Debug, () => message, null, args);

        public static void Info(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Info, () => message, null, args);

        public static void Warn(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Warn, () => message, null, args);

        public static void Error(this IMvxLog log, string message, params object[] args) => log.Log(MvxLogLevel.Error, () => message, null, args);

        public static void Error(this IMvxLog log, Func<string> messageFunc) => log.Log(MvxLogLevel.Error, messageFunc);

        public static void Error(this IMvxLog log, Exception exception, string message, params object[] args) => log.Log(MvxLogLevel.Error, () => message, exception, args);
    }
}

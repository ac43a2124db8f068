/*
 * Static logging front end that forwards to the IMvxLog registered with MvvmCross and queues calls
 * made before that registration. The static constructor asks to be called back when the log is
 * registered. The callback stores it and replays the queue in the order entries were added, under
 * the same lock that guards enqueuing.
 */
using System;
using System.Collections.Generic;
using MvvmCross;
using MvvmCross.Logging;

namespace Valvonix.Services
{
	/// <summary>
	/// Static class for logging, as an equivalence to cosmolog, also with queuing when lazy initialization in MVVMCross
	/// </summary>
	public static class Vap
	{
		public static void Log(MvxLogLevel level, string message, Exception exception = null,
                        params object[] formatParameters)
		{
			if (logProvider != null)
			{
				if (exception != null)
					logProvider.Log(level, () => message, exception, formatParameters);
				else
					logProvider.Log(level, () => message, null, formatParameters);
			}
			else
			{
				// The provider is checked again inside the lock. If the registration callback ran
				// between the first check and the lock, the queue has already been drained, so the
				// call recurses and takes the direct path instead of queuing an entry that would
				// never be replayed.
				lock (LogQueue)
				{
					if (logProvider == null)
					{
						LogQueue.Enqueue(new TraceItem
						{
							Exception = exception, FormatParameters = formatParameters, Level = level, Message = message
						});
						return;
					}
				}
				Log(level, message, exception, formatParameters);
			}
		}
		public static void Trace(string message, params object[] formatParameters) => Log(MvxLogLevel.Trace, message, null, formatParameters);
		public static void Warn(string message, params object[] formatParameters) => Log(MvxLogLevel.Warn, message, null, formatParameters);
		public static void Error(string message, Exception exception = null, params object[] formatParameters) => Log(MvxLogLevel.Error, message, exception, formatParameters);
		public static void Error(string message, params object[] formatParameters) => Log(MvxLogLevel.Error, message, null, formatParameters);

		private static IMvxLog logProvider;
		private static readonly Queue<TraceItem> LogQueue = new Queue<TraceItem>();

		static Vap()
		{
			Mvx.CallbackWhenRegistered<IMvxLog>(service =>
			{
				lock (LogQueue)
				{
					logProvider = service;
					// empty the queue
					while (LogQueue.Count > 0)
					{
						var trace = LogQueue.Dequeue();
						logProvider.Log(trace.Level, () => trace.Message, trace.Exception, trace.FormatParameters);
					}
				}
			});
		}

		private class TraceItem
		{
			public MvxLogLevel Level { get; set; }
			public string Message { get; set; }
			public Exception Exception { get; set; }
			public object[] FormatParameters { get; set; }
		}
	}
}

/*
 * MvvmCross log provider and log in one object: every GetLogFor returns this instance. Each Log
 * call formats the message, reports exceptions and warnings or worse through appcenterService, and
 * prints the message to remoteLogService and line by line to the console. Both services are filled
 * in by registration callbacks, so they stay null, and are skipped, until registered.
 */
using System;
using System.Collections.Generic;
using Jalvarex.Lib.Services;
using MvvmCross;
using MvvmCross.Logging;
using Valvonix.Toolbox.Tools;

namespace Valvonix.Services
{
	public class VapLogProvider : IMvxLogProvider, IMvxLog
	{
		// this is a log provider (for mvvmcross) that sends the logs to AppCenter
		// https://github.com/MvvmCross/MvvmCross/blob/e9aa57cb30bd2f68de94e04602b755b2ef5369f8/MvvmCross.Plugins/Sqlite.MvvmCross/SQLiteLogProvider.cs
		public VapLogProvider()
		{
			Mvx.CallbackWhenRegistered<IAzureMobileCenterService>(service => appcenterService = service);
			Mvx.CallbackWhenRegistered<IRemoteLogService>(service => remoteLogService = service);
		}

		public bool IsLogLevelEnabled(MvxLogLevel logLevel)
		{
			return true;
		}

		private IAzureMobileCenterService appcenterService;
		private IRemoteLogService remoteLogService;
		
		public IMvxLog GetLogFor(Type type)
		{
			return this;
		}

		public IMvxLog GetLogFor<T>()
		{
			return this;
		}

		public IMvxLog GetLogFor(string name)
		{
			return this;
		}

		public IDisposable OpenNestedContext(string message)
		{
			return null;
		}

		public IDisposable OpenMappedContext(string key, string value)
		{
			return null;
		}

		private static readonly object SyncConsoleWrite = new object();

		public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
		{
			if (messageFunc == null)
				return true;

			string message = messageFunc();
			try
			{
				// Formatting runs only when parameters are given. A mismatch such as "{0} {1}"
				// with one argument throws FormatException, and the text is replaced by a
				// description naming the argument count.
				if (message != null && formatParameters != null && formatParameters.Length > 0)
				{
					message = string.Format(message, formatParameters);
				}
			}
			catch (FormatException)
			{
				message = $"Error while formatting message {message} with {formatParameters?.Length ?? 0} arguments";
			}

			if (exception != null)
			{
				appcenterService?.TrackError(exception, new Dictionary<string, string>
				{ {"message", message}, {"logLevel", logLevel.ToString()}});
			}
			else if (logLevel >= MvxLogLevel.Warn)
			{
				appcenterService?.TrackError(new System.Exception(message), new Dictionary<string, string>
				{ {"message", message}, {"logLevel", logLevel.ToString()}});
			}

			// split log lines in several lines, so that they can be read completely in logcat
			lock (SyncConsoleWrite)
			{
				// The lock keeps the lines of concurrent calls from interleaving. With a null
				// message, the exception text alone is printed.
				if (message != null)
				{
					if (exception != null)
						message += exception.ToLongString(false);

					PrintLog(logLevel, message);
				}
				else if (exception != null)
				{
					message = exception.ToLongString(false);
					PrintLog(logLevel, message);
				}
			}

			return false;
		}

		protected virtual void PrintLog(MvxLogLevel level, string message)
		{
			// The whole message goes to the remote service once, and the returned task isn't
			// awaited.
			remoteLogService?.DoLog(message);

			// A message a, CR LF, b at Warn prints mvx:Warn:a then mvx:Warn:b; RemoveEmptyEntries
			// drops any empty piece a CR and LF pair can leave.
			foreach (var line in message.Split(new []{Environment.NewLine, "\n", "\r"}, StringSplitOptions.RemoveEmptyEntries))
				Console.WriteLine(string.Format("mvx:{0}:{1}", level, line));
		}
	}
}

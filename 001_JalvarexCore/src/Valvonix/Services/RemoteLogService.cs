/*
 * Sends each log message as a LogEntry through a SafeApiCallerService that exists only while
 * IsLogging is true. Turning IsLogging on takes the session's storage service and creates the
 * caller; turning it off disposes the caller and clears both references.
 */
using System.Threading.Tasks;
using Jalvarex.ApiSharedPcl.Entities;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Services;
using MvvmCross.Logging;
using Valvonix.Toolbox.Services;

namespace Valvonix.Services
{
	internal class RemoteLogService : IRemoteLogService
	{
		private readonly INetworkInfo networkInfo;
		private readonly ApiClient apiClient;
		private readonly IMvxLog log;
		private readonly UserSession userSession;

		private SafeStorageService safeStorageService;
		SafeApiCallerService safeApiCallerService;

		bool isLogging;
		public bool IsLogging
		{
			get => isLogging;
			set => SetIsLogging(value);
		}

		private void SetIsLogging(bool isLoggingOn)
		{
			// Setting the same value again returns here, so a second true keeps the live caller
			// and a second false doesn't dispose a null one.
			if (isLogging == isLoggingOn)
				return;

			isLogging = isLoggingOn;

			if (isLoggingOn)
			{
				safeStorageService = userSession.SafeStorageService;
				safeApiCallerService = new SafeApiCallerService(safeStorageService, networkInfo, apiClient, log){IsEnabled = false};
			}
			else
			{
				safeApiCallerService.Dispose();
				safeApiCallerService = null;
				safeStorageService = null;
			}
		}

		public RemoteLogService(INetworkInfo networkInfo, ApiClient apiClient, IMvxLog log, UserSession userSession)
		{
			System.Console.WriteLine("mvx:RemoteLogService starting");
			this.networkInfo = networkInfo;
			this.apiClient = apiClient;
			this.log = log;
			this.userSession = userSession;
		}


		public async Task DoLog(string message)
		{
			if (!IsLogging)
				return;

			// Read before the await, so Send uses the caller that was present when DoLog began.
			var caller = safeApiCallerService;
			var entry = new LogEntry
				{
					Id = await safeStorageService.GetNextId<LogEntry>(), 
					Date = System.DateTimeOffset.Now, 
					Message = message
				};

			caller.Send(entry, entry.Id, false);
		}
	}
}

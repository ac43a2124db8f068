/*
 * Asks the server whether a connected BLE peripheral needs new firmware, based on its hardware
 * info. It then asks or tells the user, and flashes the firmware through the DFU service.
 * CheckFirmware must run first: it stores the firmware bytes and options and sets
 * WillUpdateFirmware. UpdateFirmware then unpacks those bytes and subscribes to the DFU status
 * stream. Only after that does it switch the device into DFU mode, so its true result means the
 * flash started, not that it finished. The outcome is reported through alerts and the onFinished
 * callback.
 */
using Jalvarex.ApiModels.Entities;
using Jalvarex.ApiSharedPcl.Entities;
using Jalvarex.ApiSharedPcl.Responses;
using Jalvarex.Lib.Models;
using Jalvarex.Lib.Resources;
using MvvmCross;
using MvvmCross.Logging;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Valvonix.MvvmCross.UserInteraction;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Services;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.Lib.Services
{
	internal sealed class JalvarexFirmwareUpgrader
	{
		private readonly ApiClient api;
		private readonly IUserInteraction ui;
		private readonly JalvarexService jalvarexService;
		private readonly IMvxLog log;
		private readonly IHardwareInfo hwInfo;
		private readonly UserSession userSession;
		/// <summary>
		/// Raw firmware package from the server, set only by CheckFirmwareInternal; UpdateFirmware
		/// throws while it is null.
		/// </summary>
		private byte[] firmware;

		public FirmwareOptions FirmwareOptions { get; private set; }
		/// <summary>
		/// True when the user accepted, or was told of, an upgrade. False on cancel, decline or the
		/// 24-hour snooze. Null when the server call failed or offered no firmware.
		/// </summary>
		public bool? WillUpdateFirmware { get; private set; }

		public JalvarexFirmwareUpgrader(ApiClient api,
		                             IUserInteraction ui,
		                             WorkerServiceFactory workerServiceFactory,
		                             IMvxLog logger,
		                             IHardwareInfo hwInfo,
		                             UserSession userSession)
		{
			this.api = api;
			this.ui = ui;
			// Only the JalvarexService is kept from the factory; it switches the peripheral into
			// DFU mode.
			this.jalvarexService = workerServiceFactory.JalvarexService;
			this.log = logger;
			this.hwInfo = hwInfo;
			this.userSession = userSession;
		}

		//Ask to install firmware if necessary
		public async Task CheckFirmware(BlePeripheralConnection peripheralConnection,
		                                bool forceUpdate,
		                                CancellationToken cancel)
		{
			WillUpdateFirmware = await CheckFirmwareInternal(peripheralConnection, forceUpdate, cancel);
		}

		//Launch firmware upgrade process
		public async Task<bool> UpdateFirmware(BlePeripheralConnection peripheralConnection,
		                                       Action onFinished)
		{
			if (peripheralConnection == null)
			{
				throw new ArgumentNullException(nameof(peripheralConnection));
			}
			// Enforces the call order, since only CheckFirmware fills this field.
			if (firmware == null)
			{
				throw new ArgumentException(
					"You have to call CheckFirmware() first and call this method only if it returns true or null");
			}

			log.Trace("JalvarexFirmwareUpgrader new firmware available");
			var dfuFirmware = new DfuFirmware();
			// Unpacks the bytes; any result other than Success returns false before the device is
			// touched.
			var result = await dfuFirmware.Load(firmware);
			log.Trace($"JalvarexFirmwareUpgrader new firmware load:{result}");
			if (result != DfuStreamZipResult.Success)
			{
				return false;
			}


			log.Trace("JalvarexFirmwareUpgrader new firmware starting flash process");
			// The private overload returns once DFU mode is entered; success or failure of the
			// flash arrives later through onFinished.
			return await UpdateFirmware(peripheralConnection, dfuFirmware, onFinished);
		}


		private async Task<bool?> CheckFirmwareInternal(BlePeripheralConnection peripheralConnection,
		                                                bool forceUpdate,
		                                                CancellationToken cancel)
		{
			// Forcing uses "0.0.0", which always passes the version check below, so the
			// invalid-version branch is skipped.
			var firmwareRevision = peripheralConnection.HardwareInfo.FirmwareRevision;
			if (forceUpdate)
			{
				firmwareRevision = "0.0.0";
			}

			// Only a leading major.minor.patch is needed: "1.4.2-beta" matches, "v1.4" or an empty
			// revision does not.
			var regex = new Regex(@"^\d+\.\d+\.\d+");
			if (string.IsNullOrWhiteSpace(firmwareRevision) || !regex.IsMatch(firmwareRevision))
			{
				try
				{
					// A cancelled delay means the app is stopping, so no upgrade is offered.
					await Task.Delay(300, cancel).ConfigureAwait(false);
				}
				catch (TaskCanceledException)
				{
					//app is stopping
					return false;
				}
				// Manufacturer here is the phone's, not the peripheral's. On Apple phones an
				// unreadable revision triggers an alert and a forced download. This skips the
				// snooze and the confirmation and leaves FirmwareOptions unchanged.
				if (hwInfo.Manufacturer.ToLowerInvariant() == "apple")
				{
					await ui.Alert(Texts.FirmwareUpgrade_InvalidVersion, "", Texts.OK).ConfigureAwait(false);
					firmware = (await CheckUpdateFirmware(peripheralConnection, true, cancel).ConfigureAwait(false))?.Firmware;
					return firmware != null;
				}

				if (cancel.IsCancellationRequested)
				{
					return false;
				}
			}

			// The snooze only applies to non-Apple phones: a decline at 10:00 suppresses checks
			// until 10:00 the next day.
			if (hwInfo.Manufacturer.ToLowerInvariant() != "apple")
			{
				//avoid disturbing the user if already cancelled recently
				if (userSession.DateLastUpdateCancelled.AddHours(24) > DateTime.Now)
				{
					return false;
				}
			}

			var result = await CheckUpdateFirmware(peripheralConnection, forceUpdate, cancel);
			FirmwareOptions = result?.FirmwareOptions;
			firmware = result?.Firmware;
			// Null, unlike false, means there was nothing to install or the call failed; the log
			// tells which.
			if (result?.Firmware == null)
			{
				log.Trace(result == null
					          ? "JalvarexFirmwareUpgrader CheckFirmware server call failed"
					          : "JalvarexFirmwareUpgrader CheckFirmware server says no upgrade available");
				return null;
			}

			// Optional upgrades (Required false or null) need confirmation. Declining stores the
			// time and saves the session, which starts the 24-hour snooze above.
			if (result.Required != true)
			{
				var yes = await ui.Confirm(Texts.FirmwareUpgrade_UpgradeAvailable, null,
				                           Texts.OK, Texts.Cancel, cancel);
				if (cancel.IsCancellationRequested)
				{
					return false;
				}
				if (!yes)
				{
					//avoid disturbing the user for the next 24hours
					userSession.DateLastUpdateCancelled = DateTimeOffset.Now;
					userSession.SaveSession();
					return false;
				}
			}
			else
			{
				// A required upgrade is only announced; the user cannot decline it.
				await ui.Alert(Texts.FirmwareUpgrade_UpgradeAvailable, "", Texts.OK);
				if (cancel.IsCancellationRequested)
				{
					return false;
				}
			}

			return true;
		}


		private async Task<FirmwareApiResult> CheckUpdateFirmware(BlePeripheralConnection peripheralConnection,
		                                                          bool forceUpdate,
		                                                          CancellationToken cancel)
		{
			// Shadows the hwInfo field: this is the peripheral's info, not the phone's.
			var hwInfo = peripheralConnection.HardwareInfo;

			// Reporting "0.0.0" when forced makes the server treat the device as outdated; Model
			// is filled from the peripheral's Manufacturer.
			var result = await api.Firmware(new JalvarexDevice
			                                {
				                                FirmwareVersion = forceUpdate ? "0.0.0" : hwInfo.FirmwareRevision,
				                                HardwareVersion = hwInfo.HardwareRevision,
				                                Model = hwInfo.Manufacturer,
				                                MacAddress = hwInfo.MacAddress,
				                                Serial = hwInfo.SerialNumber,
			                                }, cancel);
			// Failed calls are logged and collapse to null, which the caller treats as "no
			// upgrade".
			if (result.IsSuccess)
			{
				return result;
			}

			log.Trace($"CheckUpdateFirmware failed: {result.ErrorCode} {result.ErrorText}");
			return null;
		}

		private async Task<bool> UpdateFirmware(BlePeripheralConnection peripheralConnection,
		                                        DfuFirmware firmware,
		                                        Action onFinished)
		{
			// Create the dismissIndicator in this method to make sure it is when the OS is not suspended and is able to display the loading dialog
			var dismissIndicator = new CancellationTokenSource();

			// android seems to display the loading dialog later (a minimum of one second) and dismissed it only after the first notifications  so it has a DismissOnCancel enabling to make sure loading dialog will be dismissed.
			var percentIndicator = ui.WaitIndicator(dismissIndicator.Token, Texts.FirmwareUpgrade_PreparingUpgrade,
			                                        Texts.FirmwareUpgrade_WaitTitle, 0);

			// Declared before the handlers so they can dispose it. Null then marks the upgrade as
			// already ended, and the timeout handler checks for that.
			IDisposable updateFirmwareSubscription = null;
			try //await task:any exception will trigger
			{
				//get mac address from peripehral because HardwaerInfio property is setted much later
				var macAddress = peripheralConnection.HardwareInfo.MacAddress;
				//upgrade timeout
				var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(2));

				var dfu = Mvx.Resolve<IBleDfuService>();
				// Starts at -1 so the first Uploading status always updates the text.
				int lastPercentDone = -1;
				// The subscription is in place before SwitchToDfu runs below; each status runs
				// this async handler without the stream awaiting it.
				updateFirmwareSubscription = dfu.UpdateFirmware(firmware, macAddress)
				                                .Subscribe(async status =>
				                                {
					                                log.Trace($"Firmware upgrade status changed to {status.State} {status.PercentDone}%");
					                                // States are compared by order: anything at or past
					                                // Succeeded stops the two-minute timeout.
					                                if (timeout != null && status.State >=
					                                    FirmwareUpdateStatusState.Succeeded)
					                                {
						                                //dispose timeout as soon as module has good firmware
						                                timeout.Dispose();
						                                timeout = null;
					                                }

					                                if (status.State == FirmwareUpdateStatusState.Succeeded)
					                                {
						                                // Clearing the subscription also disarms the timeout
						                                // handler, which only acts while it is non-null.
						                                updateFirmwareSubscription?.Dispose();
						                                updateFirmwareSubscription = null;
						                                dismissIndicator.Cancel();
						                                await ui.Alert(Texts.FirmwareUpgrade_UpgradeSucceeded,
						                                               Texts.FirmwareUpgrade_UpgradeSucceededTitle,
						                                               Texts.OK);
						                                onFinished();
					                                }
					                                else if (status.State >= FirmwareUpdateStatusState.Failure)
					                                {
						                                dismissIndicator.Cancel();
						                                await ui.Alert(
						                                               $"{Texts.FirmwareUpgrade_UpgradeFailed} {status.State}",
						                                               Texts.FirmwareUpgrade_UpgradeFailedTitle,
						                                               Texts.OK);
						                                onFinished();
					                                }
					                                else
					                                {
						                                // Repeated Uploading percentages are dropped:
						                                // statuses at 10, 10, 11 update the text twice.
						                                // Other states always update it.
						                                if (status.State == FirmwareUpdateStatusState.Uploading)
						                                {
							                                if (lastPercentDone == status.PercentDone)
							                                {
								                                return;
							                                }
							                                lastPercentDone = status.PercentDone;
						                                }
						                                percentIndicator.Body =
							                                string.Format(Texts.FirmwareUpgrade_Upgrading,
							                                              status.State,
							                                              status.PercentDone);
					                                }
				                                },
				                                                   async exception =>
				                                                   {
					                                                   // The error path also disposes the timeout, so the
					                                                   // timeout alert cannot follow this one.
					                                                   timeout?.Dispose();
					                                                   timeout = null;
					                                                   updateFirmwareSubscription?.Dispose();
					                                                   updateFirmwareSubscription = null;
					                                                   dismissIndicator.Cancel();
					                                                   log.Error($"Firmware update failed: {exception.Message}");
					                                                   await ui.Alert(
						                                                   Texts.FirmwareUpgrade_UpgradeFailed +
						                                                   " technical error:" +
						                                                   exception.Message,
						                                                   Texts.FirmwareUpgrade_UpgradeFailedTitle,
						                                                   Texts.OK);
					                                                   onFinished();
				                                                   });

				//event handler
				timeout?.Token.Register(async () =>
				{
					if (updateFirmwareSubscription != null)
					{
						log.Error($"Updatefirmware timeout");
						updateFirmwareSubscription?.Dispose();
						updateFirmwareSubscription = null;
						dismissIndicator.Cancel();
						await ui.Alert(Texts.FirmwareUpgrade_FailedDfuTimedOut,
						               Texts.FirmwareUpgrade_UpgradeFailedTitle,
						               "OK");
						onFinished();
					}
				});


				// Reboots the peripheral into DFU mode. On failure everything is torn down and
				// false is returned.
				if (!await jalvarexService.SwitchToDfu(peripheralConnection))
				{
					log.Error($"Updatefirmware SwitchToDfu failed");

					updateFirmwareSubscription?.Dispose();
					updateFirmwareSubscription = null;
					dismissIndicator.Cancel();
					await ui.Alert(Texts.FirmwareUpgrade_FailedDfuSwitchFailed,
					               Texts.FirmwareUpgrade_UpgradeFailedTitle,
					               "OK");
					onFinished();

					return false;
				}
			}
			catch (Exception e)
			{
				log.Error(e.ToLongString(true));
				updateFirmwareSubscription?.Dispose();
				updateFirmwareSubscription = null;
				dismissIndicator.Cancel();
				await ui.Alert(Texts.FirmwareUpgrade_UpgradeFailed + " technical error:" + e.Message,
				               Texts.FirmwareUpgrade_UpgradeFailedTitle, Texts.OK);
				onFinished();
				return false;
			}

			// True only means DFU mode was entered and the flash is under way.
			return true;
		}
	}
}

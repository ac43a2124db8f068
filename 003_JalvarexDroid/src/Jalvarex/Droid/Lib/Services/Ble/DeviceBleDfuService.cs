using Android.Bluetooth;
using Android.OS;
using Jalvarex.Lib.Services;
using MvvmCross;
using MvvmCross.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Tools;

// ReSharper disable SuggestVarOrType_SimpleTypes
// ReSharper disable MergeIntoPattern

namespace Jalvarex.Droid.Lib.Services.Ble
{
	// cf NordicDFU BleDfuServiceImpl

	[Android.Runtime.Preserve(AllMembers = true)]
	internal class DeviceBleDfuService : IBleDfuService
	{
		readonly IMvxLog log;
		/// <summary>
		/// The device in DFU mode is found by this service UUID plus the exact advertised name; the
		/// two characteristics are picked out after connecting.
		/// </summary>
		static readonly ComparableUuid BleNrfDfuService = "FE59";
		static readonly ComparableUuid BleNrfSecureDfuPacket = "8EC90002-F315-4F60-9FB8-838830DAEA50";
		static readonly ComparableUuid BleNrfSecureDfuControlPoint = "8EC90001-F315-4F60-9FB8-838830DAEA50";
		const string BleJalvarexDeviceNameWhenInDfu = "DfuJALVAREX";

		private readonly IBleAdapterManager bleManager;
		/// <summary>
		/// this is the default value and can be overridden in dfu updates
		/// it allows for only having a notification say that dfu went OK every FRACTION_CHUNK size
		/// </summary>
		public int PacketReceiptNotificationParameter { get; set; } = 12;
		/// <summary>
		/// Set by InitDfuCharacteristics on each connection and set to null when the last
		/// ConnectDfu subscriber leaves; the upload loop assumes both are set.
		/// </summary>
		SecureDfuPacket dfuPacket;
		SecureDfuControlPoint dfuControlPoint;
		IDisposable adapterStateSubscription;
		IDisposable discoverSubscription;
		/// <summary>
		/// Fan-out for the one shared connectSubscription: each ConnectDfu subscriber is added
		/// here, and the connection is released when the list empties.
		/// </summary>
		private readonly ActionList<Tuple<PeripheralConnectionController, bool>> connectDfuActions =
			new ActionList<Tuple<PeripheralConnectionController, bool>>();
		IDisposable connectDfuSubscription;
		/// <summary>
		/// Replaced on each subscription. Cancelling stops the chain at its next check; the upload
		/// loop itself never checks it.
		/// </summary>
		CancellationTokenSource cancelUpdateFirmware;
		private IDisposable connectSubscription;

		[Android.Runtime.Preserve(AllMembers = true)]
		public DeviceBleDfuService(IMvxLog logger)
		{
			log = logger;
			bleManager = Mvx.Resolve<IBleAdapterManager>();
		}

		/// <summary>
		/// Waits for the adapter to be On, scans for the device in DFU mode, pauses a second,
		/// connects, then runs the Secure DFU state machine. Progress and results go to the
		/// subscriber's action.
		/// </summary>
		public IObservable<FirmwareUpdateStatus> UpdateFirmware(IDfuFirmware firmware, string macAddress)
		{
			log.Trace("Dfu UpdateFirmware");
			// The unsubscribe cancels the run and drops the adapter, scan and connection
			// subscriptions.
			return new Observable<FirmwareUpdateStatus>((action) =>
				{
					// not very elegant but
					// this Action must not be called at each subscription else it would break adapterstate etc

					return () =>
					{
						cancelUpdateFirmware.Cancel();
						adapterStateSubscription?.Dispose();
						discoverSubscription?.Dispose();
						connectDfuSubscription?.Dispose();
					};
				}, true
			)
			.WhenSubscribed((action) =>
				{
					// A new subscription cancels a run started by an earlier one; the
					// subscriptions and characteristics are fields shared with that run.
					cancelUpdateFirmware?.Cancel();
					cancelUpdateFirmware = new CancellationTokenSource();

					bool isFirmwareSent = false;
					// Shared by the connect-error and disconnect paths. Decremented before the
					// test, so failures one to four rescan and the fifth gives up.
					int connectRetryCount = 5;

					void HandleException(Exception exception)
					{
						// The exception itself is dropped; only an Error status reaches the
						// subscriber.
						action(new FirmwareUpdateStatus { State = FirmwareUpdateStatusState.Error });
					}

					// Ignores every state but On. The first On ends the adapter subscription so a
					// later toggle cannot start a second scan; the retry paths call this directly
					// to rescan.
					void HandleAdapterStateOn(BluetoothActivationStatus state)
					{
						log.Trace($"Dfu AdapterState changed to {state}");
						if (state != BluetoothActivationStatus.On)
							return;

						// first on event, unsubscribe
						adapterStateSubscription?.Dispose();
						adapterStateSubscription = null;

						if (cancelUpdateFirmware.IsCancellationRequested)
							return;

						log.Trace("Dfu Discovering DFU");

						// First() keeps only the first matching advertisement.
						discoverSubscription = DiscoverDfu()
							.First()
							.Subscribe(peripheral => OnDfuDiscovered(peripheral), HandleException, true);
					}

					async Task OnDfuDiscovered(BluetoothDevice peripheral)
					{
						log.Trace("Dfu discovered");
						// first on event, unsubscribe
						discoverSubscription?.Dispose();
						discoverSubscription = null;

						if (cancelUpdateFirmware.IsCancellationRequested)
							return;

						action(new FirmwareUpdateStatus { State = FirmwareUpdateStatusState.Connecting });
						// Reset on each connection. Once set, a disconnect or connect error is not
						// retried, since the device drops the link after executing the full image.
						isFirmwareSent = false;

						log.Trace("Dfu connecting");
						// Cancellation is checked again after this one-second pause, before
						// connecting.
						await Task.Delay(1000);

						if (cancelUpdateFirmware.IsCancellationRequested)
							return;

						connectDfuSubscription = ConnectDfu(peripheral)
							.Subscribe(async tuple =>
							{
								try
								{
									await OnDfuConnectionChanged(tuple);
								}
								catch (Exception exception)
								{
									HandleException(exception);
								}
							}, OnDfuConnectError, true);
					}

					void OnDfuConnectError(Exception exception)
					{
						log.Trace($"Dfu connecting exception {exception.Message}");

						// won't be executed again, as it's a simple subscribe
						// first on event, unsubscribe
						connectDfuSubscription?.Dispose();
						connectDfuSubscription = null;

						if (cancelUpdateFirmware.IsCancellationRequested)
							return;

						if (!isFirmwareSent)
						{
							var state = BluetoothActivationStatus.Off;
							// Reads the current adapter state by subscribing and disposing at
							// once. If no value arrives during Subscribe, state stays Off and no
							// retry happens.
							bleManager.AdapterState.Subscribe(status => state = status).Dispose();
							if (--connectRetryCount > 0 && state == BluetoothActivationStatus.On)
								HandleAdapterStateOn(BluetoothActivationStatus.On);
							else
								action(new FirmwareUpdateStatus { State = FirmwareUpdateStatusState.Error });
						}
					}

					async Task OnDfuConnectionChanged(Tuple<PeripheralConnectionController, bool> tuple)
					{
						// False means disconnected or the DFU service was not found.
						if (!tuple.Item2)
						{
							log.Trace($"Dfu ConnectionChanged (disconnected)");
							// won't be executed once, as it's a simple subscribe
							// first on event, unsubscribe

							connectDfuSubscription?.Dispose();
							connectDfuSubscription = null;

							if (cancelUpdateFirmware.IsCancellationRequested)
								return;

							if (!isFirmwareSent)
							{
								var adapterState = BluetoothActivationStatus.Off;
								bleManager.AdapterState.Subscribe(status => adapterState = status).Dispose();

								if (--connectRetryCount > 0 && adapterState == BluetoothActivationStatus.On)
								{
									// Unlike the connect-error path, reports Scanning before
									// rescanning and ConnectionFailed when retries run out.
									action(new FirmwareUpdateStatus { State = FirmwareUpdateStatusState.Scanning });
									HandleAdapterStateOn(BluetoothActivationStatus.On);
								}
								else
									action(new FirmwareUpdateStatus { State = FirmwareUpdateStatusState.ConnectionFailed });
							}

							return;
						}

						// connected
						log.Trace("Dfu ConnectionChanged (connected)");
						action(new FirmwareUpdateStatus { State = FirmwareUpdateStatusState.Connected });

						log.Trace("Dfu calling InitDfuCharacteristics");
						// Throws if either DFU characteristic is missing.
						InitDfuCharacteristics(tuple.Item1);

						// Bounds retries after a bad CRC or a failed CreateDataObject.
						// numberOfTriesFrom0 is shared by all of them and reset after each
						// success.
						int numberOfTries = 4;
						int numberOfTriesFrom0 = 0;

						// enableNotifications
						// readCommandInfo
						// sendInitPacketCreateCommand
						// sendInitPacketWriteData
						// sendCalculateChecksumForInitPacket
						// executeCommandForInitPacket
						// createDataObject
						// sendDataObjectWriteData
						// sendDataObjectResume
						// sendCalculateChecksum
						// executeCommand
						// finished
						// failed

						// packet format:
						// Packet is composed of two fields: 
						// - opcode (1 byte) indicating operation code,
						// - payload (variable length) with additional operation parameters.
						// Responses received in the Notification handler is also composed of two fields:
						// - opcode (1 byte) indicating which request operation is been responded to,
						// - status code (1 byte) representing the status of executing the request.

						FirmwareUpdateState state = FirmwareUpdateState.EnableNotifications;

						// nitPacket / dat file
						if (firmware.InitPacket == null)
						{
							// The init packet is always sent before any data; without it nothing
							// is uploaded.
							log.Error("Dfu init packet required");
							action(new FirmwareUpdateStatus { State = FirmwareUpdateStatusState.Failed });
							return;
						}

						log.Trace("UpdateFirmware: uploading");
						action(new FirmwareUpdateStatus { State = FirmwareUpdateStatusState.Uploading });

						int packetSize = 0;
						int resumeOffset = 0;
						// Runs until state reaches Finished or Failed, the two highest enum
						// values, so every working state must be numbered below Finished.
						do
						{
							log.Debug($"UpdateFirmware: {state}");
							string error = null;
							switch (state)
							{
								case FirmwareUpdateState.EnableNotifications:
									if (!await dfuControlPoint.EnableNotifications())
										error = "UpdateFirmware: can not EnableNotifications on dfuControlPoint";
									else
										state = FirmwareUpdateState.ReadCommandInfo;
									break;

								case FirmwareUpdateState.ReadCommandInfo:
									// PRN 0, so no receipt notifications arrive while the command
									// object is handled.
									await SendNotificationPacketReceiptNotificationParameter(0);
									var selectResponse = await dfuControlPoint.Send(new SecureDfuRequest
										{ Command = SecureDfuRequestCommand.ReadCommandObjectInfo });
									if (selectResponse == null)
										error = "UpdateFirmware: ReadCommandObjectInfo command failed";
									else
									{
										// MaxSize is the largest object the device accepts; Offset
										// and Crc describe what it already holds.
										packetSize = (int)selectResponse.MaxSize;
										resumeOffset = (int)selectResponse.Offset;
										if (resumeOffset > 0)
										{
											// Only a CRC-matched, complete init packet skips
											// straight to execute; otherwise the whole init packet
											// is created and sent again.
											if (VerifyCrc(firmware.InitPacket, resumeOffset, selectResponse.Crc))
											{
												// the init packet or a part of it already sent
												state = (resumeOffset >= firmware.InitPacket.Length)
													? FirmwareUpdateState.ExecuteCommandForInitPacket
													: FirmwareUpdateState.SendInitPacketCreateCommand;
											}
											else
											{
												// invalid init data send it again
												resumeOffset = 0;
												state = FirmwareUpdateState.SendInitPacketCreateCommand;
											}
										}
										else
											state = FirmwareUpdateState.SendInitPacketCreateCommand;
									}
									break;

								case FirmwareUpdateState.SendInitPacketCreateCommand:
									// Size is the full init packet length, which is what the
									// device expects to receive next.
									if ((await dfuControlPoint.Send(new SecureDfuRequest
										{ Command = SecureDfuRequestCommand.CreateCommandObject, Size = (uint)firmware.InitPacket.Length }))
										== null)
										error = "UpdateFirmware: SendInitPacket CreateCommandObject command failed";
									else
										state = FirmwareUpdateState.SendInitPacket;
									break;

								case FirmwareUpdateState.SendInitPacket:
									if (await SendNotificationPacketReceiptNotificationParameter(0) == null)
										error = "UpdateFirmware: SendInitPacket setPrnValue command failed";
									else if (!await dfuPacket.SendInitPacket(firmware.InitPacket))
										error = "UpdateFirmware: SendInitPacket CreateCommandObject command failed";
									else
										state = FirmwareUpdateState.SendCalculateChecksumForInitPacket;
									break;


								// Both checksum states share one request; state decides whether
								// the CRC is checked against the init packet or the data.
								case FirmwareUpdateState.SendCalculateChecksumForInitPacket:
								case FirmwareUpdateState.SendCalculateChecksum:
									var response = await dfuControlPoint.Send(new SecureDfuRequest
										{ Command = SecureDfuRequestCommand.CalculateChecksumCommand });
									if (response == null)
										error = "UpdateFirmware: CalculateChecksumCommand failed";
									else if (state == FirmwareUpdateState.SendCalculateChecksumForInitPacket)
									{
										if (VerifyCrc(firmware.InitPacket, firmware.InitPacket.Length, response.Crc))
										{
											numberOfTriesFrom0 = 0;
											state = FirmwareUpdateState.ExecuteCommandForInitPacket;
										}
										else if (numberOfTriesFrom0++ < numberOfTries)
										{
											log.Warn($"UpdateFirmware: CalculateChecksumCommand BAD CRC (InitPacket). Retrying {numberOfTriesFrom0}");
											state = FirmwareUpdateState.SendInitPacketCreateCommand;
										}
										else
											error = "UpdateFirmware: CalculateChecksumCommand BAD CRC (InitPacket)";
									}
									else if (VerifyCrc(firmware.Data, (int)response.Offset, response.Crc))
									{
										// The device's offset becomes resumeOffset only once the
										// CRC over that many bytes matches.
										resumeOffset = (int)response.Offset;
										numberOfTriesFrom0 = 0;
										state = FirmwareUpdateState.ExecuteCommand;
									}
									else if (numberOfTriesFrom0++ < numberOfTries)
									{
										log.Warn($"UpdateFirmware: CalculateChecksumCommand BAD CRC (Data offset={response.Offset} offset={resumeOffset}). Retrying {numberOfTriesFrom0}");
										// Retries resend the object from the unchanged
										// resumeOffset.
										state = FirmwareUpdateState.CreateDataObject;
									}
									else
										error = $"UpdateFirmware: CalculateChecksumCommand BAD CRC (Data offset={response.Offset} offset={resumeOffset})";
									break;

								case FirmwareUpdateState.ExecuteCommandForInitPacket:
									if (await dfuControlPoint.Send(new SecureDfuRequest { Command = SecureDfuRequestCommand.ExecuteCommand }) == null)
										error = "UpdateFirmware: ExecuteCommandForInitPacket failed";
									else
									{
										// Send automatically adds code to wait notification, if it's not right, we get KO from here
										var dataObjectInfo = await dfuControlPoint.Send(new SecureDfuRequest { Command = SecureDfuRequestCommand.ReadDataObjectInfo });
										if (dataObjectInfo == null)
											error = "UpdateFirmware: ReadDataObjectInfo failed";
										else
										{
											packetSize = (int)dataObjectInfo.MaxSize;
											resumeOffset = (int)dataObjectInfo.Offset;
											if (resumeOffset > 0)
											{
												// Resumes data only if the device's CRC matches our
												// first resumeOffset bytes.
												if (VerifyCrc(firmware.Data, resumeOffset, dataObjectInfo.Crc))
												{
													numberOfTriesFrom0 = 0;
													if (resumeOffset == firmware.Data.Length)
														state = FirmwareUpdateState.ExecuteCommand;
													else if (PacketReceiptNotificationParameter > 0)
													{
														if (await dfuControlPoint.Send(new SecureDfuRequest
															{ Command = SecureDfuRequestCommand.SetPacketReceiptNotification, Size = (uint)PacketReceiptNotificationParameter })
															== null)
															error = "UpdateFirmware: setPrnValue failed in ExecuteCommandForInitPacket";
														else
															state = FirmwareUpdateState.SendDataObjectResume;
													}
													else
														state = FirmwareUpdateState.SendDataObjectResume;
												}
												else
												{
													// downgrade inconsistency. Retrasmit complete data
													if (resumeOffset % packetSize == 0)
														resumeOffset = Math.Max(0, resumeOffset - packetSize);
													else
														resumeOffset = Math.Max(0, (resumeOffset / packetSize) * packetSize - packetSize);

													// The offset was stepped back one object: with
													// packetSize 4096, both 8192 and 9000 become 4096.
													// The <= here allows up to five retries.
													if (numberOfTriesFrom0++ <= numberOfTries)
													{
														log.Warn($"UpdateFirmware: ExecuteCommand BAD CRC (InitPacket). Retrying {numberOfTriesFrom0}");
														state = FirmwareUpdateState.CreateDataObject;
													}
													else
														error = "UpdateFirmware: ExecuteCommand BAD CRC (InitPacket)";
												}
											}
											else if (PacketReceiptNotificationParameter > 0)
											{
												// A fresh start goes through SendDataObjectResume,
												// which at offset 0 leads to CreateDataObject; with
												// PRN 0 it goes there directly.
												if (await dfuControlPoint.Send(new SecureDfuRequest
														{ Command = SecureDfuRequestCommand.SetPacketReceiptNotification, Size = (uint)PacketReceiptNotificationParameter })
															== null)
													error = "UpdateFirmware: setPrnValue failed in ExecuteCommandForInitPacket";
												else
													state = FirmwareUpdateState.SendDataObjectResume;
											}
											else
												state = FirmwareUpdateState.CreateDataObject;
										}
									}
									break;

								case FirmwareUpdateState.CreateDataObject:

									// Objects end on packetSize boundaries or at the end of data.
									// With packetSize 4096, data length 10000 and offset 9000:
									// min(1000, 4096 - 808) = 1000.
									int packetLength = Math.Min(firmware.Data.Length - resumeOffset, packetSize - (resumeOffset % packetSize));

									if ((await dfuControlPoint.Send(new SecureDfuRequest
										{ Command = SecureDfuRequestCommand.CreateDataObject, Size = (uint)packetLength }))
										== null)
									{
										// Counting from zero, failures one and two retry here,
										// three and four go back to ReadCommandInfo to re-read the
										// device offsets, and the fifth is an error.
										if (numberOfTriesFrom0++ < numberOfTries / 2)
										{
											log.Warn($"UpdateFirmware: CreateDataObject failed. {numberOfTriesFrom0} packetLength:{packetLength} resumeOffset:{resumeOffset} packetSize:{packetSize}");
											state = FirmwareUpdateState.CreateDataObject;
										}
										else if (numberOfTriesFrom0 <= numberOfTries)
										{
											// sometime CreateDataObject fails, add a way back
											log.Warn($"UpdateFirmware: CreateDataObject failed. Retrying by switching to ReadCommandInfo (beta). Retrying {numberOfTriesFrom0} packetLength:{packetLength} resumeOffset:{resumeOffset} packetSize:{packetSize}");
											state = FirmwareUpdateState.ReadCommandInfo;
										}
										else
											error = $"UpdateFirmware: CreateDataObject failed. packetLength:{packetLength}";
									}
									else
										state = FirmwareUpdateState.SendDataObject;

									break;

								case FirmwareUpdateState.SendDataObjectResume:
									// A partly filled object is continued without being recreated;
									// at a boundary a new object is created first.
									state = resumeOffset % packetSize == 0
										? FirmwareUpdateState.CreateDataObject
										: FirmwareUpdateState.SendDataObject;
									break;

								case FirmwareUpdateState.SendDataObject:
									// Returns SendCalculateChecksum or Failed.
									state = await SendDataObject(dfuPacket, resumeOffset, packetSize, firmware, action);
									if (state == FirmwareUpdateState.Failed)
										error = "UpdateFirmware: SendDataObject failed";
									break;

								case FirmwareUpdateState.ExecuteCommand:
									// Set before the request, so a disconnect while the device
									// executes the final object is not retried.
									isFirmwareSent = resumeOffset == firmware.Data.Length;
									if ((await dfuControlPoint.Send(new SecureDfuRequest { Command = SecureDfuRequestCommand.ExecuteCommand }))
										== null)
										error = "UpdateFirmware: ExecuteCommand failed";
									else if (isFirmwareSent)
									{
										state = FirmwareUpdateState.Finished;
										action(new FirmwareUpdateStatus { State = FirmwareUpdateStatusState.Success, PercentDone = 100 });
									}
									else
										state = FirmwareUpdateState.CreateDataObject;
									break;
							}

							// Any error sends Error at 0 percent and ends the loop; there is no
							// retry at this level.
							if (error != null)
							{
								log.Error(error);
								action(new FirmwareUpdateStatus { State = FirmwareUpdateStatusState.Error, PercentDone = 0 });
								state = FirmwareUpdateState.Failed;
							}
							error = null;


						} while (state < FirmwareUpdateState.Finished);
					}

					action(new FirmwareUpdateStatus { State = FirmwareUpdateStatusState.Scanning });
					log.Trace("Dfu AdapterState: subscribing");

					adapterStateSubscription = bleManager.AdapterState
														 .Subscribe(state => HandleAdapterStateOn(state), HandleException, true);
				}
			);
		}

		/// <summary>
		/// Compares our CRC-32 of the first length bytes with the device's; a length past the end
		/// counts as a mismatch.
		/// </summary>
		bool VerifyCrc(byte[] data, int length, uint crc)
		{
			if (length > data.Length)
				return false; // prevent exception

			Crc32 crc32 = new Crc32();
			uint calculated = crc32.ComputeChecksum(data, 0, length);

			return calculated == crc;
		}

		/// <summary>
		/// Sends the rest of the current object, from resumeOffset to the next packetSize boundary
		/// or the end of data, by the same length rule as CreateDataObject.
		/// </summary>
		async Task<FirmwareUpdateState> SendDataObject(SecureDfuPacket secureDfuPacket, int resumeOffset, int packetSize, IDfuFirmware firmware, Action<FirmwareUpdateStatus> progressAction)
		{
			// Write binary data to the packet characteristic using GATT Write Without Response.
			// PacketSize indicates the number of bytes to send before receiving a Packet Receipt Notification (PRN).
			//
			// If the PRN is 0x00000000 (0 bytes), the application shall not send PRN requests nor expect a Packet Receipt Notification.
			//
			// Otherwise, the service will send a Packet Receipt Notification when the number of bytes have been receiver. Always 512bytes
			// , and also when the whole Firmware Image has been received (less than 512 bytes).
			// The DFU Target notifies Packet Receipt Notifications from 4 bytes of firmware onwards. Size 0 is not supported.
			// To ensure the throughput, it is recommended to negotiate the maximum ATT MTU size as well as the link layer maximum payload
			// size (Data Length Extension) with the peer before starting.
			//
			// The packets written using Write Without Response may not be received by the DFU Controller if the link was lost.
			// The packets are flushed when a PRN is received, or a command is written.
			// For example, the following sequence can be used for sending data:
			// 1. Write 12 packets using Write Without Response.
			// 2. Write Validate command.Wait for a notification from step 1.
			//    Check the CRC32.
			// 3. If some of the Packets Receipt Notification were missing, re-send the packets starting from offset 0x000100 (you don't need to select the object).
			//    Repeat step 1.
			// 4. Execute the received image.Device will reconnect.
			// 5. Select Data object from offset 0 and check the CRC32 of the first page received by the device.

			// Writes binary data to the packet characteristic. During this operation PRNs may be notified.
			// In case of an error, the image should be resent, starting from the offset indicated in the error,
			// os starting from beginning.

			int currentOffset = resumeOffset;
			int length = Math.Min(firmware.Data.Length - currentOffset, packetSize - currentOffset % packetSize);

			// Percentages from SendNext are forwarded as Uploading statuses.
			if (!await dfuControlPoint.SendNext(PacketReceiptNotificationParameter, secureDfuPacket, firmware, currentOffset, length, progression =>
				{
					progressAction(new FirmwareUpdateStatus { State = FirmwareUpdateStatusState.Uploading, PercentDone = progression });
				}))
			{
				return FirmwareUpdateState.Failed;
			}

			return FirmwareUpdateState.SendCalculateChecksum;
		}

		async Task<SecureDfuResponse> SendNotificationPacketReceiptNotificationParameter(int packetReceiptNotificationNumber)
		{
			return await dfuControlPoint.Send(new SecureDfuRequest
			{
				Command = SecureDfuRequestCommand.SetPacketReceiptNotification,
				Size = (uint)packetReceiptNotificationNumber
			});
		}

		/// <summary>
		/// Both the service UUID filter and the exact advertised name must match.
		/// </summary>
		private Observable<BluetoothDevice> DiscoverDfu()
		{
			return bleManager.NearbyPeripherals(new[] { new ParcelUuid(BleNrfDfuService.Uuid) })
							 .Where(tuple => tuple.Item1.Name == BleJalvarexDeviceNameWhenInDfu)
							 .Select(tuple => tuple.Item1);
		}

		/// <summary>
		/// All subscribers share one connection: the first subscription connects, and the last
		/// unsubscribe disconnects and clears the characteristics.
		/// </summary>
		private Observable<Tuple<PeripheralConnectionController, bool>> ConnectDfu(BluetoothDevice peripheral)
		{
			return new Observable<Tuple<PeripheralConnectionController, bool>>((action, onErrorAction) =>
			{
				var remove = connectDfuActions.Add(action, onErrorAction);
				return () =>
				{
					remove.Invoke();
					// The characteristics are cleared here, so they must be set up again after any
					// reconnect, as OnDfuConnectionChanged does.
					if (connectDfuActions.Count == 0 && connectSubscription != null)
					{
						log.Trace($"BleDfuService.ConnectPeripheral released for {peripheral.Name}");
						connectSubscription.Dispose();
						connectSubscription = null;
						dfuPacket = null;
						dfuControlPoint = null;
					}
				};
			}, true).AddWhenSubscribed((observer) =>
			{
				if (connectSubscription == null)
				{
					connectSubscription = bleManager.ConnectPeripheral(peripheral, false)
								 .Subscribe(async tuple =>
								{
									var (peripheralController, profileState) = tuple;

									log.Trace($"BleDfuService.ConnectDfu ConnectPeripheral received state:{profileState} peripheral:{peripheralController.Name}");

									if (profileState == ProfileState.Connected)
									{
										log.Trace($"BleDfuService.ConnectDfu starting DiscoverDfuServicesAndCharacteristics");
										var ok = await DiscoverDfuServicesAndCharacteristics(peripheralController);
										// Subscribers hear of the connection a second after
										// discovery; the bool says whether the DFU service is
										// present.
										await Task.Delay(1000);
										connectDfuActions.Fire(Tuple.Create(peripheralController, ok));
									}
									else if (profileState != ProfileState.Connecting)
									{
										log.Error($"Disconnected, cbPeripheral.State: {peripheralController.State}");
										connectDfuActions.Fire(Tuple.Create(peripheralController, false));
									}
								}, exception =>
								{
									log.Trace($"BleDfuService.ConnectDfu ConnectPeripheral exception:{exception.Message}");
									connectDfuActions.FireError(exception);
								}, true);
				}
			});
		}

		private async Task<bool> DiscoverDfuServicesAndCharacteristics(PeripheralConnectionController peripheral)
		{
			try
			{
				log.Trace($"DiscoverDfuServicesAndCharacteristics discovering services");
				var services = await peripheral.DiscoverServices(false);
				log.Trace($"DiscoverDfuServicesAndCharacteristics ServicesCount:{services?.Count}");
				if (services != null)
					foreach (var s in services)
						log.Trace($"service: {s.Uuid}");
				// Uses ComparableUuid == UUID, so UUIDs compare by value.
				var dfuService = services?.FirstOrDefault(s => BleNrfDfuService == s.Uuid);
				if (dfuService != null)
				{
					log.Trace("DiscoverDfuServicesAndCharacteristics dfuService foundok");
					return true;
				}

				log.Trace("DiscoverDfuServicesAndCharacteristics dfuService not found. Disconnecting");
				// Disconnects only if still connected, so no link stays open to a device without
				// the DFU service.
				if (peripheral.State == ProfileState.Connected)
					await peripheral.Disconnect();
				return false;

			}
			catch (Exception ex)
			{
				log.Error($"DiscoverDfuServicesAndCharacteristics failed {ex.ToLongString(true)}");
				// Any discovery exception counts as the service not being found.
				return false;
			}
		}

		private void InitDfuCharacteristics(PeripheralConnectionController peripheralController)
		{
			// Searches the characteristics of every service, not only the DFU one; First throws if
			// a UUID is absent.
			var dfuCharacteristics = peripheralController.Services
														 .SelectMany(service => service.Characteristics,
																	 (service, characteristic) => new { service, characteristic })
														 .Where(a => a.characteristic != null)
														 .Select(a => a.characteristic)
														 .ToList();
			dfuPacket = new SecureDfuPacket(peripheralController,
											dfuCharacteristics.First(c => c.Uuid == BleNrfSecureDfuPacket));

			dfuControlPoint = new SecureDfuControlPoint(peripheralController,
														dfuCharacteristics.First(c => c.Uuid == BleNrfSecureDfuControlPoint),
														log);
		}

		/// <summary>
		/// Order matters: the upload loop ends once state &gt;= Finished.
		/// </summary>
		private enum FirmwareUpdateState
		{
			EnableNotifications = 0,
			ReadCommandInfo = 1,
			SendInitPacketCreateCommand = 2,
			SendInitPacket = 3,
			SendCalculateChecksumForInitPacket = 4,
			ExecuteCommandForInitPacket = 5,
			CreateDataObject = 6,
			SendDataObject = 7,
			SendDataObjectResume = 8,
			SendCalculateChecksum = 9,
			ExecuteCommand = 10,
			Finished = 11,
			Failed = 12,
		}
	}
}

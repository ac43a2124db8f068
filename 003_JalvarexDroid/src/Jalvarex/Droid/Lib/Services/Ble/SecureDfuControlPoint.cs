/*
 * Drives the secure DFU control point: requests are written to it, and the device answers through
 * its notifications. Send writes one encoded request and waits up to 5 s for the reply. SendNext
 * streams firmware through a SecureDfuPacket in rounds and waits for a receipt notification
 * between rounds. Each subscribes to notifications before writing and disposes the subscription on
 * every return path.
 */
namespace Jalvarex.Droid.Lib.Services.Ble
{
    using System;
    using System.Threading.Tasks;
    using Android.Bluetooth;
    using Jalvarex.Lib.Services;
    using MvvmCross.Logging;
    using Valvonix.Toolbox;

    internal class SecureDfuControlPoint : ICharacteristic
    {
        private readonly PeripheralConnectionController peripheralController;
        private readonly IMvxLog log;

        public BluetoothGattCharacteristic Characteristic { get; }

        public SecureDfuControlPoint(PeripheralConnectionController peripheralController, BluetoothGattCharacteristic characteristic, IMvxLog logger)
        {
            this.peripheralController = peripheralController;
            this.log = logger;
            this.Characteristic = characteristic;
        }

        public async Task<bool> EnableNotifications()
        {
            return await this.peripheralController.EnableNotification(this.Characteristic);
        }

        /// <summary>
        /// Sends length bytes of firmware from packetOffset in rounds of prnValue packets. For
        /// example, length 1000 gives 50 packets of 20 bytes, and prnValue 10 gives 5 rounds; a
        /// notification is awaited after rounds 0 to 3 but not after the last. A prnValue of 0
        /// gives zero rounds, so nothing is sent and true is returned.
        /// </summary>
        public async Task<bool> SendNext(int prnValue, SecureDfuPacket secureDfuPacket, IDfuFirmware firmware, int packetOffset, int packetLength, Action<int> progress)
        {
            log.Trace($"SendNext packetOffset:{packetOffset} prnValue:{prnValue} packetLength:{packetLength}");
            // Replaced before each round's write, so a notification arriving mid-round completes
            // the current round. Notifications that arrive while it is still null are dropped by
            // the null-conditional calls.
            TaskCompletionSource<bool> tcs = null;

            // Each SendNext round works out its position from the packet's bytesSent, so that
            // count must start at zero here.
            secureDfuPacket.ResetCounters();

            var notificationSubscription = this.peripheralController
                .CharacteristicNotification(this.Characteristic)
                .Subscribe(characteristic =>
                {
                    log.Trace("FWU notification received");
                    var dfuResponse = new SecureDfuPacketReceiptNotification(characteristic);
                    if (!dfuResponse.IsValid)
                    {
                        log.Trace("FWU notification is invalid");
                        // TrySetResult lets only the first result win, so the true set just after
                        // this does not overwrite the false.
                        tcs?.TrySetResult(false);
                    }
                    tcs?.TrySetResult(true);
                });

            int prnCount = secureDfuPacket.CountSendNextPrn(prnValue, firmware, packetOffset, packetLength);
            // Index of the last round, which skips the wait; Math.Max keeps it at 0 when there are
            // no rounds.
            int maxCalls = Math.Max(0, prnCount - 1);

            for (int i = 0; i < prnCount; i++)
            {
                tcs = new TaskCompletionSource<bool>();
                log.Trace($"FWU Sending packet #{i}");
                if (!await secureDfuPacket.SendNext(prnValue, firmware, packetOffset, packetLength, progress))
                {
                    log.Trace($"FWU Sending packet #{i} failed");

                    notificationSubscription.Dispose();
                    return false;
                }

                if (i != maxCalls)
                {
                    log.Trace("FWU Awaiting notification");
                    // Fails on a 5 s timeout or an invalid notification. Result is read only after
                    // the task has completed, so it does not block.
                    if (await Task.WhenAny(tcs.Task, Task.Delay(5000)) != tcs.Task || !tcs.Task.Result)
                    {
                        log.Trace("FWU Awaiting notification failed");
                        notificationSubscription.Dispose();
                        return false;
                    }
                }
            }

            notificationSubscription.Dispose();
            return true;
        }

        /// <summary>
        /// Returns the parsed response only when the device reports Success; error statuses,
        /// malformed notifications, a failed write and a timeout all yield null.
        /// </summary>
        public async Task<SecureDfuResponse> Send(SecureDfuRequest request)
        {
            var tcs = new TaskCompletionSource<SecureDfuResponse>();

            // Subscribed before the write so that a fast reply cannot be missed.
            var updateSubscription = this.peripheralController
                .CharacteristicNotification(this.Characteristic)
                .Subscribe(characteristic =>
                {
                    var dfuResponse = new SecureDfuResponse(this.Characteristic);
                    if (dfuResponse.IsValid)
                    {
                        if (dfuResponse.Status == SecureDfuResultCode.Success)
                        {
                            tcs.TrySetResult(dfuResponse);
                        }
                        else if (dfuResponse.Status == SecureDfuResultCode.ExtendedError)
                        {
                            log.Error($"dfuResponse.Status:{dfuResponse.Status} message:{dfuResponse.Error.ToString()}");
                            tcs.TrySetResult(null);
                        }
                        else
                        {
                            log.Error($"dfuResponse.Status:{dfuResponse.Status} message:{dfuResponse.Status.ToString()}");
                            tcs.TrySetResult(null);
                        }
                    }
                    else
                    {
                        log.Error("Unknown response received");
                        tcs.TrySetResult(null);
                    }
                });

            this.Characteristic.SetValue(request.Data);

            if (!await this.peripheralController.WriteValue(this.Characteristic, GattWriteType.Default))
            {
                // A failed write completes the wait at once instead of running into the 5 s
                // timeout.
                tcs.TrySetResult(null);
            }

            // the device answers by a notification; none within 5 s fails the request
            var result = await Task.WhenAny(tcs.Task, Task.Delay(5000)) == tcs.Task ? tcs.Task.Result : null;
            updateSubscription.Dispose();
            return (result);
        }
    }
}

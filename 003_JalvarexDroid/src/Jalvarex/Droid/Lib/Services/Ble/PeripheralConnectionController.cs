/*
 * Wraps one Android BLE peripheral's GATT connection and turns its callbacks into awaitable
 * operations for connecting, disconnecting, service discovery, RSSI and characteristic reads and
 * writes, and notifications. Each operation takes the single-permit readWriteLock, stores a fresh
 * TaskCompletionSource in a field, issues the GATT call, and awaits that source. The nested
 * callback later completes the source on the main thread. Because each kind of operation has only
 * one pending-result field, the lock has to keep operations one at a time. A disconnect reported
 * by the callback fails all pending sources, so awaiters return instead of hanging. Notification
 * subscribers are kept per characteristic UUID and are fired when the peripheral reports a changed
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Runtime;
using Java.Util;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Logging;
using ActionList = Valvonix.Toolbox.Tools.ActionList<Android.Bluetooth.BluetoothGattCharacteristic>;

namespace Jalvarex.Droid.Lib.Services.Ble
{
    public sealed class PeripheralConnectionController : IDisposable
    {
        private readonly BluetoothDevice peripheral;
        private readonly IMvxLog log;
        private readonly MyBluetoothGattCallback callback;
        private readonly IMvxMainThreadAsyncDispatcher mainThread;
        /// <summary>
        /// Null until ConnectAsync runs, and set back to null by Disconnect.
        /// </summary>
        private BluetoothGatt connection;
        public Guid Id => peripheral.Address.AddressToGuid();
        public string Name => peripheral.Name;
        public ProfileState State { get; private set; }

        public string Address => peripheral.Address;

        public IList<BluetoothGattService> Services => connection.Services;

        /// <summary>
        /// One permit, so only one GATT request is outstanding at a time. Most callers give up
        /// after 5 s and return a failure value instead of throwing.
        /// </summary>
        private readonly SemaphoreSlim readWriteLock = new SemaphoreSlim(1);

        /// <summary>
        /// Each of these sources is replaced before its request is issued and completed by the
        /// matching MyBluetoothGattCallback override.
        /// </summary>
        private TaskCompletionSource<ConnectionStateChangeEventArgs> tcsConnect;
        private TaskCompletionSource<bool> tcsWriteCharac;
        private TaskCompletionSource<bool> tcsDescriptorWritten;
        private TaskCompletionSource<GattStatus> tcsReadCharac;
        private TaskCompletionSource<GattStatus> tcsServicesDiscovered;
        private TaskCompletionSource<(bool, int)> tcsReadRemoteRssi;

        public event EventHandler<ConnectionStateChangeEventArgs> ConnectionStateChange;
        /// <summary>
        /// Subscribers grouped by characteristic UUID. Entries are added by
        /// CharacteristicNotification and read by OnCharacteristicChanged.
        /// </summary>
        private readonly Dictionary<UUID, ActionList> notificationActions = new Dictionary<UUID, ActionList>();

        public PeripheralConnectionController(BluetoothDevice peripheral, IMvxLog logger)
        {
            this.peripheral = peripheral;
            this.log = logger;
            this.mainThread = Mvx.Resolve<IMvxMainThreadAsyncDispatcher>();
            this.callback = new MyBluetoothGattCallback(this, mainThread, log);
            this.callback.ConnectionStateChange += OnConnectionStateChanged;
        }

        /// <summary>
        /// Reached from the callback's event and also from Disconnect when no disconnect report
        /// arrives in time. TrySetResult lets repeated state changes pass without throwing once
        /// tcsConnect is already completed.
        /// </summary>
        private void OnConnectionStateChanged(object sender, ConnectionStateChangeEventArgs args)
        {
            State = args.NewState;
            log.Trace($"PCC CallbackOnConnectionStateChange State:{State} ConnectionStateChange:{(ConnectionStateChange == null ? "null" : "non null")}");
            this.tcsConnect.TrySetResult(args);
            mainThread.ExecuteOnMainThreadAsync(
                () =>
                {
                    ConnectionStateChange?.Invoke(this, args);
                }, true);//non thread safe stuff inside
        }

        /// <summary>
        /// Has three paths. If the connection is already Disconnected, it just closes. If the
        /// system no longer lists the device as GATT-connected, it also just closes. Otherwise it
        /// runs a full disconnect on the main thread and waits up to 5 s for the state change.
        /// </summary>
        public async Task Disconnect()
        {
            if (connection != null)
			{
				if (State == ProfileState.Disconnected)
                {
                    log.Trace("PCC Disconnect(): connection's State = Disconnected. Clearing.");
                    connection.Close();
                    connection.Dispose();
                    connection = null;
                    return;
				}

				// WaitAsync returns false after 5 s. The check then continues without the lock,
				// and Release runs only if the lock was taken.
				var locked = await readWriteLock.WaitAsync(5000);
                try
                {
                    // Compares by address against the system's currently connected GATT devices.
                    var devices = ((BluetoothManager) Android.App.Application.Context.GetSystemService(Android.Content.Context.BluetoothService)).GetConnectedDevices(ProfileType.Gatt);
                    var connectionDeviceAddress = connection.Device.Address;
                    if (devices.All(cd => cd.Address != connectionDeviceAddress))
                    {
                        log.Trace("PCC Disconnect() connection is not in system connected device list. Clearing.");
                        connection.Close();
                        connection.Dispose();
                        connection = null;
                        return;
                    }
                }
                finally
                {
                    if (locked)
                        readWriteLock.Release();
				}


                log.Trace("PCC Disconnect()");
                
                await mainThread.ExecuteOnMainThreadAsync(
                    async () =>
                    {
						var lockedOnMain = await readWriteLock.WaitAsync(5000);
						try
                        {
                            // A new source is set before Disconnect so that the upcoming
                            // Disconnected report completes this wait and not an older one.
                            this.tcsConnect = new TaskCompletionSource<ConnectionStateChangeEventArgs>();
                            try
                            {
                                this.connection.Disconnect();
                                this.connection.Close();
                            }
                            catch (System.Exception ex)
                            {
                                log.Trace($"PCC Disconnect() close exception {ex.Message}");
                            }

                            log.Trace("PCC Disconnect() wait tcsConnect");
                            var awaited = await Task.WhenAny(tcsConnect.Task, Task.Delay(5000));
                            // If no report arrives within 5 s, a Disconnected change is raised by
                            // hand so State and subscribers still end up disconnected.
                            if (awaited != tcsConnect.Task)
                            {
                                log.Trace("PCC Disconnect() wait failed");
                                OnConnectionStateChanged(this, new ConnectionStateChangeEventArgs(connection, GattStatus.Success, ProfileState.Disconnected));
                            }

                            log.Trace("PCC Disconnect() wait done");
                        }
                        finally
                        {
                            // Runs on every path, including a failed wait, so the field is always
                            // null once this block ends.
                            this.connection.Dispose();
                            this.connection = null;
                            if (lockedOnMain)
                                readWriteLock.Release();
                        }
                    }, false); //it will be thread safe since we called from main
            }
		    else
		    {
			    log.Trace("PCC Disconnect() called but connection is null!");
            }
        }

        public void Dispose()
        {
            _ = this.Disconnect(); // blocking here would deadlock on the main thread, which Disconnect needs
        }

        /// <summary>
        /// Returns null when the lock can't be taken within 5 s. Otherwise it returns the first
        /// state change after ConnectGatt, with no timeout. That result may be a Disconnected state
        /// with an error status, so callers must check NewState.
        /// </summary>
        public async Task<ConnectionStateChangeEventArgs> ConnectAsync(Android.Content.Context context)
        {
            if (!await readWriteLock.WaitAsync(5000))
            {
                return null;
            }

			try
            {
				log.Trace($"PCC ConnectAsync start isMt:{!Thread.CurrentThread.IsBackground}");
				this.tcsConnect = new TaskCompletionSource<ConnectionStateChangeEventArgs>();
				// The second argument is autoConnect = false, which requests a direct connection
				// attempt.
				this.connection = peripheral.ConnectGatt(context, false, this.callback);

				var result = await this.tcsConnect.Task;

				log.Trace($"PCC ConnectAsync done. status={result.Status} state:{result.NewState}");
				return result;
			}
			finally
            {
                readWriteLock.Release();
            }
        }

        /// <summary>
        /// Looks up a no-argument Java method named "refresh" on the connection by reflection and
        /// calls it. Any exception from the call is swallowed.
        /// </summary>
        public void RefreshGattCache()
        {
            var refresh = connection.Class.GetMethod("refresh", new Java.Lang.Class[] {});
            if (refresh != null)
            {
                try
                {
                    refresh.Invoke(connection);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns null on lock timeout or when State is Disconnected. Otherwise it returns
        /// whatever the connection returns for that UUID.
        /// </summary>
        public async Task<BluetoothGattService> GetService(UUID serviceUuid)
        {
            if (!await readWriteLock.WaitAsync(5000))
            {
                return null;
            }
            try
            {
                if (State == ProfileState.Disconnected)
                {
                    log.Info("GetService State=disconnected");
                    return null;
                }
                
                return connection.GetService(serviceUuid);
            }
            finally
            {
                readWriteLock.Release();
            }
        }

        /// <summary>
        /// Returns the discovered service list, or null on lock timeout, when disconnected, or
        /// after every attempt has failed.
        /// </summary>
        public async Task<IList<BluetoothGattService>> DiscoverServices(bool refreshGattCache)
        {
            log.Info("DiscoverServices waiting lock");

            if (!await readWriteLock.WaitAsync(5000))
            {
                log.Error("readWriteLock wait failed");
                return null;
            }

            try
            {
                if (State == ProfileState.Disconnected)
                {
                    log.Info("DiscoverServices State=disconnected");
                    return null;
                }

                if (refreshGattCache)
                {
                    log.Info("DiscoverServices RefreshGattCache");
                    RefreshGattCache();
                }

                log.Info("DiscoverServices will call Gatt DiscoverServices, waiting 1s");
                await Task.Delay(1000);
                log.Info("DiscoverServices calling Gatt DiscoverServices");

                // The post-decrement test passes for 5, 4, 3, 2 and 1, so there are 5 attempts,
                // logged with retry values 4 down to 0. The worst case is about 1 s + 5 × (20 s +
                // 1 s) = 106 s.
                var retries = 5;
                while (retries-- > 0)
                {
                    this.tcsServicesDiscovered = new TaskCompletionSource<GattStatus>();
                    // A false return means the request was not started, and the attempt counts as
                    // failed without waiting.
                    if (!connection.DiscoverServices())
                    {
                        log.Trace($"PCC DiscoverServices call failed directly. retry:{retries}");
                    }
                    else
                    {
                        var awaited = await Task.WhenAny(tcsServicesDiscovered.Task, Task.Delay(20000));
                        if (awaited != this.tcsServicesDiscovered.Task)
                        {
                            log.Trace("PCC DiscoverServices timeout");
                        }
                        else
                        {
                            var result = this.tcsServicesDiscovered.Task.Result;
                            // A disconnect completes this source with a cast -1, which is not
                            // Success, so it is handled as a failed attempt.
                            if (result == GattStatus.Success)
                            {
                                log.Trace($"PCC DiscoverServices succeeded services:{this.connection.Services.Count}");
                                return this.connection.Services;
                            }

                            log.Trace($"PCC DiscoverServices failed status:{result} retry:{retries}");
                        }
                    }

                    await Task.Delay(1000);
                }

                return null;
            }
            finally
            {
                readWriteLock.Release();
            }
        }

        /// <summary>
        /// Returns 0 on every failure path. timeoutMs limits only the wait for the lock, not the
        /// wait for the callback.
        /// </summary>
        public async Task<int> ReadRssi(int timeoutMs = 5000)
        {
            if (!await readWriteLock.WaitAsync(timeoutMs))
            {
                log.Error("readWriteLock wait failed");
                return 0;
            }
            try
            {
                if (State == ProfileState.Disconnected)
                {
                    log.Info("ReadRssi State=disconnected");
                    return 0;
                }
                if (connection == null)
                {
                    log.Trace($"PCC ReadRssi failed: connection==null");
                    return 0;
                }

                this.tcsReadRemoteRssi = new TaskCompletionSource<(bool, int)>();
                if (connection.ReadRemoteRssi())
                {
                    // A disconnect while waiting completes this with (false, 0). On a failed
                    // callback the reported rssi is still returned.
                    var (success, rssi) = await this.tcsReadRemoteRssi.Task;
                    if (!success)
                        log.Trace("PCC ReadRssi failed");

                    return rssi;
                }

                log.Trace("PCC ReadRssi failed: ReadRemoteRssi returned false");
                return 0;
            }
            finally
            {
                readWriteLock.Release();
            }
        }

        /// <summary>
        /// Returns true only when the read callback reports Success. timeoutMs is used twice: once
        /// for the lock and again for the callback.
        /// </summary>
        public async Task<bool> ReadValue(BluetoothGattCharacteristic charac, int timeoutMs = 5000)
        {
            if (!await readWriteLock.WaitAsync(timeoutMs))
            {
                log.Error("readWriteLock wait failed");
                return false;
            }

            try
            {
                if (State == ProfileState.Disconnected)
                {
                    log.Info("ReadValue State=disconnected");
                    return false;
                }

                if (connection == null)
                {
                    log.Trace($"PCC ReadValue failed: connection==null");
                    return false;
                }

                tcsReadCharac = new TaskCompletionSource<GattStatus>();
                if (connection.ReadCharacteristic(charac))
                {
                    CancellationTokenSource cts = new CancellationTokenSource(timeoutMs);

                    // When the timer fires first, the source is cancelled and the await below
                    // throws TaskCanceledException.
                    cts.Token.Register(() => tcsReadCharac.TrySetCanceled());

                    try
                    {
                        var status = await tcsReadCharac.Task;
                        // Stops the timer once the result is in. A later TrySetCanceled on a
                        // completed source would have no effect anyway.
                        cts.Cancel();
                        if (status != GattStatus.Success)
                        {
                            log.Trace($"PCC ReadValue failed: tcsReadCharac returned GattStatus:{status}");
                        }

                        return status == GattStatus.Success;
                    }
                    catch (TaskCanceledException)
                    {
                        log.Trace($"PCC ReadValue failed: timeout");
                        return false;
                    }
                }

                log.Trace($"PCC ReadValue failed: ReadCharacteristic returned false for charac {charac.Uuid}");
                return false;
            }
            finally
            {
                readWriteLock.Release();
            }
        }

        /// <summary>
        /// Only a null connection is checked here. A disconnect during the wait completes
        /// tcsWriteCharac with false.
        /// </summary>
        public async Task<bool> WriteValue(BluetoothGattCharacteristic charac, GattWriteType writeType)
        {
            if (!await readWriteLock.WaitAsync(5000))
            {
                return false;
            }

			try
            {
                if (connection == null)
                {
                    log.Trace($"PCC WriteValue: connection is null for charac {charac.Uuid}");
                    return false;
                }

                tcsWriteCharac = new TaskCompletionSource<bool>();
                // The write type is stored on the characteristic object, so it also stays set for
                // later writes of the same object.
                charac.WriteType = writeType;
                if (connection.WriteCharacteristic(charac))
                {
                    return await tcsWriteCharac.Task;
                }

                log.Trace($"PCC WriteValue: WriteCharacteristic returned false for charac {charac.Uuid}");
                return false;
            }
            finally
            {
                readWriteLock.Release();
            }
        }

        /// <summary>
        /// Enabling takes two steps: a local SetCharacteristicNotification, then writing
        /// EnableNotificationValue to the characteristic's descriptor with the UUID below. The
        /// result is the success reported by the descriptor-write callback.
        /// </summary>
        public async Task<bool> EnableNotification(BluetoothGattCharacteristic charac)
        {
            if (!await readWriteLock.WaitAsync(5000))
            {
                return false;
            }

            try
            {
                if (connection == null)
                {
                    return false;
                }

                if (!connection.SetCharacteristicNotification(charac, true))
                {
                    return false;
                }

                var uuid = "00002902-0000-1000-8000-00805f9b34fb";
                var d = charac.GetDescriptor(uuid.ToUuid().Uuid);
                d.SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray());

                this.tcsDescriptorWritten = new TaskCompletionSource<bool>();
                if (!connection.WriteDescriptor(d))
                {
                    return false;
                }

                return await this.tcsDescriptorWritten.Task;
            }
            finally
            {
                readWriteLock.Release();
            }
        }

        /// <summary>
        /// Each subscription adds its handler to the shared list for this UUID. If enableOnObserve
        /// is set, it also runs the same two-step enable as EnableNotification. Disposing removes
        /// the handler, and when disableOnDispose is set and the list is empty, local notification
        /// is switched off.
        /// </summary>
        public Valvonix.Toolbox.Observable<BluetoothGattCharacteristic> CharacteristicNotification(BluetoothGattCharacteristic charac, bool disableOnDispose = true, bool enableOnObserve = true)
        {
            return new Valvonix.Toolbox.Observable<BluetoothGattCharacteristic>((action, onErrorAction) =>
            {
                if (!notificationActions.TryGetValue(charac.Uuid, out var actions))
                {
                    // A list is created on the first subscription for a UUID and stays in the
                    // dictionary after its last handler is removed.
                    notificationActions.Add(charac.Uuid, actions = new ActionList());
 
                }
                var remove = actions.Add(action, onErrorAction);
                if (enableOnObserve)
                {
                    // Waits for the lock with no timeout and then switches to the main thread. The
                    // subscribe call does not wait for this and returns right away. Failures reach
                    // the subscriber only through onErrorAction.
                    readWriteLock.WaitAsync().ContinueWith(t => mainThread.ExecuteOnMainThreadAsync(async() =>
                    {
						try
						{
							if (!connection.SetCharacteristicNotification(charac, true))
							{
								onErrorAction(new System.Exception($"PCC SetCharacteristicNotification returned false"));
								return;
							}

                            var d = charac.GetDescriptor("00002902-0000-1000-8000-00805f9b34fb".ToUuid().Uuid);

							d.SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray());
							this.tcsDescriptorWritten = new TaskCompletionSource<bool>();
							if (!connection.WriteDescriptor(d))
							{
								onErrorAction(new System.Exception($"PCC SetCharacteristicNotification returned false"));
								return;
							}

							if (!await this.tcsDescriptorWritten.Task)
							{
								onErrorAction(new System.Exception("PCC SetCharacteristicNotification failed to write descriptor"));
							}
						}
						finally
						{
							// The release happens on the main thread after the descriptor write
							// completes or fails.
							readWriteLock.Release();
						}
					}, true));
                }

                return () =>
                {
                    remove();
                    // Only SetCharacteristicNotification is turned off here. The descriptor is not
                    // written back.
                    if (disableOnDispose && actions.Count == 0)
                    {
                        connection?.SetCharacteristicNotification(charac, false);
                    }
                };
            }, true);
        }

        /// <summary>
        /// Forwards Android GATT callbacks to the controller. Each completion is dispatched to the
        /// main thread, where Disconnect and the notification setup also replace these sources.
        /// </summary>
        private class MyBluetoothGattCallback : BluetoothGattCallback
        {
            private readonly PeripheralConnectionController controller;
            private readonly IMvxMainThreadAsyncDispatcher mainThread;
            private readonly IMvxLog log;

            public MyBluetoothGattCallback(PeripheralConnectionController controller, IMvxMainThreadAsyncDispatcher mainThread, IMvxLog logger)
            {
                this.controller = controller;
                this.mainThread = mainThread;
                this.log = logger;
            }

            public event EventHandler<ConnectionStateChangeEventArgs> ConnectionStateChange;

            public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, [GeneratedEnum] ProfileState newState)
            {
                log.Trace($"PCC callback OnConnectionStateChange status:{status} newState:{newState}");

                mainThread.ExecuteOnMainThreadAsync(() =>
                {
                    // Fails every pending operation so their awaiters return. The ?. skips sources
                    // never created, and TrySetResult ignores ones already completed.
                    if (newState == ProfileState.Disconnecting || newState == ProfileState.Disconnected)
                    {
                        controller.tcsServicesDiscovered?.TrySetResult(unchecked((GattStatus) (-1)));
                        controller.tcsReadCharac?.TrySetResult(GattStatus.Failure);
                        controller.tcsWriteCharac?.TrySetResult(false);
                        controller.tcsDescriptorWritten?.TrySetResult(false);
                        controller.tcsReadRemoteRssi?.TrySetResult((false, 0));
                    }

                    ConnectionStateChange?.Invoke(this, new ConnectionStateChangeEventArgs(gatt, status, newState));
                }, true); //thread safe since we calledback from main in the first place
            }

            public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
            {
                log.Trace($"PCC callback OnServicesDiscovered status:{status}");

                // This uses the current source without a null check, so it expects
                // DiscoverServices to have set one.
                mainThread.ExecuteOnMainThreadAsync(() => controller.tcsServicesDiscovered.TrySetResult(status), true);
            }

            /// <summary>
            /// Reliable-write completions are only logged. No operation here waits on them.
            /// </summary>
            public override void OnReliableWriteCompleted(BluetoothGatt gatt, GattStatus status)
            {
                log.Trace($"PCC callback OnReliableWriteCompleted status:{status}");
            }

            public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
            {
                log.Trace($"PCC callback OnCharacteristicRead status:{status} characteristic:{characteristic.Uuid}");
                mainThread.ExecuteOnMainThreadAsync(() => controller.tcsReadCharac.TrySetResult(status), true);
            }

            public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
            {
                log.Trace($"PCC callback OnCharacteristicWrite status:{status} characteristic:{characteristic.Uuid}");
                mainThread.ExecuteOnMainThreadAsync(() => controller.tcsWriteCharac.TrySetResult(status == GattStatus.Success), true);
            }

            public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
            {
                log.Trace($"PCC callback OnCharacteristicChanged characteristic:{characteristic.Uuid}");

                // The lookup happens on the callback thread, and firing the handlers happens on
                // the main thread with the same characteristic object.
                if (controller.notificationActions.TryGetValue(characteristic.Uuid, out var actions))
                {
                    mainThread.ExecuteOnMainThreadAsync(() => actions.Fire(characteristic), true);
                }
            }

            public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
            {
                log.Trace($"PCC callback OnDescriptorWrite descriptor:{descriptor.Uuid} status:{status}");
                 
                mainThread.ExecuteOnMainThreadAsync(() => controller.tcsDescriptorWritten.TrySetResult(status == GattStatus.Success), true);
            }

            /// <summary>
            /// Passes both the success flag and the reported value, which ReadRssi unpacks.
            /// </summary>
            public override void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, GattStatus status)
            {
                mainThread.ExecuteOnMainThreadAsync(() => controller.tcsReadRemoteRssi.TrySetResult((status == GattStatus.Success, rssi)), true);
            }
        }
    }
}

/*
 * Lists Jalvarex peripherals on a device-management screen and lets the user connect, disconnect,
 * rename, forget or inspect them through a per-item menu. While the view model lives, automatic
 * Jalvarex scanning and trip start on connection are switched off. Dispose, which OnBack calls,
 * switches both back on. Bluetooth adapter status drives RefreshScan, which rebuilds
 * BleDeviceItems from the current connection and the known devices and then merges in nearby
 * peripherals as they are reported. Connection changes from JalvarexService either replace a
 * single row or trigger a full rescan. GetItemStyle computes every row's style from its state,
 * whether it is known and whether it is the current connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Jalvarex.Lib.Resources;
using Jalvarex.Lib.Services;
using MvvmCross;
using MvvmCross.Logging;
using Valvonix.MvvmCross.UserInteraction;
using Valvonix.Toolbox;
using Valvonix.Toolbox.Tools;

namespace Jalvarex.ViewModels.Home
{
    /// <summary>
    /// Dispose must run to restore the service flags changed in the constructor; OnBack calls it,
    /// and any other way of leaving the screen has to call it as well.
    /// </summary>
    public sealed class ManageJalvarexViewModel : BaseViewModel, IDisposable
    {
        private readonly IUserInteraction ui;
        private readonly JalvarexService jalvarexService;
        private readonly WorkerService workerService;
        private readonly IBleTransientService bleTransientService;
        private readonly IMvxLog log;
        private IDisposable adapterStatusSubscription;
        private IDisposable nearbyPeripheralsSubscription;
        /// <summary>
        /// Set just before a user-initiated disconnect, so the next IsJalvarexConnected change
        /// replaces that device's row in place instead of rebuilding the list; the handler clears
        /// it again.
        /// </summary>
        private bool isManualDisconnection;
        /// <summary>
        /// True from the start of a firmware upgrade until its onFinished callback runs; while it
        /// is set, a disconnect reported by the service does not trigger a rescan.
        /// </summary>
        private bool isFirmwareUpgrading;
        /// <summary>
        /// Rows of the device list, each matched to a peripheral by Peripheral.Id; rows are never
        /// edited in place but replaced by removing the old one and adding a new one.
        /// </summary>
        public BlockingObservableCollection<BleDeviceViewModel> BleDeviceItems { get; } = new BlockingObservableCollection<BleDeviceViewModel>();

        public ManageJalvarexViewModel(IUserInteraction ui, IBleTransientService bleTransientService, WorkerServiceFactory workerServiceFactory, IMvxLog logger)
            : base(true)
        {
            this.ui = ui;
            this.bleTransientService = bleTransientService;
            log = logger;
            jalvarexService = workerServiceFactory.JalvarexService;
            workerService = workerServiceFactory.WorkerService;
            // Both flags stay off while this screen is open and are set back to true in Dispose.
            workerService.ShouldStartTripOnJalvarexConnection = false;
            jalvarexService.IsJalvarexScanEnabled = false;
            jalvarexService.PropertyChanged += JalvarexServiceOnPropertyChanged;
            // Each adapter status emission restarts the scan; when the adapter is not On, the list
            // is still rebuilt, but only from the current connection and known devices, with no
            // nearby scan.
            adapterStatusSubscription = bleTransientService.AdapterStatus.Subscribe(status => RefreshScan(status == BluetoothActivationStatus.On));
        }

        private async Task RefreshScan(bool bleAdapterConnected = true)
        {
            log.Trace($"RefreshScan bleAdapterConnected:{bleAdapterConnected}");
            // The previous nearby scan is released first so that only one subscription feeds the
            // list at a time.
            nearbyPeripheralsSubscription?.Dispose();
            nearbyPeripheralsSubscription = null;
            await InvokeOnMainThreadAsync(() =>
            {
                BleDeviceItems.Clear();
                // The current device's id keeps it out of the known-offline rows below, so it
                // appears once, with its computed style.
                Guid? connectedId = jalvarexService.CurrentConnection?.Peripheral.Id;
                if (jalvarexService.CurrentConnection != null)
                {
                    log.Trace($"RefreshScan adding current connection {jalvarexService.CurrentConnection.Peripheral.Name}");
                    AddBleDevice(jalvarexService.CurrentConnection);
                }
                log.Trace($"RefreshScan adding known devices count={jalvarexService.KnownDevices.Where(peripheral => peripheral.Id != connectedId).Count()}");
                // Known devices other than the current one start as KnownOffline rows; the nearby
                // scan swaps them for live rows when they are reported.
                var knownOfflines = jalvarexService.KnownDevices.Where(peripheral => peripheral.Id != connectedId).Select(peripheral => new BleDeviceViewModel { Style = BleDeviceItemStyle.KnownOffline, PeripheralConnection = new BlePeripheralConnection { Peripheral = peripheral } });
                BleDeviceItems.AddRange(knownOfflines);
            });
            if (bleAdapterConnected)
            {
                nearbyPeripheralsSubscription = bleTransientService.NearbyPeripherals().Subscribe(async connection =>
                {
                    Guid connectionId = connection.Peripheral.Id;
                    BleDeviceViewModel existing = BleDeviceItems.FirstOrDefault(model => model.PeripheralConnection.Peripheral.Id == connectionId);
                    if (existing != null)
                        log.Trace($"RefreshScan NearbyPeripherals existing.Style:{existing.Style} existingState:{existing.PeripheralConnection?.State} newState:{connection.State}");
                    // A row is rebuilt only when the device is new or its computed style or state
                    // differs, so repeated reports of an unchanged device leave the list alone.
                    // Example: a known device listed as KnownOffline and reported as Disconnected
                    // computes KnownConnectable, so its row is replaced.
                    if ((existing == null) || existing.Style != GetItemStyle(connection, false) || existing.PeripheralConnection?.State != connection.State)
                        await InvokeOnMainThreadAsync(() =>
                        {
                            if (existing == null)
                                log.Trace($"RefreshScan Adding discovered device {connection.Peripheral.Name}");
                            else
                                log.Trace($"RefreshScan Updating device {connection.Peripheral.Name}");

                            // Replacement removes the row and re-adds it, so an updated device
                            // moves to the end of the list.
                            if(existing!=null)
                                BleDeviceItems.Remove(existing);
                            AddBleDevice(connection);
                        });
                }, exception =>
                {
                    // Scan errors are only logged; the list keeps its rows until the next
                    // RefreshScan.
                    log.Error($"bleTransientService.NearbyPeripherals fails: {exception.Message}");
                });
            }
        }

        /// <summary>
        /// Reacts only to IsJalvarexConnected. The connection and its existing row are captured
        /// before switching to the main thread.
        /// </summary>
        private void JalvarexServiceOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(JalvarexService.IsJalvarexConnected))
            {
                BlePeripheralConnection connection = jalvarexService.CurrentConnection;
                Guid? id = connection?.Peripheral?.Id;
                BleDeviceViewModel existing = id.HasValue ? BleDeviceItems.FirstOrDefault(device => device.PeripheralConnection.Peripheral.Id == id) : null;
                log.Trace($"JalvarexServiceOnPropertyChanged id:{id} existing:{existing != null} jalvarexService.IsJalvarexConnected:{jalvarexService.IsJalvarexConnected} isManualDisconnection:{isManualDisconnection}");

                this.InvokeOnMainThreadAsync(async () =>
                {
                    // When the device is connected, its row is replaced so that its style becomes
                    // Connected.
                    if (jalvarexService.IsJalvarexConnected)
                    {
                        if (existing != null) BleDeviceItems.Remove(existing);
                        AddBleDevice(connection);
                    }
                    else
                    {
                        // A disconnect requested from this screen updates only that row and
                        // consumes the flag; any other disconnect rebuilds the whole list unless a
                        // firmware upgrade is running.
                        if (isManualDisconnection)
                        {
                            if (existing != null) BleDeviceItems.Remove(existing);
                            isManualDisconnection = false;
                            AddBleDevice(connection);
                        }
                        else
                        {
                            if (!isFirmwareUpgrading)
                            {
                                await RefreshScan();
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Dispose runs before the base navigation, so the scan and trip-start flags are restored
        /// and the subscriptions released when the screen is left.
        /// </summary>
        public override Task<bool> OnBack()
        {
            log.Trace("ManageJalvarexViewModel OnBack called");
            Dispose();
            return base.OnBack();
        }

        /// <summary>
        /// Undoes the constructor: detaches the handler, ends both subscriptions and re-enables
        /// trip start on connection and Jalvarex scanning. The subscription fields are nulled, so a
        /// repeat call does not dispose them twice.
        /// </summary>
        public void Dispose()
        {
            jalvarexService.PropertyChanged -= JalvarexServiceOnPropertyChanged;
            adapterStatusSubscription?.Dispose();
            adapterStatusSubscription = null;
            nearbyPeripheralsSubscription?.Dispose();
            nearbyPeripheralsSubscription = null;
            workerService.ShouldStartTripOnJalvarexConnection = true;
            jalvarexService.IsJalvarexScanEnabled = true;
        }

        /// <summary>
        /// Opens a menu whose options depend on the row's style; the branches read the returned
        /// index as the position of the chosen text, with Cancel at 0.
        /// </summary>
        public ICommand ItemSelectedCommand => MakeCommand<BleDeviceViewModel>(async item =>
        {
            log.Trace($"ItemSelectedCommand  style:{item.Style}");
            switch (item.Style)
            {
                case BleDeviceItemStyle.Connected:
                    int connectedChoice = await ui.Menu(BackCancel.Token, true, null, Texts.Cancel, Texts.ManageJalvarex_Forget,
                        Texts.ManageJalvarex_Rename, Texts.ManageJalvarex_Disconnect, Texts.ManageJalvarex_DeviceInfos);
                    // The device may have disconnected while the menu was open; in that case
                    // nothing is done.
                    if (!jalvarexService.IsJalvarexConnected) break;
                    if (connectedChoice == 4) //Device infos
                    {
                        BleHardwareInfo hw = jalvarexService.CurrentConnection.HardwareInfo;
                        await ui.Alert($"\r\nFirmware Rev: {hw.FirmwareRevision}\r\nHardware Rev: {hw.HardwareRevision}\r\nManufacturer: {hw.Manufacturer}\r\nSerialNumber: {hw.SerialNumber}\r\nMac Address:  {hw.MacAddress}\r\n", "", Texts.OK);
                    }
                    else if (connectedChoice == 5) //Firmware update
                    {
                        var upgrader = Mvx.IoCConstruct<JalvarexFirmwareUpgrader>();
                        await upgrader.CheckFirmware(item.PeripheralConnection, true, BackCancel.Token);
                        if (upgrader.WillUpdateFirmware == true)
                        {
                            isFirmwareUpgrading = true;
                            await upgrader.UpdateFirmware(item.PeripheralConnection, onFinished: () => isFirmwareUpgrading = false);
                        }
                    }
                    else if (connectedChoice == 1)
                    {
                        // Forget also goes through the disconnect steps below, because choice 1 is
                        // handled there too.
                        jalvarexService.ForgetJalvarex(item.PeripheralConnection.Peripheral.Id);
                    }
                    else if (connectedChoice == 2)
                    {
                        var newName = await ui.Input(Texts.ManageJalvarex_RenameHeadline, item.Name, Texts.ManageJalvarex_NameHint, Texts.ManageJalvarex_RenameTitle, Texts.ManageJalvarex_Rename, Texts.Cancel);
                        if (!string.IsNullOrWhiteSpace(newName))
                        {
                            // The trimmed name is passed through SubstringSafe(0, 11) before it is
                            // shown or sent.
                            newName = newName.Trim().SubstringSafe(0, 11);
                            // The row is updated before the rename call is awaited, so the list
                            // shows the new name at once.
                            item.PeripheralConnection.Peripheral.Name = newName;
                            ReloadCell(item);
                            await jalvarexService.RenameJalvarex(newName);
                        }
                    }
                    if (connectedChoice == 3 || connectedChoice == 1)
                    {
                        // The row is marked disconnected before the call so that ReloadCell
                        // recomputes its style, and isManualDisconnection makes the handler update
                        // only this row when the service reports the change.
                        item.PeripheralConnection.State = BluetoothPeripheralState.Disconnected;
                        ReloadCell(item);
                        isManualDisconnection = true;
                        log.Trace("calling jalvarexService.DisconnectJalvarex");
                        // The wait indicator gets a token linked to BackCancel and a local source;
                        // cancelling the local source after DisconnectJalvarex returns dismisses
                        // the indicator.
                        var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                        ui.WaitIndicator(System.Threading.CancellationTokenSource.CreateLinkedTokenSource(BackCancel.Token, cancellationTokenSource.Token).Token, Texts.FirmwareUpgrade_WaitTitle);
                        await jalvarexService.DisconnectJalvarex();
                        cancellationTokenSource.Cancel();
                        log.Trace("called jalvarexService.DisconnectJalvarex");
                    }
                    break;

                case BleDeviceItemStyle.KnownConnectable:
                    int knownConnectableChoice = await ui.Menu(BackCancel.Token, true, null, Texts.Cancel, Texts.ManageJalvarex_Forget, Texts.ManageJalvarex_Connect);
                    if (knownConnectableChoice == 1)
                    {
                        jalvarexService.ForgetJalvarex(item.PeripheralConnection.Peripheral.Id);
                        ReloadCell(item);
                    }
                    else if (knownConnectableChoice == 2)
                    {
                        // Here the local source cancels itself after 4 seconds, so the indicator
                        // ends at that timeout or when BackCancel fires.
                        var cancellationTokenSource = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(4));
                        ui.WaitIndicator(System.Threading.CancellationTokenSource.CreateLinkedTokenSource(BackCancel.Token, cancellationTokenSource.Token).Token, Texts.FirmwareUpgrade_WaitTitle);
                        await Task.Delay(100);
                        ReloadCell(item);
                        await jalvarexService.ConnectJalvarex(item.PeripheralConnection);
                    }
                    break;

                case BleDeviceItemStyle.KnownVisibleNonConnectable:
                case BleDeviceItemStyle.KnownOffline: //Offline
                    int knownNonConnectableChoice = await ui.Menu(BackCancel.Token, true, null, Texts.Cancel, Texts.ManageJalvarex_Forget);
                    if (knownNonConnectableChoice == 1)
                    {
                        // The second argument is true only for a visible non-connectable row.
                        jalvarexService.ForgetJalvarex(item.PeripheralConnection.Peripheral.Id, item.Style != BleDeviceItemStyle.KnownOffline);
                        // An offline row is removed; a visible row is reloaded so that
                        // GetItemStyle recomputes its style from the updated known-device list.
                        if (item.Style == BleDeviceItemStyle.KnownOffline)
                        {
                            BleDeviceItems.Remove(item);
                        }
                        else
                        {
                            ReloadCell(item);
                        }
                    }
                    break;

                case BleDeviceItemStyle.VisibleConnectable:
                    // The null option keeps Connect at index 2.
                    int connectableChoice = await ui.Menu(BackCancel.Token, true, null, Texts.Cancel, null, Texts.ManageJalvarex_Connect);
                    if (connectableChoice == 2)
                    {
                        var cancellationTokenSource = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(4));
                        ui.WaitIndicator(System.Threading.CancellationTokenSource.CreateLinkedTokenSource(BackCancel.Token, cancellationTokenSource.Token).Token, Texts.FirmwareUpgrade_WaitTitle);
                        await Task.Delay(100);
                        ReloadCell(item);
                        await jalvarexService.ConnectJalvarex(item.PeripheralConnection);
                    }
                    break;

                // A device that is visible but neither disconnected nor current gets no menu.
                case BleDeviceItemStyle.VisibleNonConnectable:
                    break;
            }
        });

        /// <summary>
        /// Appends a new row whose style is computed at call time; CallerMemberName puts the
        /// calling method's name into the trace.
        /// </summary>
        private void AddBleDevice(BlePeripheralConnection connection, bool isOffline = false, [CallerMemberName] string caller = null)
        {

            log.Trace($"AddBleDevice caller:{caller} cxio state:{connection?.State} isOffline:{isOffline}");
            BleDeviceViewModel model = new BleDeviceViewModel { PeripheralConnection = connection, Style = GetItemStyle(connection, isOffline) };
            log.Trace($"AddBleDevice style:{model.Style} caller:{caller}");
            BleDeviceItems.Add(model);
        }

        /// <summary>
        /// Finds the row by peripheral id, not by reference, and swaps it for a freshly styled row;
        /// if no row has that id, the list is left unchanged.
        /// </summary>
        private void ReloadCell(BleDeviceViewModel item, bool isOffline = false)
        {
            var existing = BleDeviceItems.FirstOrDefault(vm => vm.PeripheralConnection.Peripheral.Id == item.PeripheralConnection.Peripheral.Id);
            if (existing != null)
            {
                BleDeviceItems.Remove(existing);
                AddBleDevice(item.PeripheralConnection, isOffline);
            }
        }

        /// <summary>
        /// A device that is not disconnected is Connected when it is the current connection,
        /// otherwise KnownVisibleNonConnectable or VisibleNonConnectable. A disconnected device is
        /// VisibleConnectable when unknown, and otherwise KnownConnectable, or KnownOffline when
        /// isOffline is true. Example: a known device in the Disconnected state with isOffline
        /// false returns KnownConnectable.
        /// </summary>
        private BleDeviceItemStyle GetItemStyle(BlePeripheralConnection connection, bool isOffline)
        {
            bool isKnown = jalvarexService.KnownDevices.Any(peripheral => peripheral.Id == connection.Peripheral.Id);
            if (connection.State != BluetoothPeripheralState.Disconnected)
            {
                if (connection.Peripheral.Id == jalvarexService.CurrentConnection?.Peripheral.Id)
                    return BleDeviceItemStyle.Connected;
                return isKnown ? BleDeviceItemStyle.KnownVisibleNonConnectable : BleDeviceItemStyle.VisibleNonConnectable;
            }
            if (!isKnown)
            {
                return BleDeviceItemStyle.VisibleConnectable;
            }
            else if (!isOffline)
            {
                return BleDeviceItemStyle.KnownConnectable;
            }
            else return BleDeviceItemStyle.KnownOffline;
        }
    }
}

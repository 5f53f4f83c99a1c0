/*
 * Provides shared HID reading and command dispatch for joysticks whose subclasses supply the ids,
 * the axes, buttons and gestures, and the report decoding. Open finds the first matching device
 * and starts an asynchronous read whose callback queues each report and re-arms itself. It also
 * starts a worker thread that drains that queue. For each report, ProcessReport asks the subclass
 * for values, checks gestures, turns changes into input commands (starting or stopping
 * RepeatingCommand objects for repeatable ones) and publishes the raw values. Close and Dispose
 * detach the device, stop the worker and dispose the repeats.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using HidLibrary;
using InputCommands;
using Joystick.Contract;
using Joystick.Contract.Mapping;
using PeripherieBus.Contract;
using EventAggregator;
using EventAggregator.Events.Hardware;

namespace Joystick.USB
{
    public abstract class JoystickBase : IJoystick, IDisposable
    {
        #region Fields

        protected IMakro _makro;

        private IPeripherie _peripherie;

        /// <summary>
        /// Filled by the HID read callback and emptied by the worker thread. The concurrent queue
        /// lets both run at once without a lock.
        /// </summary>
        private ConcurrentQueue<JoystickUsbReport> _joystickReports = new ConcurrentQueue<JoystickUsbReport>();

        private bool _attached;
        private HidDevice _hidDevice;
        private bool _deviceFound;
        private Thread _queueWorker;
        private AutoResetEvent _queueAutoResetEvent;
        /// <summary>
        /// Starts true, so Close does its work once even if Open never ran. Close clears it through
        /// CloseThread, which makes any later Close a no-op.
        /// </summary>
        private bool _keepQueueRunning = true;

        private readonly InputCommandFactory _inputCommandFactory = new InputCommandFactory();

        private IInputCommandReceiver _inputCommandReceiver;
        /// <summary>
        /// Stops a second error write from starting while ProcessReport is already writing the
        /// error log.
        /// </summary>
        private bool _isWriting;

        private bool _disposing;
        private List<double> _lastReportMilliseconds = new List<double>();
        private DateTime _lastReportDateTime;

        /// <summary>
        /// Values from the last handled report, indexed like the lists GetAxisButtonValues returns.
        /// They start at zero and are reallocated when a report carries more values.
        /// </summary>
        private int[] _lastAxisValues;
        private bool[] _lastButtonValues;

        /// <summary>
        /// Active repeats, found again through the axis or button Id stored in
        /// RepeatingCommand.ButtonId.
        /// </summary>
        private readonly List<RepeatingCommand> _repeatingCommandsButtons = new List<RepeatingCommand>();
        private readonly List<RepeatingCommand> _repeatingCommandsAxes = new List<RepeatingCommand>();

        #endregion

        #region Properties

        public IPeripherie Peripherie
        {
            get { return _peripherie; }
            set { _peripherie = value; }
        }

        public IInputCommandReceiver InputCommandReceiver
        {
            get { return _inputCommandReceiver; }
            set { _inputCommandReceiver = value; }
        }

        /// <summary>
        /// Read by OnReport on the HID callback and written by the insert and remove handlers. It
        /// decides whether reading continues.
        /// </summary>
        protected bool Attached
        {
            get { return _attached; }
            set { _attached = value; }
        }
        protected HidDevice HidDevice
        {
            get { return _hidDevice; }
            set { _hidDevice = value; }
        }
        public bool DeviceFound
        {
            get { return _deviceFound; }
            set { _deviceFound = value; }
        }
        protected ConcurrentQueue<JoystickUsbReport> JoystickReports
        {
            get { return _joystickReports; }
            set { _joystickReports = value; }
        }
        protected Thread QueueWorker
        {
            get { return _queueWorker; }
            set { _queueWorker = value; }
        }
        protected bool KeepQueueRunning
        {
            get { return _keepQueueRunning; }
            set { _keepQueueRunning = value; }
        }
        protected AutoResetEvent QueueAutoResetEvent { get { return _queueAutoResetEvent; } }

        public virtual IEnumerable<IAxis> Axes { get { yield break; } }

        public virtual IEnumerable<IButton> Buttons { get { yield break; } }

        public virtual IEnumerable<IGesture> Gestures { get { yield break; } }

        /// <summary>
        /// A subclass returning false here makes Open skip the insert and remove handlers. The
        /// device is then neither re-armed on reinsertion nor closed on removal by this class.
        /// </summary>
        public virtual bool MonitorDeviceEvents { get { return true; } }

        protected abstract int ProductId { get; }
        protected abstract int VendorId { get; }

        #endregion

        #region Constructor

        protected JoystickBase(IMakro makro)
        {
            _makro = makro;
        }

        #endregion

        #region Events

        public event Action<IInputCommand> InputCommandReceived;
        public event Action<JoystickBase> DeviceRemoved;

        #endregion

        #region Methods

        /// <summary>
        /// Returns true whenever a device with the vendor and product ids is present, even if one
        /// is already held. It opens a device only when none is held yet.
        /// </summary>
        public bool Open()
        {
            IEnumerable<HidDevice> hidDeviceList = HidDevices.Enumerate(VendorId, ProductId);
            if (hidDeviceList != null)
            {
                foreach (HidDevice device in hidDeviceList)
                {
                    DeviceFound = true;
                    if (HidDevice == null)
                    {
                        // The return below ends the loop after its first pass, so this always
                        // takes the first enumerated device.
                        HidDevice = hidDeviceList.FirstOrDefault();
                        HidDevice.OpenDevice();
                        if (HidDevice.IsOpen)
                        {
                            HidDevice.IsConnectedSimple = true;
                            Attached = true;
                            HidDevice.MonitorDeviceEvents = MonitorDeviceEvents;
                        }

                        if (MonitorDeviceEvents)
                        {
                            HidDevice.Inserted += DeviceAttachedHandler;
                            HidDevice.Removed += DeviceRemovedHandler;
                        }
                        // ReadReport completes asynchronously and calls OnReport once; OnReport
                        // re-arms it after each report to keep reading.
                        HidDevice.ReadReport(OnReport);

                        // Each Open creates a new event and a new thread; CloseThread later wakes
                        // and joins the thread and disposes the event.
                        KeepQueueRunning = true;
                        _queueAutoResetEvent = new AutoResetEvent(false);
                        QueueWorker = new Thread(DoQueueWork);
                        QueueWorker.Name = "HidQueueWorker";
                        QueueWorker.Start();
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches each mapping entry to an axis, button or gesture by Id and replaces its command
        /// with a new factory instance. Entries without a match are skipped, and elements not named
        /// in the mapping keep their commands. A null mapping changes nothing.
        /// </summary>
        public void SetMapping(JoystickMapping joystickMapping)
        {
            if (joystickMapping != null)
            {
                foreach (AxisMapping axisMapping in joystickMapping.AxisMappings)
                {
                    IAxis axis = Axes.FirstOrDefault(a => a.Id == axisMapping.Id);
                    if (axis != null)
                    {
                        axis.Command = _inputCommandFactory.CreateInstance<IInputCommand>(axisMapping.Command);
                    }
                }

                foreach (ButtonMapping buttonMapping in joystickMapping.ButtonMappings)
                {
                    IButton button = Buttons.FirstOrDefault(b => b.Id == buttonMapping.Id);
                    if (button != null)
                    {
                        button.Down = _inputCommandFactory.CreateInstance<IInputCommand>(buttonMapping.DownCommand);
                        button.Up = _inputCommandFactory.CreateInstance<IInputCommand>(buttonMapping.UpCommand);
                    }
                }

                foreach (GestureMapping gestureMapping in joystickMapping.GestureMappings)
                {
                    IGesture gesture = Gestures.FirstOrDefault(g => g.GestureId == gestureMapping.GestureId);
                    if (gesture != null)
                    {
                        gesture.Command = _inputCommandFactory.CreateInstance<IInputCommand>(gestureMapping.Command);
                    }
                }
            }
        }


        /// <summary>
        /// Sleeps on the AutoResetEvent, then drains the whole queue, so several reports signalled
        /// by a single Set are all handled. Once KeepQueueRunning turns false, the current drain
        /// finishes before the loop exits.
        /// </summary>
        private void DoQueueWork(object obj)
        {
            while (KeepQueueRunning)
            {
                QueueAutoResetEvent.WaitOne();

                while (JoystickReports.Count > 0)
                {
                    JoystickUsbReport report;
                    if (JoystickReports.TryDequeue(out report))
                    {
                        ProcessReport(report);
                    }
                }
            }
        }

        /// <summary>
        /// Raises InputCommandReceived first, then runs the command against the current Peripherie
        /// and receiver. It is called from the worker thread and from RepeatingCommand Elapsed
        /// events.
        /// </summary>
        protected void OnInputCommandReceived(IInputCommand inputCommand)
        {
            if (inputCommand != null)
            {
                Action<IInputCommand> handler = InputCommandReceived;
                if (handler != null)
                {
                    handler(inputCommand);
                }
                inputCommand.DoCommand(_peripherie, InputCommandReceiver);
            }
        }

        /// <summary>
        /// Handlers are removed before HidDevice is nulled, so DeviceAttachedHandler cannot run
        /// against a null device. The worker is joined before the repeats are disposed, so
        /// ProcessReport cannot add a repeat during the cleanup.
        /// </summary>
        internal void Close()
        {
            if (KeepQueueRunning)
            {
                if (HidDevice != null)
                {
                    HidDevice.Inserted -= DeviceAttachedHandler;
                    HidDevice.Removed -= DeviceRemovedHandler;
                    HidDevice.CloseDevice();
                    HidDevice = null;
                }

                CloseThread();
                foreach (RepeatingCommand repeatingCommand in _repeatingCommandsButtons.Concat(_repeatingCommandsAxes))
                {
                    repeatingCommand.Elapsed -= repeatingCommand_Elapsed;
                    repeatingCommand.Dispose();
                }
                _repeatingCommandsButtons.Clear();
                _repeatingCommandsAxes.Clear();
            }
        }

        /// <summary>
        /// The flag is cleared before Set, so the woken worker drains the queue, sees false and
        /// leaves, and Join returns. Setting the event first could let the worker read the old flag
        /// and wait again.
        /// </summary>
        private void CloseThread()
        {
            KeepQueueRunning = false;
            if (QueueAutoResetEvent != null && QueueWorker != null)
            {
                QueueAutoResetEvent.Set();

                if (QueueWorker != null)
                {
                    QueueWorker.Join();
                }
                QueueAutoResetEvent.Dispose();
            }
        }

        private void OnDeviceRemoved()
        {
            if (DeviceRemoved != null)
            {
                DeviceRemoved(this);
            }
        }

        /// <summary>
        /// Runs as the HID library read callback. After removal or disposal it drops the report and
        /// stops re-arming, which ends the read loop. If queuing throws while still attached, the
        /// error is swallowed and the read is re-armed anyway.
        /// </summary>
        private void OnReport(HidReport report)
        {
            if (!Attached || _disposing)
            {
                return;
            }

            try
            {
                JoystickReports.Enqueue(new JoystickUsbReport(JoystickUsbReport.JoystickTyp.Joystick, report.Data, report.ReportId));
                QueueAutoResetEvent.Set();
            }
            catch
            {
                if (!Attached)
                    return;
            }

            // Copied to a local because Close on another thread can null HidDevice between the
            // check and the call.
            HidDevice hidDevice = HidDevice;
            if (Attached && hidDevice != null)
            {
                hidDevice.ReadReport(OnReport);
            }

        }




        /// <summary>
        /// The read loop stops while detached, because OnReport returns early, so reinsertion has
        /// to start a new read.
        /// </summary>
        private void DeviceAttachedHandler()
        {
            Attached = true;
            HidDevice.ReadReport(OnReport);
        }

        /// <summary>
        /// Attached goes false first so pending OnReport calls stop re-arming. Listeners then hear
        /// of the removal, and Close finally releases the device and joins the worker.
        /// </summary>
        protected virtual void DeviceRemovedHandler()
        {
            Attached = false;
            DeviceFound = false;
            OnDeviceRemoved();
            Close();
        }

        /// <summary>
        /// The base version returns two empty lists, so ProcessReport sends and publishes nothing.
        /// Overrides return one value per axis and button, in the order of Axes and Buttons.
        /// </summary>
        protected virtual void GetAxisButtonValues(JoystickUsbReport report,
            out IList<int> axisValues, out IList<bool> buttonValues)
        {
            axisValues = new List<int>();
            buttonValues = new List<bool>();
        }


        /// <summary>
        /// Runs only on the worker thread, so the last-value arrays and the repeat lists are
        /// changed from that one thread until Close clears them after the join.
        /// </summary>
        protected void ProcessReport(JoystickUsbReport report)
        {
            IList<int> axisValues = null;
            IList<bool> buttonValues = null;

            try
            {
                GetAxisButtonValues(report, out axisValues, out buttonValues);
                if (axisValues != null && buttonValues != null)
                {
                    // For example, the first report with three axis values creates an int[3] of
                    // zeros, so an axis reading 0 in that report counts as unchanged.
                    if (_lastAxisValues == null || _lastAxisValues.Length < axisValues.Count)
                    {
                        _lastAxisValues = new int[axisValues.Count];
                    }

                    if (_lastButtonValues == null || _lastButtonValues.Length < buttonValues.Count)
                    {
                        _lastButtonValues = new bool[buttonValues.Count];
                    }

                    // The first triggered gesture sends its command and skips all axis and button
                    // handling for this report, so the last values are not updated.
                    bool gestureTriggered = false;

                    // Gesten wurden ausgeloest
                    foreach (IGesture gestureToCheck in Gestures)
                    {
                        if (gestureToCheck != null)
                        {
                            gestureTriggered = gestureToCheck.IsGestureTriggered(axisValues, buttonValues);

                            if (gestureTriggered)
                            {
                                OnInputCommandReceived(gestureToCheck.Command);
                                break;
                            }
                        }
                    }

                    if (!gestureTriggered)
                    {
                        for (int i = 0; i < axisValues.Count; i++)
                        {
                            int value = axisValues[i];
                            // The i-th value goes to the i-th axis in enumeration order, not to
                            // the axis with Id i. If there are more values than axes, ElementAt
                            // throws and the catch below logs it.
                            IAxis axis = Axes.ElementAt(i);

                            if (axis.Command != null)
                            {
                                // A command marked IInputCommandProcessSameValue runs on every
                                // report; any other command runs only when the value differs from
                                // the last one handled.
                                if (axis.Command is IInputCommandProcessSameValue || value != _lastAxisValues[i])
                                {
                                    IInputCommandRepeatable repeatable = axis.Command as IInputCommandRepeatable;
                                    if (repeatable != null)
                                    {
                                        // A repeatable axis command is never sent directly. A
                                        // nonzero value creates a RepeatingCommand for the axis Id
                                        // if none exists and the value differs from Command.Value,
                                        // and a zero value disposes it. Example: 0 to 500 starts a
                                        // repeat, 500 to 800 finds one and only updates Value, and
                                        // 800 to 0 removes it.
                                        bool repeatingCommandRequired = axis.Command.Value != value;
                                        if (value == 0)
                                        {
                                            RepeatingCommand repeatingCommand = _repeatingCommandsAxes.FirstOrDefault(rc => rc.ButtonId == axis.Id);
                                            if (repeatingCommand != null)
                                            {
                                                repeatingCommand.Elapsed -= repeatingCommand_Elapsed;
                                                repeatingCommand.Dispose();
                                                _repeatingCommandsAxes.Remove(repeatingCommand);
                                            }
                                        }
                                        else
                                        {
                                            if (repeatingCommandRequired && _repeatingCommandsAxes.FirstOrDefault(rc => rc.ButtonId == axis.Id) == null)
                                            {
                                                RepeatingCommand repeatingCommand = new RepeatingCommand(repeatable.RepeatInterval, axis.Id, axis.Command);
                                                repeatingCommand.Elapsed += repeatingCommand_Elapsed;
                                                _repeatingCommandsAxes.Add(repeatingCommand);
                                                repeatingCommand.StartRepeating();
                                            }
                                        }
                                        axis.Command.Value = value;
                                    }
                                    else
                                    {
                                        axis.Command.Value = value;
                                        OnInputCommandReceived(axis.Command);
                                    }
                                    // Updated only for axes with a command that passed the check,
                                    // so an unmapped axis keeps its old stored value.
                                    _lastAxisValues[i] = value;
                                }
                            }
                        }

                        // Buttons act on edges only. A change from false to true sends Down or
                        // starts its repeat, and a change from true to false stops that repeat and
                        // then sends Up.
                        for (int i = 0; i < buttonValues.Count; i++)
                        {
                            bool value = buttonValues[i];
                            if (value != _lastButtonValues[i])
                            {
                                IButton button = Buttons.ElementAt(i);
                                if (value)
                                {
                                    if (button.Down != null)
                                    {
                                        IInputCommandRepeatable repeatable = button.Down as IInputCommandRepeatable;
                                        if (repeatable != null)
                                        {
                                            // A new repeat is added on each press, and a release
                                            // removes the first one with this button Id.
                                            RepeatingCommand repeatingCommand = new RepeatingCommand(repeatable.RepeatInterval, button.Id, button.Down);
                                            repeatingCommand.Elapsed += repeatingCommand_Elapsed;
                                            _repeatingCommandsButtons.Add(repeatingCommand);
                                            repeatingCommand.StartRepeating();
                                        }
                                        else
                                        {
                                            OnInputCommandReceived(button.Down);
                                        }
                                    }
                                }
                                else
                                {
                                    if (button.Down is IInputCommandRepeatable)
                                    {
                                        RepeatingCommand repeatingCommand = _repeatingCommandsButtons.FirstOrDefault(rc => rc.ButtonId == button.Id);
                                        if (repeatingCommand != null)
                                        {
                                            repeatingCommand.Elapsed -= repeatingCommand_Elapsed;
                                            repeatingCommand.Dispose();
                                            _repeatingCommandsButtons.Remove(repeatingCommand);
                                        }
                                    }

                                    // Button Up
                                    if (button.Up != null)
                                    {
                                        OnInputCommandReceived(button.Up);
                                    }
                                }

                                _lastButtonValues[i] = value;
                            }
                        }
                    }

                    // Raw values are published after command handling, even when a gesture fired
                    // or nothing changed. Subclasses that return two empty lists publish nothing.
                    if (axisValues.Count > 0 || buttonValues.Count > 0)
                    {
                        var publishData = new JoystickRawOutput
                        {
                            AxisValues = axisValues.ToArray(),
                            ButtonValues = buttonValues.ToArray()
                        };
                        EventAggregator.EventAggregator.Instance.Publish(publishData);
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception is appended to a text file and not rethrown, so the worker thread
                // keeps running. A failure while writing the file is ignored as well.
                if (!(_isWriting))
                {
                    _isWriting = true;

                    try
                    {
                    if (!Directory.Exists(@"C:\Temp"))
                    {
                        Directory.CreateDirectory(@"C:\Temp");
                    }

                    using (StreamWriter writer = new StreamWriter(@"C:\Temp\Joystick_Error.txt", true))
                    {
                        writer.WriteLine(DateTime.Now.ToLongDateString() + " - " + DateTime.Now.ToLongTimeString());
                        writer.WriteLine(ex.ToString());
                        writer.WriteLine(ex.InnerException);
                        if (report == null)
                        {
                            writer.WriteLine("report == null");
                        }

                        if (buttonValues == null)
                        {
                            writer.WriteLine("buttonValues == null");
                        }

                        if (axisValues == null)
                        {
                            writer.WriteLine("axisValues == null");
                        }
                    }
                    }
                    catch (Exception)
                    {
                    }
                    _isWriting = false;
                }
            }

        }

        /// <summary>
        /// Passes each repeat tick through OnInputCommandReceived, so listeners and DoCommand see
        /// repeats just like direct commands.
        /// </summary>
        private void repeatingCommand_Elapsed(IInputCommand command)
        {
            OnInputCommandReceived(command);
        }
        #endregion

        /// <summary>
        /// Compact-Plus mappings (IJoystickMapped): none for the joysticks that do not declare their own.
        /// </summary>
        public JoystickMapping GetDefaultMappingCompactPlusCamFlex()
        {
            // Passing this null to SetMapping leaves every command as it is.
            return null;
        }

        public JoystickMapping GetDefaultMappingCompactPlusLasermessung()
        {
            return null;
        }

        /// <summary>
        /// Also null, so SetMapping ignores it.
        /// </summary>
        public JoystickMapping GetDefaultMappingCompactPlus()
        {
            return null;
        }

        #region IDisposable Member

        /// <summary>
        /// _disposing is set before Close so OnReport drops any report that arrives during
        /// shutdown. Close does nothing if it already ran after a device removal.
        /// </summary>
        public void Dispose()
        {
            _disposing = true;
            Close();
        }

        #endregion
    }
}

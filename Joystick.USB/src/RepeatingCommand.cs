/*
 * Repeats one input command on a timer. StartRepeating raises Elapsed once on the caller's thread,
 * then again every interval from timer callbacks. Dispose stops the timer and clears the command,
 * so a late callback raises nothing.
 */
using System; 
using System.Threading; 
using Joystick.Contract; 

namespace Joystick.USB
{ 
    public class RepeatingCommand : IDisposable 
    { 
        public event Action<IInputCommand> Elapsed; 

        private readonly Timer _timer; 
        private readonly TimeSpan _interval; 
        public TimeSpan Interval { get { return _interval; } } 

        private readonly int _buttonId; 
        public int ButtonId { get { return _buttonId; } } 

        private IInputCommand _command; 

        public RepeatingCommand(TimeSpan interval, int buttonId, IInputCommand command) 
        { 
            if (command == null) 
                throw new ArgumentNullException("command"); 

            _interval = interval; 
            _buttonId = buttonId; 
            _command = command; 

            // The callback-only constructor leaves the timer stopped until Change is called.
            _timer = new Timer(timer_Elapsed); 
        } 

        private void timer_Elapsed(object state) 
        { 
            // The local copy keeps a concurrent Dispose from handing null to subscribers.
            var command = _command; 
            if (command != null) 
                OnElapsed(command); 
        } 

        public void StartRepeating() 
        { 
            // Interval is truncated to whole milliseconds, so 150.7 ms becomes 150.
            _timer.Change((int)_interval.TotalMilliseconds, (int)_interval.TotalMilliseconds); 
            OnElapsed(_command); 
        } 

        protected virtual void OnElapsed(IInputCommand command) 
        { 
            if (Elapsed != null) 
                Elapsed(command); 
        } 

        public void Dispose() 
        { 
            _timer.Dispose(); 
            _command = null; 
        } 

    } 
} 

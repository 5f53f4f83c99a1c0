/*
 * Wraps an action as a queue step that sends nothing. Wait is always false, so the queue moves on
 * right after SendeCanBefehle has run the action, unless the step was aborted.
 */
using System;

namespace PeripherieBus.Contract.MakroBefehle
{
    /// <summary>
    /// Makro ohne CAN-Befehle: führt nur die Aktion aus, wenn die Warteschlange bei ihm ankommt
    /// (CCanBus.DoAfterMakros).
    /// </summary>
    public class NoopMakroBefehl : IMakroBefehl
    {
        private readonly Action _action;

        public NoopMakroBefehl(Action action)
        {
            _action = action;
        }

        public bool IsAbbruch { get; set; }

        public bool IsCameraMoveMakro => false;

        public bool IsRoverMoveMakro => false;

        public bool Wait => false;

        public int WaitCount { get; set; }

        public void SendeCanBefehle()
        {
            if (!IsAbbruch)
            {
                // A null action is allowed and does nothing.
                _action?.Invoke();
            }
        }

        /// <summary>
        /// Bus and providers are not needed, so nothing is stored.
        /// </summary>
        public void SetPeripherie(IPeripherie peripherie, ICanMessageProvider canMessageProvider, ICanMessageProviderHD canMessageProviderHD)
        {
        }
    }
}

using System;

namespace Joystick.Contract
{
    /// <summary>
    /// Interface für einen Command, welcher von einem Button, Axis oder einer Geste ausgelöst wird.
    /// </summary>
    public interface IInputCommand
    {
        Guid CommandId { get; }

        void DoCommand(PeripherieBus.Contract.IPeripherie peripherie, IInputCommandReceiver inputCommandReceiver);

        int Value { get; set; }

    }
}

/*
 * Accepts IMakroBefehl commands through AddMakro, exposes one as Makro, and takes an Action
 * through DoAfterMakros.
 */
using PeripherieBus.Contract.MakroBefehle;
using System;

namespace PeripherieBus.Contract
{
    public interface IMakro
    {
        void AddMakro(IMakroBefehl befehl);
        IMakroBefehl Makro { get; }
        void DoAfterMakros(Action action);
    }
}

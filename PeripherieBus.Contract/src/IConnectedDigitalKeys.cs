/*
 * Exposes a getter-only sequence of IDigitalKey entries, which callers can enumerate but not
 * replace.
 */
using System.Collections.Generic;

namespace PeripherieBus.Contract
{
    public interface IConnectedDigitalKeys
    {
        IEnumerable<IDigitalKey> ConnectedDigitalKeys { get; }
    }
}

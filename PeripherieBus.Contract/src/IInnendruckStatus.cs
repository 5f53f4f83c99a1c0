/*
 * Pairs a settable InnendruckStatus value with an event that carries the new status. The enum's
 * default value, 0, is NORMAL.
 */
using System;

namespace PeripherieBus.Contract
{
    public enum InnendruckStatus { NORMAL, ZU_NIEDRIG, ZU_HOCH }

    public interface IInnendruckStatus
    {
        InnendruckStatus InnendruckStatus { get; set; }
        event Action<InnendruckStatus> InnendruckStatusChanged;
    }

}

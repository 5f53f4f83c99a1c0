/*
 * Moves take sbyte values, so each axis ranges from -128 to 127. The CameraMoved event carries a
 * bool.
 */
using System;

namespace PeripherieBus.Contract
{
    public interface IKameraMove
    {
        void SetMove(sbyte x, sbyte y);
        void SetMoveX(sbyte value);
        void SetMoveY(sbyte value);
        event Action<bool> CameraMoved;
    }
}

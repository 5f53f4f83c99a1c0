/*
 * Links a gesture's Guid to the Guid of the command it triggers, so both sides are stored as ids.
 */
using System;

namespace Joystick.Contract.Mapping
{
    public class GestureMapping
    {
        public Guid GestureId { get; set; }

        public Guid Command { get; set; }

        public GestureMapping(Guid gestureId, Guid command)
        {
            GestureId = gestureId;
            Command = command;
        }

    }
}

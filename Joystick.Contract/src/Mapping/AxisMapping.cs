/*
 * Links an axis number to the Guid of its command, so a mapping stores ids rather than command
 * objects.
 */
using System;

namespace Joystick.Contract.Mapping
{
    public class AxisMapping
    {
        public int Id { get; set; }

        public Guid Command { get; set; }

        public AxisMapping(int id, Guid command)
        {
            Id = id;
            Command = command;
        }

    }
}

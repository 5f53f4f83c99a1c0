/*
 * Links a button number to the Guids of its press and release commands.
 */
using System;

namespace Joystick.Contract.Mapping
{
    public class ButtonMapping
    {
        public int Id { get; set; }

        public Guid DownCommand { get; set; }

        public Guid UpCommand { get; set; }

        /// <summary>
        /// Taste ohne Command beim Loslassen.
        /// </summary>
        public ButtonMapping(int id, Guid downCommand) : this(id, downCommand, Guid.Empty)
        {
        }

        /// <summary>
        /// The two-argument constructor chains here with Guid.Empty as the release command.
        /// </summary>
        public ButtonMapping(int id, Guid downCommand, Guid upCommand)
        {
            Id = id;
            DownCommand = downCommand;
            UpCommand = upCommand;
        }

    }
}

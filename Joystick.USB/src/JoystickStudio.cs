/*
 * Reuses all of JoystickProfi3's behaviour for another USB device and overrides only the product
 * ID (0xFFFA) and vendor ID (1155); the macro object is passed to the base constructor and also
 * stored in the inherited _makro field.
 */
using System.Management;
using HidLibrary;
using Joystick.Contract;
using Joystick.Contract.Mapping;
using Joystick.USB;
using InputCommands;
using Microsoft.Win32;
using PeripherieBus.Contract;

namespace Joystick.USB
{
    public class JoystickStudio : JoystickProfi3
    {
        protected override int ProductId
        {
            get { return 0xFFFA; }
        }

        protected override int VendorId
        {
            get
            {
                return 1155;
            }
        }

        public JoystickStudio(IMakro makro)
            : base(makro)
        {
            _makro = makro;
        }
    }
}

/*
 * Decodes a three-axis, four-button report: bytes 0 and 1 become scaled X and Y, byte 2 becomes
 * signed Z, and the low four bits of byte 3 become buttons. A subclass such as
 * JoystickStudioDualLinks supplies the device IDs and the mappings.
 */
using System;
using System.Collections.Generic;
using HidLibrary;
using Joystick.Contract;
using InputCommands;
using Joystick.Contract.Mapping;
using PeripherieBus.Contract;

namespace Joystick.USB
{
    [Obsolete("Stand 21052015: wird nicht mehr benutzt")]
    public abstract class JoystickStudioDualBase  : JoystickBase
    {
        private readonly IAxis _axisX;
        private readonly IAxis _axisY;
        private readonly IAxis _axisZ;
		
		private readonly IButton _button0;
		private readonly IButton _button1;
		private readonly IButton _button2;
		private readonly IButton _button3;

        public override IEnumerable<IAxis> Axes
        {
            get
            {
                yield return _axisX;
                yield return _axisY;
                yield return _axisZ;
            }
        }

		public override IEnumerable<IButton> Buttons
		{
			get
			{
				yield return _button0;
				yield return _button1;
				yield return _button2;
				yield return _button3;
			}
		}

        protected JoystickStudioDualBase(IMakro makro)
            : base(makro)
        {
            _axisX = new Axis(0);
            _axisY = new Axis(1);
            _axisZ = new Axis(2);
            
            _button0 = new Button(0);
            _button1 = new Button(1);
            _button2 = new Button(2);
            _button3 = new Button(3);

        }

        /// <summary>
        /// Both lists are non-null and stay empty for a null report or one under 4 bytes; only
        /// bytes 0 to 3 are read.
        /// </summary>
        protected override void GetAxisButtonValues(JoystickUsbReport report, out IList<int> axisValues, out IList<Boolean> buttonValues)
        {
            axisValues = new List<int>();
            buttonValues = new List<Boolean>();

            if (report != null)
            {
                Byte[] data = report.Data;

                if (data.Length >= 4)
                {
                    // X and Y are multiplied by 1.4, and the int cast truncates toward zero. For
                    // example, 100 gives 140 and -127 gives -177 (from -177.8), so these axes span
                    // -179 to 177. Z keeps the raw -128 to 127.
                    int x = (int)(((sbyte)data[0])*1.4);
                    axisValues.Add(x);

                    int y = (int)(((sbyte)data[1])*1.4);
                    axisValues.Add(y);

                    int z = (int)((sbyte)data[2]);
                    axisValues.Add(z);

                    Boolean a = false;
                    Boolean b = false;
                    Boolean c = false;
                    Boolean d = false;

                    // Bits 0x01, 0x02, 0x04 and 0x08 map to button indices 0 to 3 in order.
                    if ((data[3] & 0x01) == 0x01)
                    {
                        a = true;
                    }
                    if ((data[3] & 0x02) == 0x02)
                    {
                        b = true;
                    }
                    if ((data[3] & 0x04) == 0x04)
                    {
                        c = true;
                    }
                    if ((data[3] & 0x08) == 0x08)
                    {
                        d = true;
                    }

                    buttonValues.Add(a);
                    buttonValues.Add(b);
                    buttonValues.Add(c);
                    buttonValues.Add(d);


                }
            }
        }
    }
}

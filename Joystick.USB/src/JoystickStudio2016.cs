/*
 * Decodes HID input reports from a seven-axis, four-button controller into a list of axis integers
 * and a list of button flags, and builds the command mappings used for it. GetAxisButtonValues
 * reads the raw bytes and calls ParseFahrwagen to turn the high nibble of byte 4 into a fixed
 * drive speed; values are appended in index order. The constructor installs the plain camera
 * mapping. SetJoystickMappingPeripherie can later swap in a rover, CamFlex or plain mapping,
 * depending on what the inherited Peripherie holds.
 */
using System;
using System.Collections.Generic;
using System.Management;
using HidLibrary;
using Joystick.Contract;
using InputCommands;
using Joystick.Contract.Mapping;
using PeripherieBus.Contract;

namespace Joystick.USB
{
    public class JoystickStudio2016 : JoystickBase, IJoystickMapped
    {
        protected override int ProductId
        {
            get { return 0xFFEE; }
        }

        protected override int VendorId
        {
            get
            {
                return 1155;
            }
        }

        /// <summary>
        /// The axes are created with indices 0 to 6 in declaration order, and Axes yields them in
        /// that same order.
        /// </summary>
        private Axis _axisX;
        private Axis _axisY;
        private Axis _axisZ;
        private Axis _axisStep;
        private Axis _axisPoti;
        private Axis _axisWheel;
        private Axis _axisDriveLeftRight;

        /// <summary>
        /// Buttons get indices 0 to 3, but the default mappings in this class bind only 0 to 2, so
        /// index 3 stays without a command.
        /// </summary>
        private Button _buttonLeft0;
        private Button _buttonLeft1;
        private Button _buttonLeft2;
        private Button _buttonRight1;

        /// <summary>
        /// This is an iterator, so the seven axes are yielded afresh on each enumeration, in the
        /// same order as the indices passed to their constructors.
        /// </summary>
        public override IEnumerable<IAxis> Axes
        {
            get
            {
                yield return _axisX;
                yield return _axisY;
                yield return _axisZ;
                yield return _axisStep;
                yield return _axisPoti;
                yield return _axisWheel;
                yield return _axisDriveLeftRight;
            }
        }

        public override IEnumerable<IButton> Buttons
        {
            get
            {
                yield return _buttonLeft0;
                yield return _buttonLeft1;
                yield return _buttonLeft2;
                yield return _buttonRight1;
            }
        }

        /// <summary>
        /// Axes and buttons are created first. The initial mapping passes autoTempomat false, so
        /// axis 3 gets the plain RoverMoveY command rather than the auto-tempomat variant.
        /// </summary>
        public JoystickStudio2016(IMakro makro)
            : base(makro)
        {
            _axisX = new Axis(0);
            _axisY = new Axis(1);
            _axisZ = new Axis(2);
            _axisStep = new Axis(3);
            _axisPoti = new Axis(4);
            _axisWheel = new Axis(5);
            _axisDriveLeftRight = new Axis(6);

            _buttonLeft0 = new Button(0);
            _buttonLeft1 = new Button(1);
            _buttonLeft2 = new Button(2);
            _buttonRight1 = new Button(3);

            SetMapping(GetDefaultMappingPeripherie(false));
        }

        /// <summary>
        /// Both output lists are always non-null, and a null report or one shorter than 7 bytes
        /// leaves them empty. Axis values are appended in index order: 0-2 from bytes 0-2, 3 is the
        /// drive speed from byte 4's high bits, 4 is byte 3, 5 is byte 6, and 6 is byte 7. Index 6
        /// is added only when the report has 8 or more bytes, so a 7-byte report yields six axis
        /// values.
        /// </summary>
        protected override void GetAxisButtonValues(JoystickUsbReport report, out IList<int> axisValues, out IList<Boolean> buttonValues)
        {
            axisValues = new List<int>();
            buttonValues = new List<Boolean>();

            if (report != null)
            {
                Byte[] data = report.Data;

                if (data.Length >= 7)
                {
                    //Achse 1 - X ACHSE - Bedienring
                    int x = (int)((sbyte)data[0]);
                    // Casting through sbyte reads the byte as two's complement, so 0xFF becomes -1
                    // and 0x80 becomes -128; the other signed axes work the same way.
                    axisValues.Add(x);

                    //Achse 2 - Y ACHSE - Kamera auf & ab
                    int y = (int)((sbyte)data[1]);
                    axisValues.Add(y);

                    //Achse 3 - Z ACHSE - Kamera Zoom
                    int z = (int)((sbyte)data[2]);
                    axisValues.Add(z);

                    //Achse 4 - Fahrwagen - Geschwindigkeit vorwärts/rückwärts
                    // +100...-100
                    int step = (int)((sbyte)data[3]);

                    //Button 1 - A - Kamera in Grundposition stellen
                    Boolean a = false;
                    //Button 2 - B  - Stativ rotieren
                    Boolean b = false;
                    //Button 3 - C - Kamera Licht auf
                    Boolean c = false;
                    //Button 4 - D - Kamera Licht ab
                    Boolean d = false;

                    // Bits 0x01 and 0x08 set A and D, but 0x02 sets C and 0x04 sets B. So button
                    // index 1 comes from bit 0x04 and index 2 from bit 0x02.
                    if ((data[4] & 0x01) == 0x01)
                    {
                        a = true;
                    }
                    if ((data[4] & 0x02) == 0x02)
                    {
                        c = true;
                    }
                    if ((data[4] & 0x04) == 0x04)
                    {
                        b = true;
                    }
                    if ((data[4] & 0x08) == 0x08)
                    {
                        d = true;
                    }

                    // The add order a, b, c, d fixes button indices 0 to 3, independent of the bit
                    // order above.
                    buttonValues.Add(a);
                    buttonValues.Add(b);
                    buttonValues.Add(c);
                    buttonValues.Add(d);

                    //Fahrwagen Drehfunktion initialisieren
                    int poti = 0;

                    // Bit5 gedrückt - vorwärts normal -> 70
                    // Bit5 losgelassen - stop
                    // Bit6 gedrückt - vorwärts schnell -> 100 + Tempomat
                    // Bit6 losgelassen - stop
                    // Bit7 gedrückt - rückwärts normal -> -70
                    // Bit7 losgelassen - stop
                    // Bit8 gedrückt - rückwärts schnell -> -100 + Tempomat
                    // Bit 8 losgelassen - stop

                    bool tempomat;
                    int geschwindigkeit = 0;
                    int lenkung = 0;

                    // Only the high nibble (0x10 to 0x80) of byte 4 matters here, because the low
                    // nibble was already read as buttons. For example, 0x21 gives button A plus
                    // speed 100.
                    ParseFahrwagen(data[4], out lenkung, out geschwindigkeit, out tempomat);

                    // The drive speed takes axis index 3 and raw byte 3 takes index 4. In the
                    // default mappings this means the speed drives the rover Y command and byte 3
                    // drives the relative camera light command.
                    axisValues.Add(geschwindigkeit);
                    axisValues.Add(step);

                    // This condition already holds after the outer 7-byte check. Byte 6 lands at
                    // axis index 5, which the default mappings bind to camera zoom.
                    if (data.Length > 6)
                    {
                        //Stufenlose Geschwindigkeit
                        poti = (int)((sbyte)data[6]);
                        axisValues.Add(poti);
                    }

                    // Byte 7 is read without the sbyte cast, so its range is 0 to 255. It becomes
                    // axis index 6, bound to rover X movement by default.
                    if (data.Length > 7)
                    {
                        //Fahrwagen Drehfunktion wert holen
                        int wheel = (int)data[7]; ;
                        axisValues.Add(wheel);
                    }
                }
            }
        }

        /// <summary>
        /// Checks bits 0x10, 0x20, 0x40 and 0x80 in that order, and each later match overwrites the
        /// earlier one, so the highest set bit wins. For example, 0x30 gives VORWÄRTS_SCHNELL, y =
        /// 100 and tempomat true, while 0x90 gives y = -100. With none of these bits set, y stays
        /// 0; x is always 0.
        /// </summary>
        protected void ParseFahrwagen(byte arg, out int x, out int y, out bool tempomat)
        {
            x = 0;
            y = 0;
            tempomat = false;

            Geschwindigkeit richtung = Geschwindigkeit.STOP;

            if ((arg & 0x10) == 0x10)
            {
                richtung = Geschwindigkeit.VORWÄRTS_NORMAL;
            }

            if ((arg & 0x20) == 0x20)
            {
                richtung = Geschwindigkeit.VORWÄRTS_SCHNELL;
            }

            if ((arg & 0x40) == 0x40)
            {
                richtung = Geschwindigkeit.RÜCKWÄRTS_NORMAL;
            }

            if ((arg & 0x80) == 0x80)
            {
                richtung = Geschwindigkeit.RÜCKWÄRTS_SCHNELL;
            }

            // Only the two fast settings set tempomat; the normal settings give 70 or -70 without
            // it.
            if (richtung == Geschwindigkeit.VORWÄRTS_SCHNELL)
            {
                y = 100;
                tempomat = true;
            }
            else if (richtung == Geschwindigkeit.VORWÄRTS_NORMAL)
            {
                y = 70;
            }
            else if (richtung == Geschwindigkeit.RÜCKWÄRTS_NORMAL)
            {
                y = -70;
            }
            else if (richtung == Geschwindigkeit.RÜCKWÄRTS_SCHNELL)
            {
                y = -100;
                tempomat = true;
            }
        }

        /// <summary>
        /// The collection initializers call Add on the collections that AxisMappings and
        /// ButtonMappings already expose instead of assigning new ones. Axes 0-2 go to the ZalvoDor
        /// move and resize commands. Axes 3-6 keep the rover and camera commands, and axis 3 always
        /// uses the auto-tempomat variant here.
        /// </summary>
        public JoystickMapping GetDefaultMappingZalvoDor()
        {
            var result = new JoystickMapping
            {
                AxisMappings =
			{
				new AxisMapping(0, new InputCommandZalvoDorMoveX().CommandId),
				new AxisMapping(1, new InputCommandZalvoDorMoveY().CommandId),
				new AxisMapping(2, new InputCommandZalvoDorMoveResize().CommandId),
                new AxisMapping(3, new InputCommandPeripherieRoverMoveYAutoTempomat().CommandId),
                new AxisMapping(4, new InputCommandPeripherieCameraLichtRelativ().CommandId),
                new AxisMapping(5, new InputCommandPeripherieCameraZoom().CommandId),
                new AxisMapping(6, new InputCommandPeripherieRoverMoveX().CommandId)
			},
                ButtonMappings =
			{

				new ButtonMapping(0, new InputCommandPeripherieCameraAusrichten().CommandId),
				new ButtonMapping(1, new InputCommandPeripherieCameraSchwenken().CommandId),
				new ButtonMapping(2, new InputCommandPeripherieCameraMuffeAbfahren().CommandId)
			}
            };

            return result;
        }

        /// <summary>
        /// This is the plain layout: axes 0-2 are camera X, Y and focus, and autoTempomat chooses
        /// between the auto-tempomat and plain rover Y command for axis 3. The constructor uses it,
        /// and SetJoystickMappingPeripherie falls back to it.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherie(bool autoTempomat)
        {
            var result = new JoystickMapping();

            result.AxisMappings.Add(new AxisMapping(0, new InputCommandPeripherieCameraMoveX().CommandId));
            result.AxisMappings.Add(new AxisMapping(1, new InputCommandPeripherieCameraMoveY().CommandId));
            result.AxisMappings.Add(new AxisMapping(2, new InputCommandPeripherieCameraFocus().CommandId));

            if (autoTempomat)
            {
                result.AxisMappings.Add(new AxisMapping(3, new InputCommandPeripherieRoverMoveYAutoTempomat().CommandId));
            }
            else
            {
                result.AxisMappings.Add(new AxisMapping(3, new InputCommandPeripherieRoverMoveY().CommandId));
            }
            result.AxisMappings.Add(new AxisMapping(4, new InputCommandPeripherieCameraLichtRelativ().CommandId));
            result.AxisMappings.Add(new AxisMapping(5, new InputCommandPeripherieCameraZoom().CommandId));
            result.AxisMappings.Add(new AxisMapping(6, new InputCommandPeripherieRoverMoveX().CommandId));

            result.ButtonMappings.Add(new ButtonMapping(0, new InputCommandPeripherieCameraAusrichten().CommandId));
            result.ButtonMappings.Add(new ButtonMapping(1, new InputCommandPeripherieCameraSchwenken().CommandId));
            result.ButtonMappings.Add(new ButtonMapping(2, new InputCommandPeripherieCameraMuffeAbfahren().CommandId));

            return result;
        }

        /// <summary>
        /// Identical to GetDefaultMappingPeripherie except that button 0 is bound to the
        /// CamFlexHaltebetriebToggle command instead of CameraAusrichten.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherieCamFlex(bool autoTempomat)
        {
            var result = new JoystickMapping();

            result.AxisMappings.Add(new AxisMapping(0, new InputCommandPeripherieCameraMoveX().CommandId));
            result.AxisMappings.Add(new AxisMapping(1, new InputCommandPeripherieCameraMoveY().CommandId));
            result.AxisMappings.Add(new AxisMapping(2, new InputCommandPeripherieCameraFocus().CommandId));

            if (autoTempomat)
            {
                result.AxisMappings.Add(new AxisMapping(3, new InputCommandPeripherieRoverMoveYAutoTempomat().CommandId));
            }
            else
            {
                result.AxisMappings.Add(new AxisMapping(3, new InputCommandPeripherieRoverMoveY().CommandId));
            }
            result.AxisMappings.Add(new AxisMapping(4, new InputCommandPeripherieCameraLichtRelativ().CommandId));
            result.AxisMappings.Add(new AxisMapping(5, new InputCommandPeripherieCameraZoom().CommandId));
            result.AxisMappings.Add(new AxisMapping(6, new InputCommandPeripherieRoverMoveX().CommandId));
      
            result.ButtonMappings.Add(new ButtonMapping(0, new InputCommandPeripherieCamFlexHaltebetriebToggle().CommandId));
            result.ButtonMappings.Add(new ButtonMapping(1, new InputCommandPeripherieCameraSchwenken().CommandId));
            result.ButtonMappings.Add(new ButtonMapping(2, new InputCommandPeripherieCameraMuffeAbfahren().CommandId));

            return result;
        }

        /// <summary>
        /// Produces the same mapping as GetDefaultMappingPeripherie. Because it is virtual, a
        /// derived class can replace it, and SetJoystickMappingPeripherie will then use the
        /// override.
        /// </summary>
        public virtual JoystickMapping GetDefaultMappingPeripherieFahrwagen(bool autoTempomat)
        {
            var result = new JoystickMapping();

            result.AxisMappings.Add(new AxisMapping(0, new InputCommandPeripherieCameraMoveX().CommandId));
            result.AxisMappings.Add(new AxisMapping(1, new InputCommandPeripherieCameraMoveY().CommandId));
            result.AxisMappings.Add(new AxisMapping(2, new InputCommandPeripherieCameraFocus().CommandId));

            if (autoTempomat)
            {
                result.AxisMappings.Add(new AxisMapping(3, new InputCommandPeripherieRoverMoveYAutoTempomat().CommandId));
            }
            else
            {
                result.AxisMappings.Add(new AxisMapping(3, new InputCommandPeripherieRoverMoveY().CommandId));
            }
            result.AxisMappings.Add(new AxisMapping(4, new InputCommandPeripherieCameraLichtRelativ().CommandId));
            result.AxisMappings.Add(new AxisMapping(5, new InputCommandPeripherieCameraZoom().CommandId));
            result.AxisMappings.Add(new AxisMapping(6, new InputCommandPeripherieRoverMoveX().CommandId));
            
            result.ButtonMappings.Add(new ButtonMapping(0, new InputCommandPeripherieCameraAusrichten().CommandId));
            result.ButtonMappings.Add(new ButtonMapping(1, new InputCommandPeripherieCameraSchwenken().CommandId));
            result.ButtonMappings.Add(new ButtonMapping(2, new InputCommandPeripherieCameraMuffeAbfahren().CommandId));
            
            
            return result;
        }

        /// <summary>
        /// The FahrwagenRenveno check comes before the CamFlex camera check, so a setup with both
        /// gets the rover mapping. A null Peripherie or any other camera falls back to the plain
        /// mapping. The chosen mapping is handed to SetMapping on every call.
        /// </summary>
        public void SetJoystickMappingPeripherie(bool autoTempomat)
        {
            if (Peripherie != null && Peripherie.FahrwagenRenveno != null)
            {
                SetMapping(GetDefaultMappingPeripherieFahrwagen(autoTempomat));
            }
            else if (Peripherie != null && Peripherie.KameraRenveno is KameraRenvenoCamFlex)
            {
                SetMapping(GetDefaultMappingPeripherieCamFlex(autoTempomat));
            }
            else
            {
                SetMapping(GetDefaultMappingPeripherie(autoTempomat));
            }
        }

        /// <summary>
        /// These are speed states used inside ParseFahrwagen. The numeric values only tell the
        /// cases apart and are not speeds; the actual speeds are 70 or 100 with a sign.
        /// </summary>
        public enum Geschwindigkeit : int
        {
            STOP = 0x00,

            VORWÄRTS_NORMAL = 0x01,

            VORWÄRTS_SCHNELL = 0x02,

            RÜCKWÄRTS_NORMAL = 0x03,

            RÜCKWÄRTS_SCHNELL = 0x04,
        }
    }
}

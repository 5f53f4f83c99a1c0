/*
 * Adapts JoystickProfi3 to a device whose reports carry four buttons in byte 3, a stepped drive
 * code in byte 4 and further signed values in bytes 5 to 7. GetAxisButtonValues turns these into
 * seven axis values and four button flags. It routes the drive values through ParseFahrwagen,
 * which also records the last direction and speed in inherited fields. The rover mapping override
 * rearranges the buttons and binds a two-button gesture to the tempomat command.
 */
using System;
using System.Collections.Generic;
using HidLibrary;
using Joystick.Contract;
using Joystick.Contract.Mapping;
using InputCommands;
using PeripherieBus.Contract;

namespace Joystick.USB
{
    public class JoystickStudioBedienpult : JoystickProfi3
    {
        protected override int ProductId
        {
            get { return 0xFFF7; }
        }

        protected override int VendorId
        {
            get
            {
                return 1155;
            }
        }

        /// <summary>
        /// Passes the macro to the base and also stores it in the inherited _makro field.
        /// </summary>
        public JoystickStudioBedienpult(IMakro makro)
            : base(makro)
        {
            _makro = makro;
        }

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
                yield return _axisLeftRight;
            }
        }

        public override IEnumerable<IButton> Buttons
        {
            get
            {
                yield return _buttonPoti;
                yield return _buttonLeft1;
                yield return _buttonLeft2;
                yield return _buttonRight1;
            }
        }

        /// <summary>
        /// Field initializers run before the base constructor, so these fields are already set if
        /// Axes or Buttons is read during base construction. Button and axis indices 0 onward match
        /// the order in which GetAxisButtonValues appends values.
        /// </summary>
        readonly IButton _buttonPoti = new Button(0);
        readonly IButton _buttonLeft1 = new Button(1);
        readonly IButton _buttonLeft2 = new Button(2);
        readonly IButton _buttonRight1 = new Button(3);

        readonly IAxis _axisX = new Axis(0);
        readonly IAxis _axisY = new Axis(1);
        readonly IAxis _axisZ = new Axis(2);
        readonly IAxis _axisStep = new Axis(3);
        readonly IAxis _axisPoti = new Axis(4);
        readonly IAxis _axisWheel = new Axis(5);
        readonly IAxis _axisLeftRight = new Axis(6);

        /// <summary>
        /// Both lists are non-null, and a null report or one under 4 bytes leaves them empty.
        /// Buttons 0-3 are bits 0x01 to 0x08 of byte 3, in ascending order. Axes are: 0-2 signed
        /// bytes 0-2, 3 the stepped speed from byte 4, 4 byte 5 times 5, 5 signed byte 6, and 6
        /// signed byte 7.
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

                    // bei der neuen Box diese 4 Zeilen so stehen lassen !
                    if ((data[3] & 0x01) == 0x01)
                    {
                        buttonValues.Add(true);
                    }
                    else
                    {
                        buttonValues.Add(false);
                    }
                    if ((data[3] & 0x02) == 0x02)
                    {
                        buttonValues.Add(true);
                    }
                    else
                    {
                        buttonValues.Add(false);
                    }
                    if ((data[3] & 0x04) == 0x04)
                    {
                        buttonValues.Add(true);
                    }
                    else
                    {
                        buttonValues.Add(false);
                    }
                    if ((data[3] & 0x08) == 0x08)
                    {
                        buttonValues.Add(true);
                    }
                    else
                    {
                        buttonValues.Add(false);
                    }

                    int linksRechts = (int)((sbyte)data[0]);
                    int rauf = (int)((sbyte)data[1]);
                    int wendenNeigen = (int)((sbyte)data[2]);

                    // The signed byte is multiplied by five, so raw 20 gives 100 and raw -4 gives
                    // -20; the result becomes axis index 4.
                    int geschwindigkeitStufe = (int)((sbyte)data[5]);
                    geschwindigkeitStufe = geschwindigkeitStufe * 5;   // // Faktor 5 auf Leerlaufstufe ( Original = 20 )   


                    int geschwindigkeit = 0;

                    // Byte 4 is compared as a whole value, not bit by bit: 0x04 gives 70, 0x0C
                    // gives 100, 0x01 gives -70 and 0x03 gives -100. Any other value, such as 0x08
                    // or 0x05, gives 0.
                    if (data[4] == 0x04)
                    {
                        geschwindigkeit = 70;
                    }
                    else if (data[4] == 0x0C)
                    {
                        geschwindigkeit = 100;
                    }
                    else if (data[4] == 0x01)
                    {
                        geschwindigkeit = -70;
                    }
                    else if (data[4] == 0x03)
                    {
                        geschwindigkeit = -100;
                    }



                    //verloren gegangenes Byte
                    var stufenloseGeschwindigkeit = (int)((sbyte)data[7]);

                    //Fahrwagen Drehfunktion initialisieren
                    int x = 0;
                    int y = 0;
                    bool tempomat;

                    //mapping für fahrwagen y und x achse
                    ParseFahrwagen(geschwindigkeit, stufenloseGeschwindigkeit, out x, out y, out tempomat);
                    //cam flex rotation
                    int wheel = (int)((sbyte)data[6]);

                    //Achsenwerte hinzufügen
                    axisValues.Add(linksRechts);
                    axisValues.Add(rauf);
                    axisValues.Add(wendenNeigen);
                    // Axis 3 gets the stepped speed and axis 6 gets signed byte 7; both pass
                    // through ParseFahrwagen unchanged.
                    axisValues.Add(y);
                    axisValues.Add(geschwindigkeitStufe);
                    axisValues.Add(wheel);
                    axisValues.Add(x);
                }
            }
        }

        /// <summary>
        /// The first argument receives the stepped speed from byte 4 and the second receives signed
        /// byte 7; they come back unchanged as y and x. The speed only chooses which
        /// Geschwindigkeit value is stored in _lastGeschwindigkeit, and plus or minus 100 also sets
        /// tempomat. _lastRichtung is always set to KEINE.
        /// </summary>
        private void ParseFahrwagen(int geschwindigkeitStufe, int linksRechts, out int x, out int y, out bool tempomat)
        {
            x = 0;
            y = 0;
            tempomat = false;

            Richtung richtung = Richtung.KEINE;
            Geschwindigkeit geschwindigkeit = Geschwindigkeit.STOP;

            //Stufenlos
            if (geschwindigkeitStufe == 70)
            {
                geschwindigkeit = Geschwindigkeit.VORWÄRTS_NORMAL;
            }
            if (geschwindigkeitStufe == 100)
            {
                geschwindigkeit = Geschwindigkeit.VORWÄRTS_SCHNELL;
                tempomat = true;
            }
            if (geschwindigkeitStufe == -70)
            {
                geschwindigkeit = Geschwindigkeit.RÜCKWÄRTS_NORMAL;
            }
            if (geschwindigkeitStufe == -100)
            {
                geschwindigkeit = Geschwindigkeit.RÜCKWÄRTS_SCHNELL;
                tempomat = true;
            }

            y = geschwindigkeitStufe; // Stufenlose Geschwindigkeit
            x = linksRechts;		  // Stufenlose Lenkung

            _lastRichtung = richtung;
            _lastGeschwindigkeit = geschwindigkeit;
        }

        /// <summary>
        /// Overrides the inherited version. The axes match JoystickStudio2016's layout, but buttons
        /// 1 and 2 are swapped (MuffeAbfahren first, then Schwenken), and button 3 is also bound to
        /// CameraAusrichten. The GestureJoystickProfi3RightTwoButtonsPressed gesture is bound to
        /// the rover tempomat command.
        /// </summary>
        public override JoystickMapping GetDefaultMappingPeripherieFahrwagen(bool autoTempomat)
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
            result.ButtonMappings.Add(new ButtonMapping(1, new InputCommandPeripherieCameraMuffeAbfahren().CommandId));
            result.ButtonMappings.Add(new ButtonMapping(2, new InputCommandPeripherieCameraSchwenken().CommandId));
            result.ButtonMappings.Add(new ButtonMapping(3, new InputCommandPeripherieCameraAusrichten().CommandId));

            result.GestureMappings.Add(new GestureMapping(
                new GestureJoystickProfi3RightTwoButtonsPressed().GestureId,
                new InputCommandPeripherieRoverTempomat().CommandId));

            return result;
        }
    }
}

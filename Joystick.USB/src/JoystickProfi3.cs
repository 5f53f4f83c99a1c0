/*
 * Turns raw USB HID reports from one joystick model into lists of axis and button values and
 * supplies the default command mappings for its controls. GetAxisButtonValues reads fixed byte
 * positions from each report and hands the bit-packed fifth byte to ParseFahrwagen, which splits
 * it into two direction buttons and one synthetic speed axis. The order in which values are added
 * to the lists sets their indices, and those indices are the ones the AxisMapping and
 * ButtonMapping entries refer to. The constructor installs the peripherie mapping at once, and
 * SetJoystickMappingPeripherie can later swap it depending on which hardware Peripherie reports.
 */
using HidLibrary;
using InputCommands;
using Joystick.Contract;
using Joystick.Contract.Mapping;
using PeripherieBus.Contract;
using System.Collections.Generic;

namespace Joystick.USB
{
    public class JoystickProfi3 : JoystickBase, IJoystickMapped
    {
        public enum Richtung
        {
            KEINE,
            LINKS,
            RECHTS
        }

        public enum Geschwindigkeit
        {
            STOP,
            VORWÄRTS_NORMAL,
            VORWÄRTS_SCHNELL,
            RÜCKWÄRTS_NORMAL,
            RÜCKWÄRTS_SCHNELL
        }

        /// <summary>
        /// The two fields below hold the direction and speed decoded by the most recent
        /// ParseFahrwagen call; within this file they are only written, and are overwritten on
        /// every parsed report.
        /// </summary>
        protected Geschwindigkeit _lastGeschwindigkeit;
        protected Richtung _lastRichtung;

        #region Profi3 Elemente

        private readonly IAxis _axisX;
        private readonly IAxis _axisY;
        private readonly IAxis _axisZ;
        private readonly IAxis _axisStep;
        private readonly IAxis _axisPoti;
        private readonly IAxis _axisWheel;

        private readonly IButton _buttonPoti;
        private readonly IButton _buttonLeft;
        private readonly IButton _buttonRight;

        private readonly IGesture _gestureJoystickProfi3RightTwoButtonsPressed;

        #endregion

        #region IJoypad Members

        /// <summary>
        /// Yields the six axes in index order 0 to 5, the same order the constructor numbers them
        /// and the mapping methods address them.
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
            }
        }

        public override IEnumerable<IButton> Buttons
        {
            get
            {
                yield return _buttonPoti;
                yield return _buttonLeft;
                yield return _buttonRight;
            }
        }

        /// <summary>
        /// The gesture instance exposed here and the new instances built in the mapping methods are
        /// matched only through GestureId.
        /// </summary>
        public override IEnumerable<IGesture> Gestures
        {
            get
            {
                yield return _gestureJoystickProfi3RightTwoButtonsPressed;
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// The base constructor runs before the axes and buttons exist, and SetMapping is called
        /// last, once all six axes, three buttons and the gesture are in place.
        /// </summary>
        public JoystickProfi3(IMakro makro)
            : base(makro)
        {
            #region Axen und Buttons

            // The numbers passed to Axis and Button are the indices used by AxisMapping and
            // ButtonMapping, so changing one here without changing the mappings would bind
            // commands to other controls.
            _axisX = new Axis(0);
            _axisY = new Axis(1);
            _axisZ = new Axis(2);
            _axisStep = new Axis(3);
            _axisPoti = new Axis(4);
            _axisWheel = new Axis(5);

            _buttonPoti = new Button(0);
            _buttonLeft = new Button(1);
            _buttonRight = new Button(2);

            #endregion

            #region Gestures

            _gestureJoystickProfi3RightTwoButtonsPressed = new GestureJoystickProfi3RightTwoButtonsPressed();

            #endregion

            SetMapping(GetDefaultMappingPeripherie(true));
        }

        #endregion

        #region Profi3 implementation

        /// <summary>
        /// Both out lists are created before any check, so a null report or one shorter than 5
        /// bytes yields two empty lists rather than null.
        /// </summary>
        protected override void GetAxisButtonValues(JoystickUsbReport report, out IList<int> axisValues, out IList<bool> buttonValues)
        {
            axisValues = new List<int>();
            buttonValues = new List<bool>();

            if (report == null)
                return;

            var buffer = report.Data;

            // Bytes 0 to 4 are read unconditionally below, so anything shorter is dropped as a
            // whole.
            if (buffer.Length < 5)
                return;

            var button = false;
            // Bit 0x01 of byte 4 becomes button 0; bits 0x04 and 0x08 of the same byte become
            // buttons 1 and 2 in ParseFahrwagen.
            if ((buffer[4] & 1) == 1)
            {
                button = true;
            }
            buttonValues.Add(button);

            // Casting to sbyte reads each axis byte as signed, so 0xFF becomes -1 and 0x80 becomes
            // -128, giving a range of -128 to 127.
            var axis_x = (sbyte)buffer[0];
            axisValues.Add(axis_x);

            var axis_y = (sbyte)buffer[1];
            axisValues.Add(axis_y);

            var axis_z = (sbyte)buffer[2];
            axisValues.Add(axis_z);

            var linksrechts = 0;
            var y = 0;
            bool tempomat;
            bool buttonLinks;
            bool buttonRechts;
            // Only y and the two button flags are used from this call; y becomes axis index 3 and
            // lies in -100, -70, 0, 70 or 100.
            ParseFahrwagen(buffer[4], out linksrechts, out y, out tempomat, out buttonLinks, out buttonRechts);
            buttonValues.Add(buttonLinks);
            buttonValues.Add(buttonRechts);
            axisValues.Add(y);

            // Byte 3 is appended after the speed axis, so it lands at axis index 4 even though it
            // comes earlier in the report.
            var axis_slider = (sbyte)buffer[3];
            axisValues.Add(axis_slider);

            // The wheel axis at index 5 is added only when the report has at least 7 bytes;
            // shorter reports give five axis values, and byte 5 is never read.
            if (buffer.Length > 6)
            {
                var axis_wheel = (sbyte)buffer[6];
                axisValues.Add(axis_wheel);
            }
        }

        /// <summary>
        /// Decodes bits 0x04 to 0x80 of one byte; bits 0x01 and 0x02 are ignored here. Example:
        /// 0x2C sets 0x04, 0x08 and 0x20, giving both buttons true, direction KEINE with tempomat
        /// true, and speed VORWÄRTS_SCHNELL, so x = 0 and y = 100.
        /// </summary>
        private void ParseFahrwagen(byte arg, out int x, out int y, out bool tempomat, out bool buttonLinks, out bool buttonRechts)
        {
            x = 0;
            y = 0;
            buttonLinks = false;
            buttonRechts = false;
            tempomat = false;

            var richtung = Richtung.KEINE;
            var geschwindigkeit = Geschwindigkeit.STOP;

            if ((arg & 0x4) == 0x4)
            {
                richtung = Richtung.LINKS;
                buttonLinks = true;
            }

            // Left and right pressed together cancel to KEINE while still reporting both buttons
            // as pressed.
            if ((arg & 0x8) == 0x8)
            {
                if (richtung == Richtung.LINKS)
                {
                    tempomat = true;
                }

                richtung = (richtung == Richtung.LINKS) ? Richtung.KEINE : Richtung.RECHTS;
                buttonRechts = true;
            }

            // The speed bits are tested from 0x10 to 0x80 and each later match overwrites the
            // earlier one, so if 0x10 and 0x80 are both set the result is RÜCKWÄRTS_SCHNELL.
            if ((arg & 0x10) == 0x10)
            {
                geschwindigkeit = Geschwindigkeit.VORWÄRTS_NORMAL;
            }

            if ((arg & 0x20) == 0x20)
            {
                geschwindigkeit = Geschwindigkeit.VORWÄRTS_SCHNELL;
            }

            if ((arg & 0x40) == 0x40)
            {
                geschwindigkeit = Geschwindigkeit.RÜCKWÄRTS_NORMAL;
            }

            if ((arg & 0x80) == 0x80)
            {
                geschwindigkeit = Geschwindigkeit.RÜCKWÄRTS_SCHNELL;
            }

            // Fast speeds map to ±100 and normal speeds to ±70; STOP leaves y at 0.
            if (geschwindigkeit == Geschwindigkeit.VORWÄRTS_SCHNELL)
            {
                y = 100;
                tempomat = true;
            }
            else if (geschwindigkeit == Geschwindigkeit.VORWÄRTS_NORMAL)
            {
                y = 70;
            }
            else if (geschwindigkeit == Geschwindigkeit.RÜCKWÄRTS_NORMAL)
            {
                y = -70;
            }
            else if (geschwindigkeit == Geschwindigkeit.RÜCKWÄRTS_SCHNELL)
            {
                y = -100;
                tempomat = true;
            }

            if (richtung == Richtung.LINKS)
            {
                x = -100;
            }
            else if (richtung == Richtung.RECHTS)
            {
                x = 100;
            }

            _lastRichtung = richtung;
            _lastGeschwindigkeit = geschwindigkeit;
        }

        #endregion

        #region Mappings

        /// <summary>
        /// Unlike the peripherie mappings, axes 0 to 2 go to ZalvoDor move and resize commands,
        /// while axes 3 to 5 and all buttons keep rover and camera commands.
        /// </summary>
        public JoystickMapping GetDefaultMappingZalvoDor()
        {
            var joystickMapping = new JoystickMapping()
            {
                AxisMappings =
                {
                    new AxisMapping(0, new InputCommandZalvoDorMoveX().CommandId),
                    new AxisMapping(1, new InputCommandZalvoDorMoveY().CommandId),
                    new AxisMapping(2, new InputCommandZalvoDorMoveResize().CommandId),
                    new AxisMapping(3, new InputCommandPeripherieRoverMoveYAutoTempomat().CommandId),
                    new AxisMapping(4, new InputCommandPeripherieCameraLichtRelativ().CommandId),
                    new AxisMapping(5, new InputCommandPeripherieCameraZoom().CommandId),
                },

                ButtonMappings =
                {
                    new ButtonMapping(0, new InputCommandPeripherieCameraAusrichten().CommandId),
                    new ButtonMapping(1, new InputCommandPeripherieRoverMoveLeft().CommandId, new InputCommandPeripherieRoverMoveXStop().CommandId),
                    new ButtonMapping(2, new InputCommandPeripherieRoverMoveRight().CommandId, new InputCommandPeripherieRoverMoveXStop().CommandId),
                },

                GestureMappings =
                { 
                    new GestureMapping(new GestureJoystickProfi3RightTwoButtonsPressed().GestureId, new InputCommandPeripherieRoverTempomat().CommandId)
                }
            };
            return joystickMapping;
        }

        /// <summary>
        /// Drives the camera with every control; the gesture is still mapped to the rover tempomat
        /// command.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherie(bool autoTempomat)
        {
            var joystickMapping = new JoystickMapping()
            {
                AxisMappings =
                {
                    new AxisMapping(0, new InputCommandPeripherieCameraMoveX().CommandId),
                    new AxisMapping(1, new InputCommandPeripherieCameraMoveY().CommandId),
                    new AxisMapping(2, new InputCommandPeripherieCameraFocus().CommandId),
                    new AxisMapping(3, new InputCommandPeripherieCameraZoomProfi3().CommandId),
                    new AxisMapping(4, new InputCommandPeripherieCameraLichtRelativ().CommandId),
                    new AxisMapping(5, new InputCommandPeripherieCameraZoom().CommandId),
                },

                ButtonMappings =
                {
                    new ButtonMapping(0, new InputCommandPeripherieCameraAusrichten().CommandId),
                    new ButtonMapping(1, new InputCommandPeripherieCameraSchwenken().CommandId),
                    new ButtonMapping(2, new InputCommandPeripherieCameraMuffeAbfahren().CommandId)
                },

                GestureMappings =
                { 
                    new GestureMapping(new GestureJoystickProfi3RightTwoButtonsPressed().GestureId, new InputCommandPeripherieRoverTempomat().CommandId)
                }
            };
            return joystickMapping;
        }


        /// <summary>
        /// Shares its axis layout with GetDefaultMappingPeripherie and differs in the buttons:
        /// button 0 toggles the CamFlex hold mode, and buttons 1 and 2 move the rover left and
        /// right.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherieCamFlex(bool autoTempomat)
        {
            var joystickMapping = new JoystickMapping()
            {
                AxisMappings =
                {
                    new AxisMapping(0, new InputCommandPeripherieCameraMoveX().CommandId),
                    new AxisMapping(1, new InputCommandPeripherieCameraMoveY().CommandId),
                    new AxisMapping(2, new InputCommandPeripherieCameraFocus().CommandId),
                    new AxisMapping(3, new InputCommandPeripherieCameraZoomProfi3().CommandId),
                    new AxisMapping(4, new InputCommandPeripherieCameraLichtRelativ().CommandId),
                    new AxisMapping(5, new InputCommandPeripherieCameraZoom().CommandId),
                },
                
                ButtonMappings =
                {
                    new ButtonMapping(0, new InputCommandPeripherieCamFlexHaltebetriebToggle().CommandId),
                    new ButtonMapping(1, new InputCommandPeripherieRoverMoveLeft().CommandId, new InputCommandPeripherieRoverMoveXStop().CommandId),
                    new ButtonMapping(2, new InputCommandPeripherieRoverMoveRight().CommandId, new InputCommandPeripherieRoverMoveXStop().CommandId)
                },

                GestureMappings =
                { 
                    new GestureMapping(new GestureJoystickProfi3RightTwoButtonsPressed().GestureId, new InputCommandPeripherieRoverTempomat().CommandId)
                }
            };
            return joystickMapping;
        }



        /// <summary>
        /// Builds the mapping by successive Add calls instead of an initializer so that axis 3 can
        /// be chosen at run time. Being virtual, it is the one that a subclass can replace for the
        /// Fahrwagen case of SetJoystickMappingPeripherie.
        /// </summary>
        public virtual JoystickMapping GetDefaultMappingPeripherieFahrwagen(bool autoTempomat)
        {
            var joystickMapping = new JoystickMapping();

            joystickMapping.AxisMappings.Add(new AxisMapping(0, new InputCommandPeripherieCameraMoveX().CommandId));
            joystickMapping.AxisMappings.Add(new AxisMapping(1, new InputCommandPeripherieCameraMoveY().CommandId));
            joystickMapping.AxisMappings.Add(new AxisMapping(2, new InputCommandPeripherieCameraFocus().CommandId));

            // With autoTempomat true, axis 3 drives the rover Y move through the auto-tempomat
            // variant; otherwise it uses the plain rover Y move command.
            if (autoTempomat)
            {
                joystickMapping.AxisMappings.Add(new AxisMapping(3, new InputCommandPeripherieRoverMoveYAutoTempomat().CommandId));
            }
            else
            {
                joystickMapping.AxisMappings.Add(new AxisMapping(3, new InputCommandPeripherieRoverMoveY().CommandId));
            }

            joystickMapping.AxisMappings.Add(new AxisMapping(4, new InputCommandPeripherieCameraLichtRelativ().CommandId));
            joystickMapping.AxisMappings.Add(new AxisMapping(5, new InputCommandPeripherieCameraZoom().CommandId));

            joystickMapping.ButtonMappings.Add(new ButtonMapping(0, new InputCommandPeripherieCameraAusrichten().CommandId));
            joystickMapping.ButtonMappings.Add(new ButtonMapping(1, new InputCommandPeripherieRoverMoveLeft().CommandId, new InputCommandPeripherieRoverMoveXStop().CommandId));
            joystickMapping.ButtonMappings.Add(new ButtonMapping(2, new InputCommandPeripherieRoverMoveRight().CommandId, new InputCommandPeripherieRoverMoveXStop().CommandId));

            joystickMapping.GestureMappings.Add(new GestureMapping(new GestureJoystickProfi3RightTwoButtonsPressed().GestureId, new InputCommandPeripherieRoverTempomat().CommandId));

            return joystickMapping;
        }

        /// <summary>
        /// Without a Peripherie the current mapping stays as it is. The checks run in order, so a
        /// present FahrwagenRenveno takes priority over any camera type.
        /// </summary>
        public void SetJoystickMappingPeripherie(bool autoTempomat)
        {
            if (Peripherie == null)
                return;

            if (Peripherie.FahrwagenRenveno != null)
            {
                SetMapping(GetDefaultMappingPeripherieFahrwagen(autoTempomat));
            }
            else if (Peripherie.KameraRenveno is KameraRenvenoCamFlex)
            {
                SetMapping(GetDefaultMappingPeripherieCamFlex(autoTempomat));
            }
            else if (Peripherie.KameraRenveno is KameraRenvenoCamFlexHD)
            {
                SetMapping(GetDefaultMappingPeripherieCamFlex(autoTempomat));
            }
            else
            {
                SetMapping(GetDefaultMappingPeripherie(autoTempomat));
            }
        }

        public JoystickMapping GetDefaultMappingCompactPlusCamFlex()
        {
            return null;
        }

        public JoystickMapping GetDefaultMappingCompactPlusLasermessung()
        {
            return null;
        }

        public JoystickMapping GetDefaultMappingCompactPlus()
        {
            return null;
        }

        #endregion

        /// <summary>
        /// ProductId and VendorId are the two numbers the base class can use to pick out this
        /// device model.
        /// </summary>
        protected override int ProductId
        {
            get { return 0xFFFF; }
        }

        protected override int VendorId
        {
            get { return 0x483; }
        }
    }
}

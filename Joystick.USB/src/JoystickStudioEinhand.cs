/*
 * One-hand joystick with seven axes and two buttons that decodes raw USB report bytes into signed
 * axis values and button bits. It offers three default mappings that share the same axis
 * assignments and differ only in what the two buttons trigger. SetJoystickMappingPeripherie picks
 * one of the three from the connected peripherie, and the constructor installs the default mapping
 * with tempomat off. The Axis and Button objects carry indices 0 to 6 and 0 to 1, which are the
 * same indices the mappings refer to.
 */
using System; 
using System.Collections.Generic; 
using PeripherieBus.Contract; 
using InputCommands; 
using Joystick.Contract; 
using Joystick.Contract.Mapping; 

namespace Joystick.USB 
{ 
    public class JoystickStudioEinhand : JoystickBase, IJoystickMapped 
    { 
        private readonly Axis _axisX; 
        private readonly Axis _axisY; 
        private readonly Axis _wheel1; 
        private readonly Axis _wheel2; 
        private readonly Axis _wheel3; 
        private readonly Axis _wheel4; 
        private readonly Axis _wheel5; 
        private readonly Button _button1; 
        private readonly Button _button2; 

        protected override int ProductId { get { return 65531; } }
        protected override int VendorId { get { return 1155; } } 
        /// <summary>
        /// Axes are yielded in index order 0 to 6 and buttons in order 0 to 1, matching the indices
        /// passed to their constructors.
        /// </summary>
        public override IEnumerable<IAxis> Axes { get { yield return _axisX; yield return _axisY; yield return _wheel1; yield return _wheel2; yield return _wheel3; yield return _wheel4; yield return _wheel5; } } 
        public override IEnumerable<IButton> Buttons { get { yield return _button1; yield return _button2; } } 


        public JoystickStudioEinhand(IMakro makro) 
            : base(makro) 
        { 
            _axisX = new Axis(0); 
            _axisY = new Axis(1); 
            _wheel1 = new Axis(2); 
            _wheel2 = new Axis(3); 
            _wheel3 = new Axis(4); 
            _wheel4 = new Axis(5); 
            _wheel5 = new Axis(6); 
            _button1 = new Button(0); 
            _button2 = new Button(1); 
            SetMapping(GetDefaultMappingPeripherie(false)); 
        } 

        /// <summary>
        /// The base class fills the lists first, and the decoded values are appended after whatever
        /// it added.
        /// </summary>
        protected override void GetAxisButtonValues(JoystickUsbReport report, out IList<int> axisValues, out IList<bool> buttonValues)
        { 
            base.GetAxisButtonValues(report, out axisValues, out buttonValues); 

            // A report of six bytes or fewer adds nothing beyond the base values.
            if (report.Data.Length > 6)//Prüfen ob joystick eine anfrage zurückgeschickt hat. 
            { 
                // Each byte is reinterpreted as sbyte, so raw 0xFF becomes -1 and values span -128
                // to 127. Bytes are read in the order 0, 1, 3, 2, 5, 4, so list order is not byte
                // order: the third value comes from byte 3 and the fourth from byte 2.
                var jx = (sbyte)report.Data[0]; 
                axisValues.Add(jx); 
                var jy = (sbyte)report.Data[1]; 
                axisValues.Add(jy); 
                var jz = (sbyte)report.Data[3]; 
                axisValues.Add(jz); 
                var jxr = (sbyte)report.Data[2]; 
                axisValues.Add(jxr); 
                var jyr = (sbyte)report.Data[5]; 
                axisValues.Add(jyr); 
                // Integer division truncates toward zero, which limits this axis to -6 to 6. For
                // example, raw 0xC4 is -60 and becomes -3, 39 becomes 1 and 19 becomes 0.
                var rund10 = (sbyte)report.Data[4] / 20; 
                axisValues.Add(rund10); 

                // Byte 6 holds the buttons: bit 0 is the first button and bit 1 the second.
                var knopf1An = (report.Data[6] & 0x01) == 0x01; 
                buttonValues.Add(knopf1An); 

                var knopf2An = (report.Data[6] & 0x02) == 0x02; 
                buttonValues.Add(knopf2An);

                // Byte 7 is optional. An exactly seven-byte report yields six axis values even
                // though seven axes are declared, and the seventh value is appended only when byte
                // 7 exists.
                if (report.Data.Length > 7)//Prüfen ob joystick eine anfrage zurückgeschickt hat. 
                {
                    int rund5 = (sbyte)report.Data[7]; 
                    axisValues.Add(rund5); 
                }
            } 
        } 


        /// <summary>
        /// Returns the same mapping as the default peripherie mapping with tempomat off.
        /// </summary>
        public JoystickMapping GetDefaultMappingZalvoDor()
        {
            return GetDefaultMappingPeripherie(false);
        } 

        /// <summary>
        /// Axes 0 and 1 move the camera in X and Y and axis 2 focuses. Axis 3 drives rover Y and
        /// axis 4 rover X, so these two are crossed relative to their index order. Axis 5 repeats
        /// the light command and axis 6 zooms. Button 0 aligns the camera and button 1 pans it.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherie(bool autoTempomat) 
        { 
            return new JoystickMapping 
            { 
                AxisMappings = 
                { 
                    new AxisMapping(0, new InputCommandPeripherieCameraMoveX().CommandId), 
                    new AxisMapping(1, new InputCommandPeripherieCameraMoveY().CommandId), 
                    new AxisMapping(2, new InputCommandPeripherieCameraFocus().CommandId), 
                    new AxisMapping(3, new InputCommandPeripherieRoverMoveY().CommandId), 
                    new AxisMapping(4, new InputCommandPeripherieRoverMoveX().CommandId), 
                    new AxisMapping(5, new InputCommandPeripherieCameraLichtRepeat().CommandId), 
                    new AxisMapping(6, new InputCommandPeripherieCameraZoom().CommandId), 
                }, 
                ButtonMappings = 
                        { 
                            new ButtonMapping(0, new InputCommandPeripherieCameraAusrichten().CommandId, Guid.Empty), 
                            new ButtonMapping(1, new InputCommandPeripherieCameraSchwenken().CommandId, Guid.Empty), 
                        } 
            }; 
        } 

        /// <summary>
        /// Same axes as the default mapping; only button 0 changes, toggling CamFlex Haltebetrieb
        /// instead of aligning.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherieCamFlex(bool autoTempomat) 
        { 
            return new JoystickMapping 
            { 
                AxisMappings = 
                { 
                    new AxisMapping(0, new InputCommandPeripherieCameraMoveX().CommandId), 
                    new AxisMapping(1, new InputCommandPeripherieCameraMoveY().CommandId), 
                    new AxisMapping(2, new InputCommandPeripherieCameraFocus().CommandId), 
                    new AxisMapping(3, new InputCommandPeripherieRoverMoveY().CommandId), 
                    new AxisMapping(4, new InputCommandPeripherieRoverMoveX().CommandId), 
                    new AxisMapping(5, new InputCommandPeripherieCameraLichtRepeat().CommandId), 
                    new AxisMapping(6, new InputCommandPeripherieCameraZoom().CommandId), 
                }, 
                ButtonMappings = 
                        { 
                            new ButtonMapping(0, new InputCommandPeripherieCamFlexHaltebetriebToggle().CommandId, Guid.Empty), 
                            new ButtonMapping(1, new InputCommandPeripherieCameraSchwenken().CommandId, Guid.Empty), 
                        } 
            }; 
        } 

        /// <summary>
        /// Same axes as the default mapping; only button 1 changes, toggling the rover tempomat
        /// instead of panning.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherieFahrwagen(bool autoTempomat) 
        { 
            return new JoystickMapping 
            { 
                AxisMappings = 
                { 
                    new AxisMapping(0, new InputCommandPeripherieCameraMoveX().CommandId), 
                    new AxisMapping(1, new InputCommandPeripherieCameraMoveY().CommandId), 
                    new AxisMapping(2, new InputCommandPeripherieCameraFocus().CommandId), 
                    new AxisMapping(3, new InputCommandPeripherieRoverMoveY().CommandId), 
                    new AxisMapping(4, new InputCommandPeripherieRoverMoveX().CommandId), 
                    new AxisMapping(5, new InputCommandPeripherieCameraLichtRepeat().CommandId), 
                    new AxisMapping(6, new InputCommandPeripherieCameraZoom().CommandId), 
                }, 
                ButtonMappings = 
                        { 
                            new ButtonMapping(0, new InputCommandPeripherieCameraAusrichten().CommandId, Guid.Empty), 
                            new ButtonMapping(1, new InputCommandPeripherieRoverTempomat().CommandId, Guid.Empty), 
                        } 
            }; 
        } 

        /// <summary>
        /// Fahrwagen is checked before CamFlex, so a Fahrwagen takes priority when both are
        /// present. A null Peripherie uses the default mapping.
        /// </summary>
        public void SetJoystickMappingPeripherie(bool autoTempomat) 
        { 
            if (Peripherie != null && Peripherie.FahrwagenRenveno != null) 
            { 
                SetMapping(GetDefaultMappingPeripherieFahrwagen(autoTempomat)); 
                return; 
            } 
            if (Peripherie != null && Peripherie.KameraRenveno is KameraRenvenoCamFlex) 
            { 
                SetMapping(GetDefaultMappingPeripherieCamFlex(autoTempomat)); 
                return; 
            } 
            SetMapping(GetDefaultMappingPeripherie(autoTempomat)); 
        } 
    } 
} 

/*
 * Turns 29-byte HID input reports with report number 2 from a USB joystick into six axis values,
 * and passes battery and board identification data on to the shared peripheral object. Each axis
 * gets a dead zone and, for some axes, a scale factor. A latch driven by one axis holds the other
 * axes at zero across reports while it is set. The first full report triggers a 13-byte control
 * output report, built by GetMessage. A change of the board software ID rebuilds the
 * axis-to-command mapping, picked by SetJoystickMappingPeripherie from the peripherals present.
 */
using HidLibrary;
using InputCommands;
using Joystick.Contract;
using Joystick.Contract.Mapping;
using PeripherieBus.Contract;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management;
using System.Text;

namespace Joystick.USB
{
    /// <summary>
    /// Report decoding and mapping share state: GetAxisButtonValues calls
    /// SetJoystickMappingPeripherie, which clears and refills the Command of the six axes built in
    /// the constructor.
    /// </summary>
    public class JoystickEasyHD_2023 : JoystickBase, IJoystickMapped
    {
        /// <summary>
        /// Six axes with indices 0 to 5, listed in this order by Axes.
        /// </summary>
        private readonly IAxis _axisX;
        private readonly IAxis _axisY;
        private readonly IAxis _axisZ;
        private readonly IAxis _axisA;
        private readonly IAxis _axisB;
        private readonly IAxis _axisC;

        /// <summary>
        /// Set on each full report: JoystickX takes the scaled R2 axis, JoystickY the scaled axis
        /// from bytes 6-7, JoystickZ the offset reading from bytes 2-3, not the X, Y and Z axis
        /// values.
        /// </summary>
        public Int16 JoystickX { get; private set; }

        public Int16 JoystickY { get; private set; }

        public Int16 JoystickZ { get; private set; }

        /// <summary>
        /// Latched true when the offset reading from bytes 2-3 drops to 10 or below, and cleared
        /// only once it climbs back to 350 or more; while true, axes 0 to 4 report 0.
        /// </summary>
        bool _isAusrichten = false;
        /// <summary>
        /// Set at an offset reading of 680 or more and cleared at 350 or less, the mirror of the
        /// _isAusrichten hysteresis.
        /// </summary>
        bool _isEntlasten = false;

        /// <summary>
        /// Overwritten on every full report, from bytes 19-20 and 25-28 of the report.
        /// </summary>
        private ushort _softwareRevSteuer;
        private uint _seriennummerSteuer;

        /// <summary>
        /// Set by the first full report so the startup control report goes out just once.
        /// </summary>
        bool _isInitialized = false;

        bool _tabletLaden;

        /// <summary>
        /// Bit 0 of the control byte that GetMessage builds; setting it sends nothing, the new
        /// value reaches the device only with the next WriteUSBReport or WriteIds.
        /// </summary>
        public bool TabletLaden
        {
            get
            {
                return _tabletLaden;
            }
            set
            {
                if (_tabletLaden != value)
                {
                    _tabletLaden = value;
                }
            }
        }

        bool _strom48V;

        /// <summary>
        /// Set to true on the first full report, together with TabletLaden.
        /// </summary>
        public bool Strom48V
        {
            get
            {
                return _strom48V;
            }
            set
            {
                if (_strom48V != value)
                {
                    _strom48V = value;
                }
            }
        }

        /// <summary>
        /// The single entry for this board in Peripherie.PlatinenSoftwareNummern; it is reused and
        /// re-added on each report, not recreated.
        /// </summary>
        private PlatinenSoftwareNummer _platinenSoftwareNummerSteuer;

        /// <summary>
        /// Lazily yields the six axes in index order 0 to 5, which SetJoystickMappingPeripherie
        /// walks to clear old commands.
        /// </summary>
        public override IEnumerable<IAxis> Axes
        {
            get
            {
                yield return _axisX;
                yield return _axisY;
                yield return _axisZ;
                yield return _axisA;
                yield return _axisB;
                yield return _axisC;
            }
        }

        /// <summary>
        /// Replaced with the decoded list after each report numbered 2; it is an empty list when
        /// that report's length is not 29.
        /// </summary>
        public IList<int> AxisValues { get; set; }

        

        /// <summary>
        /// Creates the axes before SetMapping so the default mapping has axes to bind to; a null
        /// peripherie is allowed, since every use checks Peripherie for null.
        /// </summary>
        public JoystickEasyHD_2023(IMakro makro, IPeripherie peripherie)
            : base(makro)
        {
            Peripherie = peripherie;
            _axisX = new Axis(0);
            _axisY = new Axis(1);
            _axisZ = new Axis(2);
            _axisA = new Axis(3);
            _axisB = new Axis(4);
            _axisC = new Axis(5);
            SetMapping(GetDefaultMappingPeripherie(true));
        }

        /// <summary>
        /// USB product and vendor IDs this class hands to the base class.
        /// </summary>
        protected override int ProductId { get { return 0xFFCB; } }
        protected override int VendorId { get { return 0x0483; } }

        /// <summary>
        /// -1 means not read yet; both values are captured from the first full report and never
        /// updated afterwards.
        /// </summary>
        int _produktIDProfi4 = -1;
        int _revisionID = -1;


        /// <summary>
        /// Auswerten des HID Reports
        /// </summary>
        /// <param name="report"></param>
        /// <param name="axisValues"></param>
        /// <param name="buttonValues"></param>
        protected override void GetAxisButtonValues(JoystickUsbReport report, out IList<int> axisValues, out IList<bool> buttonValues)
        {
            // New lists on every call, so callers never see values from an earlier report;
            // buttonValues always stays empty here.
            axisValues = new List<int>();
            buttonValues = new List<bool>();

            if (report != null)
            {
                byte[] buffer = report.Data;
                // Reports with any other number leave the out lists empty and do not touch
                // AxisValues.
                if (report.ReportNr == 0x02)
                {
                    // Shorter or longer reports skip all decoding, because the parser reads fixed
                    // offsets up to buffer[28].
                    if (buffer.Length == 29)
                    {
                        Int16 z = 0;

                        // BitConverter reads in the machine's byte order, which is little-endian
                        // on usual Windows machines.
                        z = BitConverter.ToInt16(new byte[] { buffer[2], buffer[3] }, 0);
                        // Shifts the signed reading by 350: a raw -345 becomes 5, which sets the
                        // latch below; a later raw 0 becomes 350, which clears it.
                        z += 350;

                        if (z <= 10)
                        {
                            _isAusrichten = true;
                        }
                        else if (_isAusrichten && z >= 350)
                        {
                            _isAusrichten = false;
                        }

                        if (z >= 680)
                        {
                            _isEntlasten = true;
                        }
                        else if (_isEntlasten && z <= 350)
                        {
                            _isEntlasten = false;
                        }

                        Int16 valueX = 0;
                        // X and Y use a dead zone of 50, with no scaling: raw 120 gives 70, raw
                        // -200 gives -150, and anything from -50 to 50 gives 0.
                        double threshold = 50.0;
                        double den = (350.0 - threshold) / 100.0;

                        valueX = BitConverter.ToInt16(new byte[] { buffer[0], buffer[1] }, 0);

                        if (valueX < -threshold)
                        {
                            valueX += (short)threshold;
                        }
                        else if (valueX > threshold)
                        {
                            valueX -= (short)threshold;
                        }
                        else
                        {
                            valueX = 0;
                        }

                        // While the latch is set, the axis still takes a list slot with value 0,
                        // so every axis keeps its index.
                        if (_isAusrichten)
                        {
                            axisValues.Add(0);
                        }
                        else
                        {
                            axisValues.Add(valueX);
                        }

                        Int16 valueY = 0;

                        valueY = BitConverter.ToInt16(new byte[] { buffer[4], buffer[5] }, 0);
                        threshold = 50.0;
                        den = (350.0 - threshold) / 100.0;

                        if (valueY < -threshold)
                        {
                            valueY += (short)threshold;
                        }
                        else if (valueY > threshold)
                        {
                            valueY -= (short)threshold;
                        }
                        else
                        {
                            valueY = 0;
                        }

                        if (_isAusrichten)
                        {
                            axisValues.Add(0);
                        }
                        else
                        {
                            axisValues.Add(valueY);
                        }

                        Int16 valueZ = 0;

                        valueZ = BitConverter.ToInt16(new byte[] { buffer[6], buffer[7] }, 0);

                        // valueZ is zeroed as well, so JoystickY also reads 0 while the latch is
                        // set.
                        if (_isAusrichten)
                        {
                            valueZ = 0;
                            axisValues.Add(0);
                        }
                        else
                        {
                            // Dead zone of 25, then division by (350-25)/100 = 3.25: raw 350
                            // becomes 325 and then 100, so a full deflection lands near ±100; the
                            // cast to Int16 truncates fractions.
                            threshold = 25.0;
                            den = (350.0 - threshold) / 100.0;

                            if (valueZ < -threshold)
                            {
                                valueZ += (short)threshold;
                            }
                            else if (valueZ > threshold)
                            {
                                valueZ -= (short)threshold;
                            }
                            else
                            {
                                valueZ = 0;
                            }

                            valueZ = (Int16)(valueZ / den);
                            
                            axisValues.Add(valueZ);
                        }

                        Int16 valueR1 = 0;

                        valueR1 = BitConverter.ToInt16(new byte[] { buffer[8], buffer[9] }, 0);

                        if (_isAusrichten)
                        {
                            axisValues.Add(0);
                        }
                        else
                        {
                            // R1 only zeroes readings below 150 in magnitude, with no subtraction,
                            // then divides by (350-150)/100 = 2: raw 149 gives 0, raw 200 gives
                            // 100, raw 350 gives 175.
                            threshold = 150.0;
                            den = (350.0 - threshold) / 100.0;

                            if (Math.Abs(valueR1) < threshold)
                            {
                                valueR1 = 0;
                            }

                            valueR1 = (Int16)(valueR1 / den);
                            
                            axisValues.Add(valueR1);
                        }

                        Int16 valueR2 = 0;

                        valueR2 = BitConverter.ToInt16(new byte[] { buffer[10], buffer[11] }, 0);

                        if (_isAusrichten)
                        {
                            valueR2 = 0;
                            axisValues.Add(0);
                        }
                        else
                        {
                            // Same dead zone and 3.25 divisor as the axis from bytes 6-7.
                            threshold = 25.0;
                            den = (350.0 - threshold) / 100.0;

                            if (valueR2 < -threshold)
                            {
                                valueR2 += (short)threshold;
                            }
                            else if (valueR2 > threshold)
                            {
                                valueR2 -= (short)threshold;
                            }
                            else
                            {
                                valueR2 = 0;
                            }

                            valueR2 = (Int16)(valueR2 / den);
                            
                            axisValues.Add(valueR2);
                        }

                        JoystickX = valueR2;
                        JoystickY = valueZ;
                        JoystickZ = z;
                        // The offset reading goes into slot 5 without dead zone or scaling, and it
                        // is not zeroed by the latch, since it is the value that drives the latch.
                        axisValues.Add(z);

                        UInt16 ZF = 0;
                        // Passed as the first battery value; the first report to find no
                        // AkkuRenveno creates one and signals the battery change before the values
                        // are set.
                        ZF = BitConverter.ToUInt16(new byte[] { buffer[12], buffer[13] }, 0);
                        if (Peripherie != null) 
                        {
                            if (Peripherie.AkkuRenveno == null)
                            {
                                Peripherie.AkkuRenveno = new AkkuRenveno();
                                Peripherie.SetAkkuChangedToProfi4();
                            }

                            Peripherie.SetAkkuValuesChanged(ZF, 0, 0, 0, 0, 0);
                        }

                        // The sentinel -1 makes these one-time reads; the product ID is kept as a
                        // ushort widened to int, so it cannot collide with -1.
                        if (_produktIDProfi4 == -1)
                        {
                            UInt16 produktIDProfi4 = 0;
                            produktIDProfi4 = BitConverter.ToUInt16(new byte[] { buffer[14], buffer[15] }, 0);
                            _produktIDProfi4 = produktIDProfi4;
                        }

                        if (_revisionID == -1)
                        {
                            _revisionID = buffer[16];
                        }

                        UInt16 platinenIDSteuer = BitConverter.ToUInt16(new byte[] { buffer[17], buffer[18] }, 0);
                        _softwareRevSteuer = BitConverter.ToUInt16(new byte[] { buffer[19], buffer[20] }, 0);
                        UInt16 platinenRevSteuer = BitConverter.ToUInt16(new byte[] { buffer[21], buffer[22] }, 0);
                        UInt16 platinenRevKamera = 0;
                        platinenRevKamera = BitConverter.ToUInt16(new byte[] { buffer[23], buffer[24] }, 0);
                        _seriennummerSteuer = BitConverter.ToUInt32(new byte[] { buffer[25], buffer[26], buffer[27], buffer[28] }, 0);
                        // Runs after the ID fields are parsed; it sends the startup control report
                        // with the tablet bit set.
                        if (!_isInitialized)
                        {
                            _isInitialized = true;
                            TabletLaden = true;
                            Strom48V = true;
                            WriteUSBReport();
                        }

                        if (Peripherie != null) 
                        {
                            // The shared list is created on demand, because another device may or
                            // may not have created it already.
                            if(Peripherie.PlatinenSoftwareNummern == null)
                            {
                                Peripherie.PlatinenSoftwareNummern = new List<PlatinenSoftwareNummer>();
                            }


                            if (_platinenSoftwareNummerSteuer == null)
                            {
                                _platinenSoftwareNummerSteuer = new PlatinenSoftwareNummer();
                            }
                            else
                            {
                                // Takes out the previous entry before the update and the Add
                                // below, so this board has one entry in the shared list, placed at
                                // its end.
                                Peripherie.PlatinenSoftwareNummern.Remove(_platinenSoftwareNummerSteuer);
                            }

                            // Only a changed software ID remaps the axes, with autoTempomat false,
                            // so steady reports don't reset the mapping each time.
                            if (_platinenSoftwareNummerSteuer.SoftwareID != platinenIDSteuer)
                            {
                                _platinenSoftwareNummerSteuer.SoftwareID = platinenIDSteuer;
                                SetJoystickMappingPeripherie(false);
                            }
                                
                            _platinenSoftwareNummerSteuer.SoftwareRevision = _softwareRevSteuer;
                            _platinenSoftwareNummerSteuer.PlatinenID = platinenRevSteuer;
                            _platinenSoftwareNummerSteuer.PlatinenRevision = platinenRevKamera;
                            Peripherie.PlatinenSoftwareNummern.Add(_platinenSoftwareNummerSteuer);
                        }

                    }

                    // Inside the report-2 branch, so reports with other numbers leave the last
                    // AxisValues in place.
                    AxisValues = axisValues;
                }
            }
        }

        /// <summary>
        /// Steuerungsid schreiben
        /// </summary>
        /// <param name="steuerId"></param>
        /// <param name="steuerRev"></param>
        public void WriteIds(Int16 steuerId, Int16 steuerRev)
        {
            // Starts from the standard 13-byte message and puts both values little-endian (on
            // usual machines) into bytes 5-8, after the report ID, the control byte and bytes 2-4.
            byte[] messageData = GetMessage();
            byte[] steuerIdBytes = null;
            steuerIdBytes = BitConverter.GetBytes(steuerId);
            byte[] steuerRevBytes = null;
            steuerRevBytes = BitConverter.GetBytes(steuerRev);

            messageData[5] = steuerIdBytes[0];
            messageData[6] = steuerIdBytes[1];
            messageData[7] = steuerRevBytes[0];
            messageData[8] = steuerRevBytes[1];

            // With no open HID device, both write methods return without sending anything and
            // without reporting an error.
            if (HidDevice != null) { HidDevice.Write(messageData); }
        }

        /// <summary>
        /// Steuerdaten senden
        /// </summary>
        public void WriteUSBReport()
        {
            if (HidDevice != null) { HidDevice.Write(GetMessage()); }
        }

        /// <summary>
        /// Allgemeines Format der Steuerung zusammenstellen
        /// </summary>
        private byte[] GetMessage()
        {
            // A one-byte BitArray gives the control byte; only bit 0 is set, from TabletLaden, so
            // the byte is 0 or 1.
            byte[] messageData = new byte[1];
            messageData[0] = 0;

            BitArray bitArray = new BitArray(messageData);

            bitArray.Set(0, TabletLaden);   // Control bit 0: Tablet laden
            bitArray.CopyTo(messageData, 0);

            int platinenID = 0;

            byte[] kameraIdBytes = null;
            // Bytes 3-4 always carry a 16-bit zero here.
            kameraIdBytes = BitConverter.GetBytes((Int16)platinenID);

            // Byte 0 is report ID 0x02; bytes 5-12 are zero unless WriteIds fills 5-8.
            return new byte[] { 0x02, messageData[0], 0x00, kameraIdBytes[0], kameraIdBytes[1], 0, 0, 0, 0, 0, 0, 0, 0 };
        }

        /// <summary>
        /// Mapping for the ZalvoDor commands; SetJoystickMappingPeripherie never selects it.
        /// </summary>
        public JoystickMapping GetDefaultMappingZalvoDor()
        {
            return new JoystickMapping
            {
                AxisMappings = {
                    new AxisMapping(0x04, new InputCommandZalvoDorMoveX().CommandId),
                    new AxisMapping(0x02, new InputCommandZalvoDorMoveY().CommandId),
                    new AxisMapping(0x05, new InputCommandPeripherieCamFlexHaltebetriebToggle().CommandId),
                    new AxisMapping(0x03, new InputCommandZalvoDorMoveResize().CommandId),
                    new AxisMapping(0x06, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId),
                    new AxisMapping(0x08, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(0x09, new InputCommandTabletFotoButton().CommandId),
                }
            };
        }

        /// <summary>
        /// Codes 0x06, 0x07 and 0x08 all go to the same InputCommandVorschubEinheit command; 0x0C
        /// goes to its stepless variant.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherie(bool autoTempomat)
        {
            return new JoystickMapping
            {
                AxisMappings = {
                    new AxisMapping(0x04, new InputCommandPeripherieCameraMoveXExponential().CommandId),
                    new AxisMapping(0x02, new InputCommandPeripherieCameraMoveYExponential().CommandId),
                    new AxisMapping(0x05, new InputCommandPeripherieCameraMakroAusrichten().CommandId),
                    new AxisMapping(0x03, new InputCommandPeripherieCameraFocusProfi4().CommandId),
                    new AxisMapping(0x06, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(0x07, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(0x08, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(0x09, new InputCommandTabletFotoButton().CommandId),
                    new AxisMapping(0x0A, new InputCommandPeripherieCameraZoomProfi4().CommandId),
                    new AxisMapping(0x0B, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId),
                    new AxisMapping(0x0C, new InputCommandVorschubEinheitStufenlos().CommandId),
                }
            };
        }

        /// <summary>
        /// Same as GetDefaultMappingPeripherie apart from code 0x05, which toggles the CamFlex
        /// holding mode, and code 0x03, which uses the plain focus command.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherieCamFlex(bool autoTempomat)
        {
            return new JoystickMapping
            {
                AxisMappings = {
                    new AxisMapping(0x04, new InputCommandPeripherieCameraMoveXExponential().CommandId),
                    new AxisMapping(0x02, new InputCommandPeripherieCameraMoveYExponential().CommandId),
                    new AxisMapping(0x05, new InputCommandPeripherieCamFlexHaltebetriebToggle().CommandId),
                    new AxisMapping(0x03, new InputCommandPeripherieCameraFocus().CommandId),
                    new AxisMapping(0x06, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(0x07, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(0x08, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(0x09, new InputCommandTabletFotoButton().CommandId),
                    new AxisMapping(0x0A, new InputCommandPeripherieCameraZoomProfi4().CommandId),
                    new AxisMapping(0x0B, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId),
                    new AxisMapping(0x0C, new InputCommandVorschubEinheitStufenlos().CommandId),
                }
            };
        }

        /// <summary>
        /// Built with Add calls so autoTempomat can choose the commands for 0x06 and 0x0C; the
        /// method is virtual, so subclasses can override it.
        /// </summary>
        public virtual JoystickMapping GetDefaultMappingPeripherieFahrwagen(bool autoTempomat)
        {
            var mapping = new JoystickMapping();
            mapping.AxisMappings.Add(new AxisMapping(0x04, new InputCommandPeripherieCameraMoveX().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(0x02, new InputCommandPeripherieCameraMoveY().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(0x05, new InputCommandPeripherieCameraAusrichten().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(0x03, new InputCommandPeripherieCameraFocusProfi4().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(0x08, new InputCommandPeripherieCameraLichtRelativProfi4Alt().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(0x07, new InputCommandPeripherieRoverMoveXProfi4().CommandId));
            // true maps 0x06 and 0x0C to the auto-cruise variants; false maps 0x06 to the Profi4
            // command and 0x0C to the digital Profi4 command.
            if (autoTempomat)
            {
                mapping.AxisMappings.Add(new AxisMapping(0x06, new InputCommandPeripherieRoverMoveYProfi4AutoTempomat().CommandId));
                mapping.AxisMappings.Add(new AxisMapping(0x0C, new InputCommandPeripherieRoverMoveYAutoTempomat(true).CommandId));
            }
            else
            {
                mapping.AxisMappings.Add(new AxisMapping(0x06, new InputCommandPeripherieRoverMoveYProfi4().CommandId));
                mapping.AxisMappings.Add(new AxisMapping(0x0C, new InputCommandPeripherieRoverMoveYDigitalProfi4().CommandId));
            }
            mapping.AxisMappings.Add(new AxisMapping(0x09, new InputCommandTabletFotoButton().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(0x0A, new InputCommandPeripherieCameraZoomProfi4().CommandId));
            mapping.AxisMappings.Add(new AxisMapping(0x0B, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId));
            return mapping;
        }

        public void SetJoystickMappingPeripherie(bool autoTempomat)
        {
            // Clears every axis command first, so an axis left out of the new mapping keeps no
            // command from the old one.
            foreach (var axis in Axes)
            {
                axis.Command = null;
            }

            // A present FahrwagenRenveno wins over any camera type, and CamFlex and CamFlexHD
            // share one mapping; a null Peripherie falls back to the default mapping.
            if (Peripherie != null && Peripherie.FahrwagenRenveno != null)
            {
                SetMapping(GetDefaultMappingPeripherieFahrwagen(autoTempomat));
            }
            else if (Peripherie != null && Peripherie.KameraRenveno is KameraRenvenoCamFlex)
            {
                SetMapping(GetDefaultMappingPeripherieCamFlex(autoTempomat));
            }
            else if (Peripherie != null && Peripherie.KameraRenveno is KameraRenvenoCamFlexHD)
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
            // This method and the two after it always return null.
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
    }
}

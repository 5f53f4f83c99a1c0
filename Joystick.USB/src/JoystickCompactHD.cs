/*
 * Turns input reports from a compact handheld controller into axis values for JoystickBase, and
 * sends a small output report back. GetAxisButtonValues decodes report 2 from a fixed byte layout.
 * It applies dead zones to the stick channels and keeps two latched states derived from a power
 * reading; the alignment state zeroes the first five axis values. Battery and temperature readings
 * go to Peripherie, and product id, revision and serial numbers are stored. The first decoded
 * report sets TabletLaden and Strom48V and writes the report built by GetMessage. The mapping
 * methods build tables from axis index to command id, and SetJoystickMappingPeripherie picks one
 * according to the attached peripheral.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using HidLibrary;
using Joystick.Contract;
using Joystick.Contract.Mapping;
using PeripherieBus.Contract;
using InputCommands;
namespace Joystick.USB
{
	public  class JoystickCompactHD : JoystickBase, IJoystickMapped
	{
		/// <summary>
		/// Latched when the shifted power value drops to 10 or below, and cleared only once it is
		/// back at 350 or above. While it is set, the first five axis values are reported as 0.
		/// </summary>
		private bool _isAusrichten;
		/// <summary>
		/// Latched at a shifted power value of 680 or above, and cleared only at 350 or below.
		/// </summary>
		private bool _isEntlasten;
		/// <summary>
		/// Sent as bit 1 of the flag byte in GetMessage.
		/// </summary>
		private bool _strom48V = false;
		private uint _seriennummerSteuer;
		private uint _seriennummerPower;
		/// <summary>
		/// Makes the initial flag setup and output write happen only once per instance, on the
		/// first decoded report 2.
		/// </summary>
		private bool _isInitialized = false;
		/// <summary>
		/// Sent as bit 0 of the flag byte in GetMessage.
		/// </summary>
		private bool _tabletLaden;
		/// <summary>
		/// The constructor gives these axes indices 0 to 12 in declaration order. Axes yields them
		/// in the same order, and AxisMapping indices refer to these numbers.
		/// </summary>
		private readonly IAxis _axisX;
		private readonly IAxis _axisY;
		private readonly IAxis _axisZ;
		private readonly IAxis _axisA;
		private readonly IAxis _axisB;
		private readonly IAxis _axisC;
		private readonly IAxis _axis_Links_Oben;//item 6
		private readonly IAxis _axis_Links_Unten;//item 7
		private readonly IAxis _axis_Rechts_Oben;//8
		private readonly IAxis _axis_Rechts_Unten;//9
		private readonly IAxis _drehRadLinks;//10
		private readonly IAxis _drehRadRechts;//11
		private readonly IAxis _joystickAnalogObenLinks;//12
		public uint SeriennummerSteuer { get { return this._seriennummerSteuer; } }
		/// <summary>
		/// -1 means not read yet; the first report 2 fills it in, and later reports do not
		/// overwrite it.
		/// </summary>
		private int _produktIDCompactHD = -1;
        /// <summary>
        /// Same rule as the product id: -1 until byte 25 of the first report 2 is stored.
        /// </summary>
        private int _revisionID = -1;
	
		/// <summary>
		/// Setting the flag sends nothing by itself; the value only reaches the device when
		/// WriteUSBReport builds a new message.
		/// </summary>
		public bool TabletLaden
	    {
	        get { return _tabletLaden; }
	        set
	        {
	            if (_tabletLaden != value)
	            {
	                _tabletLaden = value;
	            }
	        }
	    }
		
		//Contains list of valid axes for this device. It can also accomodate for velocity curve for each axis
		//(velocity curve is a curve between -100% to 100% valid depends on device manufacturer's interpretation)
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
				yield return _axis_Links_Oben;
				yield return _axis_Links_Unten;
				yield return _axis_Rechts_Oben;
				yield return _axis_Rechts_Unten;
				yield return _drehRadLinks;
				yield return _drehRadRechts;
				yield return _joystickAnalogObenLinks;
			}
		}

		public override IEnumerable<IButton> Buttons
		{
			get
			{
				yield return null;
			}
		}

		public override IEnumerable<IGesture> Gestures
		{
			get
			{
				yield return null;
			}
		}

		/// <summary>
		/// Refreshed from bytes 42 to 45 of every decoded report 2.
		/// </summary>
		public uint SeriennummerPower
		{
			get { return this._seriennummerPower; }
			private set { this._seriennummerPower = value; }
		}

		/// <summary>
		/// Like TabletLaden, this only changes the next message built by GetMessage.
		/// </summary>
		public bool Strom48V
		{
			get { return this._strom48V; }

			set
			{
				if (_strom48V != value)
				{
					_strom48V = value;
				}
			}
		}

		protected override int ProductId => 65499;

		protected override int VendorId => 1155;

		/// <summary>
		/// Creates axes 0 to 12 and then applies the Peripherie table with autoTempomat true. That
		/// table references axes 2 to 12 only.
		/// </summary>
		public JoystickCompactHD(IMakro makro) : base(makro)
		{
			_axisX = new Axis(0);
			_axisY = new Axis(1);
			_axisZ = new Axis(2);
			_axisA = new Axis(3);
			_axisB = new Axis(4);
			_axisC = new Axis(5);
			_axis_Links_Oben = new Axis(6);
			_axis_Links_Unten = new Axis(7);
			_axis_Rechts_Oben = new Axis(8);
			_axis_Rechts_Unten = new Axis(9);
			_drehRadLinks = new Axis(10);
			_drehRadRechts = new Axis(11);
			_joystickAnalogObenLinks = new Axis(12);
			SetMapping (GetDefaultMappingPeripherie(true));
		}
		/// <summary>
		/// Returns -1 until a report 2 has been decoded.
		/// </summary>
		public int GetProduktId()
		{
			return _produktIDCompactHD;
		}

		public int GetRevisionID()
		{
			return _revisionID;
		}

		/// <summary>
		/// Writes the bytes unchanged, and silently does nothing while no HID device is open.
		/// </summary>
		public void WriteUSBReport(byte[] bytesToSend)
		{
			if (HidDevice != null)
			{
				HidDevice.Write(bytesToSend);
			}
		}

		/// <summary>
		/// Returns empty lists for a null report, for any report number other than 2, or for data
		/// shorter than 4 bytes. Otherwise the axis values are appended in the fixed order used by
		/// the axis indices below.
		/// </summary>
		protected override void GetAxisButtonValues(JoystickUsbReport report, out IList<int> axisValues, out IList<bool> buttonValues)
		{
			axisValues = new List<int>();
			buttonValues = new List<bool>();
			// Read Data

			if (report != null)
			{
				var data = report.Data;
				if (report.ReportNr == 2 && data.Length >= 4)
				{
					var rawPower = (Int16)0;
			
					// The power channel is a signed 16-bit value from bytes 2 and 3, shifted by
					// 350. A raw reading of 0 becomes 350, and -345 becomes 5, which latches
					// alignment.
					rawPower = BitConverter.ToInt16(new[] { data[2], data[3] }, 0);
					rawPower += 350;

					//Ausrichten hat höchste Priorität
					// Live-Case / Hysterese oben:310 unten:350 (37..........350................663)
					if (rawPower <= 10)
					{
						// Between 10 and 350 the previous state is kept. A value of 200 after a
						// drop to 5 therefore stays in alignment mode.
						_isAusrichten = true;
					}
					else if (_isAusrichten && rawPower >= 350)
					{
						_isAusrichten = false;
					}

					//Entlasten hat mittlere Priorität
					// Live-Case / Hysterese oben:691 unten:350 (378...........691................1003)
					if (rawPower >= 680)
					{
						// Between 350 and 680 the previous state is kept, so 500 after reaching
						// 700 still counts as relieving.
						_isEntlasten = true;
					}
					else if (_isEntlasten && rawPower <= 350)
					{
						_isEntlasten = false;
					}

					//Lenkung
					var raw = (Int16) 0;
					double hysterese = 50d; 
					double divident = (350d - hysterese)/100d; 
					// Steering comes from bytes 0 and 1. Values within ±50 become 0, and larger
					// ones are moved 50 toward zero, so 120 becomes 70 and -40 becomes 0. This
					// value is not scaled and stays in raw units.
					raw = BitConverter.ToInt16(new[] {data[0], data[1]}, 0);
					if (raw < -hysterese)
						raw += (Int16)hysterese; //Hysterese
					else if (raw > hysterese)
						raw -= (Int16)hysterese; //Hysterese
					else
						raw = 0;
					
					// Axis 0: forced to 0 during alignment even though the raw value was already
					// read.
					if (_isAusrichten)
						axisValues.Add(0);
					else
						axisValues.Add(raw);

					//Front
					raw = 0;
					// Axis 1 comes from bytes 4 and 5, with the same ±50 dead zone as steering and
					// also no scaling.
					raw = BitConverter.ToInt16(new[] {data[4], data[5]}, 0);
					// Live-Case /
					hysterese = 50d;
					divident = (350d - hysterese)/100d; // wegen Ecken
					if (raw < -hysterese)
						raw += (Int16) hysterese;
					//Hysterese
					else if (raw > hysterese)
						raw -= (Int16) hysterese; //Hysterese
					else
						raw = 0;

					if (_isAusrichten)
						axisValues.Add(0);
					else
						axisValues.Add(raw);

					//Back
					var raw2 = (Int16)0;

					// Axis 2 comes from bytes 6 and 7. The dead zone is 25, and the result is
					// divided by (350-25)/100 = 3.25, so 350 becomes 325 and then 100.
					raw2 = BitConverter.ToInt16(new[] { data[6], data[7] }, 0);
					if (_isAusrichten)
					{
						axisValues.Add(0);
					}
					else
					{
						// Live-Case /
						hysterese = 25d;
						divident = (350d - hysterese) / 100d; // wegen Ecken

						if (raw2 < -hysterese)
							raw2 += (Int16)hysterese; //Hysterese
						else if (raw2 > hysterese)
							raw2 -= (Int16)hysterese; //Hysterese
						else
							raw2 = 0;

						raw2 = (Int16)(raw2 / divident); // Faktor 3.5 (-100..100)
						axisValues.Add(raw2);
					}

					//Leiten
					var raw3 = (Int16)0;
					
					// Axis 3 comes from bytes 8 and 9. Magnitudes below 150 are zeroed but not
					// shifted, and the rest are divided by 2.0, so 149 gives 0 and 300 gives 150.
					raw3 = BitConverter.ToInt16(new[] { data[8], data[9] }, 0);
					if (_isAusrichten)
					{
						axisValues.Add(0);
					}
					else
					{
						// Live-Case /
						hysterese = 150d;
						divident = (350d - hysterese) / 100d; // wegen Ecken
						if (Math.Abs(raw3) < hysterese)
							raw3 = 0; //Hysterese
						raw3 = (Int16)(raw3 / divident); // Faktor 3.5 (-100..100)
						axisValues.Add(raw3);
					}

					//Weiter
					var raw4 = (Int16)0;

					// Axis 4 comes from bytes 10 and 11, with the same 25 dead zone and 3.25
					// divisor as axis 2.
					raw4 = BitConverter.ToInt16(new[] { data[10], data[11] }, 0);
					if (_isAusrichten)
					{
						axisValues.Add(0);
					}
					else
					{
						// Live-Case /
						hysterese = 25d;
						divident = (350d - hysterese) / 100d; // wegen Ecken
						if (raw4 < -hysterese)
							raw4 += (Int16)hysterese; //Hysterese
						else if (raw4 > hysterese)
							raw4 -= (Int16)hysterese; //Hysterese
						else
							raw4 = 0;

						raw4 = (Int16)(raw4 / divident); // Faktor 3.5 (-100..100)
						axisValues.Add(raw4);
					}

					//Joystick links
				
					axisValues.Add(rawPower);
					// The shifted power value itself is axis 5 and is not zeroed during alignment.
					// Axes 6 to 9 each take one bit pair of byte 12 and report the masked bit's
					// own value, or 0 if neither bit is set; when both are set, the lower bit
					// wins.
					int oben;
					if ((data[12] & 0b1) == 0b1)
					{
						// Axis 6 is 1 for bit 0 and 2 for bit 1.
						oben = (SByte)data[12] & 0b1;
						axisValues.Add(oben);
					}
					else if ((data[12] & 0b10) == 0b10)
					{
						var unten = (SByte) data[12] & 0b10;
						axisValues.Add(unten);
					}
					else
					{
						axisValues.Add(0);
					}

					//Joystick links
					int links;

					if ((data[12] & 0b100) == 0b100)
					{
						// Axis 7 is 4 for bit 2 and 8 for bit 3.
						links = (SByte)data[12] & 0b100;
						axisValues.Add(links);
					}
					else if ((data[12] & 0b1000) == 0b1000)
					{
						var rechts = (SByte) data[12] & 0b1000;
						axisValues.Add(rechts);
					}
					else
					{
						axisValues.Add(0);
					}

					//Joystick rechts
					int oben_rechts;
					if ((data[12] & 0b10000) == 0b10000)
					{
						// Axis 8 is 16 for bit 4 and 32 for bit 5.
						oben_rechts = (SByte)data[12] & 0b10000;
						axisValues.Add(oben_rechts);
					}
					else if ((data[12] & 0b100000) == 0b100000)
					{
						var oben_links = (SByte) data[12] & 0b100000;
						axisValues.Add(oben_links);
					}
					else
					{
						axisValues.Add(0);
					}

					//Joystick rechts
					int unten_rechts;
					if ((data[12] & 0b1000000) == 0b1000000)
					{
						// Axis 9 is 64 for bit 6 and 128 for bit 7. The sign extension from the
						// SByte cast is masked away, so 0x80 gives 128.
						unten_rechts = (SByte)data[12] & 0b1000000;
						axisValues.Add(unten_rechts);
					}
					else if ((data[12] & 0b10000000) == 0b10000000)
					{
						var unten_links = (SByte) data[12] & 0b10000000;
						axisValues.Add(unten_links);
					}
					else
					{
						axisValues.Add(0);
					}

					// Voltagewerte
					UInt16 voltage = 0;
					// Voltages come from bytes 13 to 20, and the two temperatures are signed
					// single bytes 21 and 22.
					voltage = BitConverter.ToUInt16(new[] {data[13], data[14]}, 0);
					Int16 shockVoltage = 0;
					shockVoltage = BitConverter.ToInt16(new[] { data[15], data[16] }, 0);
					UInt16 power48Voltage = 0;
					power48Voltage = BitConverter.ToUInt16(new[] { data[17], data[18] }, 0);
					UInt16 power24Voltage = 0;
					power24Voltage = BitConverter.ToUInt16(new[] { data[19], data[20] }, 0);
					int geraeteTemperatur = (SByte) data[21];
					int boxTemperatur = (SByte) data[22];
					if (Peripherie != null)
					{
						// On the first report the battery object is created and
						// SetAkkuChangedToProfi4 is called once, before values are forwarded on
						// every report.
						if (Peripherie.AkkuRenveno == null)
						{
							Peripherie.AkkuRenveno = new AkkuRenveno();
							Peripherie.SetAkkuChangedToProfi4();
						}
						Peripherie.SetAkkuValuesChanged(voltage, shockVoltage, power48Voltage, power24Voltage,geraeteTemperatur, boxTemperatur);
					}
					if (_produktIDCompactHD == -1)
					{
						UInt16 produkt_id = 0;
						// Bytes 23 and 24 form the product id, captured only while the field is
						// still -1.
						produkt_id = BitConverter.ToUInt16(new[] {data[23], data[24]}, 0);
						_produktIDCompactHD = produkt_id;
					}
					if (_revisionID == -1)
					{
						_revisionID = data[25];
					}
					UInt16 shockAlarmErrorCode;
					shockAlarmErrorCode = BitConverter.ToUInt16(new[] { data[27], data[28] }, 0);
					UInt16 shockError;
					shockError = BitConverter.ToUInt16(new[] { data[30], data[31] }, 0);
				
					// Refreshed on every report, unlike the product and revision ids.
					_seriennummerSteuer = BitConverter.ToUInt32(new[] {data[32], data[33], data[34], data[35] }, 0); // Seriennummer der USB-Steuerung
					UInt32 powerId;
					powerId = BitConverter.ToUInt32(new[] { data[42], data[43], data[44], data[45] }, 0); // Seriennummer vom Steueranschluss 48 V
					// The setter is only called when the serial number differs from the stored
					// one.
					if (powerId != this.SeriennummerPower)
						this.SeriennummerPower = powerId;

					// The rotary value in byte 50 is added as axis 10 only for reports longer than
					// 50 bytes. Magnitudes below 16 count as 0, so -12 gives 0 and 20 gives 20.
					if (data.Length > 50)
					{
						int drehpotiValue = (SByte)data[50];
						if (Math.Abs(drehpotiValue) < 16)
						{
							axisValues.Add(0);
						}
						else
						{
							axisValues.Add(drehpotiValue);
						}
						
					}

					// Wenn hier die Init ist, dann sind die Peripheriegeräte verfügbar
					if (!_isInitialized)
					{
						// The flag is set before writing, so this output report goes out once per
						// instance, carrying both flags as true.
						_isInitialized = true;
						TabletLaden = true;
						Strom48V = true;
						WriteUSBReport();
					}
				}
			}
		}

		/// <summary>
		/// Maps seven axes; axes 0, 1, 7 and 10 to 12 receive no command.
		/// </summary>
		public JoystickMapping GetDefaultMappingZalvoDor()
		{
		    return new JoystickMapping
		    {
		        AxisMappings = {
                    new AxisMapping(4, new InputCommandZalvoDorMoveX().CommandId),
                    new AxisMapping(2, new InputCommandZalvoDorMoveY().CommandId),
                    new AxisMapping(5, new InputCommandPeripherieCamFlexHaltebetriebToggle().CommandId),
                    new AxisMapping(3, new InputCommandZalvoDorMoveResize().CommandId),
                    new AxisMapping(6, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId),
                    new AxisMapping(8, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(9, new InputCommandTabletFotoButton().CommandId),
                }
		    };
        }


	    /// <summary>
	    /// Axes 6, 7 and 8 share the same feed command, while axes 0 and 1 are not mapped.
	    /// </summary>
	    public JoystickMapping GetDefaultMappingPeripherie(bool autoTempomat)
	    {
	        return new JoystickMapping
	        {
	            AxisMappings = {
                    new AxisMapping(4, new InputCommandPeripherieCameraMoveXExponential().CommandId),
                    new AxisMapping(2, new InputCommandPeripherieCameraMoveYExponential().CommandId),
                    new AxisMapping(5, new InputCommandPeripherieCameraAusrichten().CommandId),
                    new AxisMapping(3, new InputCommandPeripherieCameraFocusProfi4().CommandId),
                    new AxisMapping(6, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(7, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(8, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(9, new InputCommandTabletFotoButton().CommandId),
                    new AxisMapping(10, new InputCommandPeripherieCameraZoomProfi4().CommandId),
                    new AxisMapping(11, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId),
                    new AxisMapping(12, new InputCommandVorschubEinheitStufenlos().CommandId),
                }
	        };
	    }


	    /// <summary>
	    /// Same as the Peripherie table except for axis 5, which gets the hold-mode toggle, and
	    /// axis 3, which gets the plain focus command.
	    /// </summary>
	    public JoystickMapping GetDefaultMappingPeripherieCamFlex(bool autoTempomat)
	    {
	        return new JoystickMapping
	        {
	            AxisMappings = {
                    new AxisMapping(4, new InputCommandPeripherieCameraMoveXExponential().CommandId),
                    new AxisMapping(2, new InputCommandPeripherieCameraMoveYExponential().CommandId),
                    new AxisMapping(5, new InputCommandPeripherieCamFlexHaltebetriebToggle().CommandId),
                    new AxisMapping(3, new InputCommandPeripherieCameraFocus().CommandId),
                    new AxisMapping(6, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(7, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(8, new InputCommandVorschubEinheit().CommandId),
                    new AxisMapping(9, new InputCommandTabletFotoButton().CommandId),
                    new AxisMapping(10, new InputCommandPeripherieCameraZoomProfi4().CommandId),
                    new AxisMapping(11, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId),
                    new AxisMapping(12, new InputCommandVorschubEinheitStufenlos().CommandId),
                }
	        };
	    }




	    /// <summary>
        /// Default Fahrwagen 
        /// </summary>
	    public virtual JoystickMapping GetDefaultMappingPeripherieFahrwagen(bool autoTempomat)
		{
			// Built with Add calls instead of an initializer. Axis 6's command depends on
			// autoTempomat, while axis 12 always gets the auto-tempomat rover command.
			var defaultMapping = new JoystickMapping();
            defaultMapping.AxisMappings.Add(new AxisMapping(4, new InputCommandPeripherieCameraMoveX().CommandId));
			defaultMapping.AxisMappings.Add(new AxisMapping(2, new InputCommandPeripherieCameraMoveY().CommandId));
			defaultMapping.AxisMappings.Add(new AxisMapping(5, new InputCommandPeripherieCameraAusrichten().CommandId));
            defaultMapping.AxisMappings.Add(new AxisMapping(3, new InputCommandPeripherieCameraFocusProfi4().CommandId));
			defaultMapping.AxisMappings.Add(new AxisMapping(8, new InputCommandPeripherieCameraLichtRelativProfi4Alt().CommandId));
			defaultMapping.AxisMappings.Add(new AxisMapping(7, new InputCommandPeripherieRoverMoveXProfi4().CommandId));

			if (autoTempomat)
			{
                defaultMapping.AxisMappings.Add(new AxisMapping(6, new InputCommandPeripherieRoverMoveYProfi4AutoTempomat().CommandId));
			}
			else
			{
                defaultMapping.AxisMappings.Add(new AxisMapping(6, new InputCommandPeripherieRoverMoveYProfi4().CommandId));
			}
            defaultMapping.AxisMappings.Add(new AxisMapping(9, new InputCommandTabletFotoButton().CommandId));
            defaultMapping.AxisMappings.Add(new AxisMapping(10, new InputCommandPeripherieCameraZoomProfi4().CommandId));
            defaultMapping.AxisMappings.Add(new AxisMapping(11, new InputCommandPeripherieCameraLichtRelativProfi4().CommandId));
            defaultMapping.AxisMappings.Add(new AxisMapping(12, new InputCommandPeripherieRoverMoveYAutoTempomat().CommandId));
			return defaultMapping;

		}

		/// <summary>
		/// Clears the command on every axis before applying a new table. A Fahrwagen takes
		/// precedence over the camera type, CamFlex and CamFlexHD share one table, and any other
		/// case, including a null Peripherie, gets the default table.
		/// </summary>
		public void SetJoystickMappingPeripherie(bool autoTempomat)
		{
			foreach (var axis in Axes)
		    {
                axis.Command = null;
		    }

            if (Peripherie != null && Peripherie.FahrwagenRenveno != null)
		    {
				SetMapping(GetDefaultMappingPeripherieFahrwagen(autoTempomat));
			}
            else if (Peripherie != null && Peripherie.KameraRenveno is KameraRenvenoCamFlex)
		    {
				SetMapping (GetDefaultMappingPeripherieCamFlex (autoTempomat));
			}
            else if (Peripherie != null && Peripherie.KameraRenveno is KameraRenvenoCamFlexHD)
		    {
                SetMapping(GetDefaultMappingPeripherieCamFlex(autoTempomat));
            }
            else
		    {
		        SetMapping (GetDefaultMappingPeripherie (autoTempomat));
		    }
		}

	    // Nicht unterstützt von HD
	    public JoystickMapping GetDefaultMappingCompactPlusCamFlex()
	    {
	        // This device returns null for all three CompactPlus tables.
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

        /// <summary>
        /// Sends the 13-byte message from GetMessage, or does nothing while no device is open.
        /// </summary>
        public void WriteUSBReport()
        {
            if (this.HidDevice != null)
            {
                this.HidDevice.Write(GetMessage());
            }
        }

        /// <summary>
        /// Layout: byte 0 is report id 2, byte 1 holds flag bits (bit 0 TabletLaden, bit 1
        /// Strom48V), byte 2 is zero, bytes 3 and 4 hold a zero UInt16, followed by eight zero
        /// bytes. With both flags true, byte 1 is 0x03.
        /// </summary>
        private byte[] GetMessage()
        {
            UInt16 u16_value;
            byte[] arr = new byte[1];
            BitArray bits = new BitArray(arr);
            // Boolsche Werte in Bitarray schreiben 0-7
            bits.Set(0, this.TabletLaden);
            bits.Set(1, this.Strom48V);
            bits.Set(2, false);
            bits.Set(3, false);
            bits.Set(4, false);
            bits.Set(5, false);
            bits.Set(6, false);


            // Bitarray in Byte Array schreiben
            bits.CopyTo(arr, 0);

            // Reserveband ohne Inhalt
            int reserveBand = 0;

            // Andere Werte in Byte-Array konvertieren   aktuell ist noch kein Plus verbaut
            byte[] arrUInt16 = null;

            u16_value = Convert.ToUInt16(0);

            arrUInt16 = BitConverter.GetBytes(u16_value);

            return new byte[]{0x02, 
                              arr[0] ,
                              (byte)reserveBand,
                              arrUInt16[0],arrUInt16[1],    
                              0,0,0,0,0,0,0,0               
                             };


        }

    }
}

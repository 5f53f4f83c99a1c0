/*
 * Decodes input reports from a smaller controller into five axis values and two button states, and
 * holds its mapping tables. Unlike the HD class, it does not check the report number and reads
 * single signed bytes with no dead zone. The constructor applies the general CompactPlus table,
 * and three Set methods switch between the general, laser measurement and CamFlex tables. The
 * peripheral-style getters required by IJoystickMapped return null for this device.
 */
using System;
using System.Collections.Generic;
using HidLibrary;
using Joystick.Contract;
using Joystick.Contract.Mapping;
using PeripherieBus.Contract;
using InputCommands;

namespace Joystick.USB
{
	public class JoystickCompactPlus : JoystickBase, IJoystickMapped
	{
		/// <summary>
		/// Axis indices 0 to 4 and button indices 0 and 1 are set in the constructor and match the
		/// order in which GetAxisButtonValues appends values.
		/// </summary>
		private readonly IAxis _axisX;
		private readonly IAxis _axisY;
		private readonly IAxis _axisZ;
		private readonly IAxis _axisAbsPoti;
		private readonly IAxis _axisRelPoti;


		private readonly IButton _button;
		private readonly IButton _buttonRelPoti;

		protected override int ProductId => 65532;

		protected override int VendorId => 1155;

		///<summary>
		///Liefert die Liste der Achsen als Acis.
		///Wert: X,Y,Z Achse (Joystick), AbsPoti, RelPoti
		///</summary>
		public override IEnumerable<IAxis> Axes
		{
			get
			{
				yield return _axisX;
				yield return _axisY;
				yield return _axisZ;
				yield return _axisAbsPoti;
				yield return _axisRelPoti;
			}
		}

		///<summary>
		///Liefert Liste der Buttons von Axis
		///</summary>
		public override IEnumerable<IButton> Buttons
		{

			get
			{
				yield return _button;
				yield return _buttonRelPoti;

			}
		}

		/// <summary>
		/// Passes null as the makro to the base class and starts with the general CompactPlus
		/// table.
		/// </summary>
		public JoystickCompactPlus():base(null)
		{
			_axisX = new Axis(0);
			_axisY = new Axis(1);
			_axisZ = new Axis(2);
			_axisAbsPoti = new Axis(3);
			_axisRelPoti = new Axis(4);
			_button = new Button(0);
			_buttonRelPoti = new Button(1);
			SetMapping(GetDefaultMappingCompactPlus());
		}

		/// <summary>
		/// Reads fixed positions from byte 0 through byte 5 whenever the data has at least 4 bytes.
		/// X is byte 1 with its sign flipped, so 0xF6, which is -10, is reported as 10. Y is byte
		/// 0, axis 2 is byte 2, axis 3 is byte 5, and axis 4 is byte 3.
		/// </summary>
		protected override void GetAxisButtonValues(JoystickUsbReport report, out IList<int> axisValues, out IList<bool> buttonValues)
		{
			axisValues = new List<int>();
			buttonValues = new List<bool>();

			if (report != null)
			{
				var data = report.Data;
				if(data.Length >= 4)
				{
					//x-Werte bekommen
					int wertX = (sbyte)data[1];
					axisValues.Add(-wertX); //lrx

					//y-Werte bekommen
					int wertY = (sbyte)data[0];
					axisValues.Add(wertY); //Axis1

                    //Zoomregler bekommen
                    int wertzoom = (sbyte)data[2];
                    axisValues.Add(wertzoom); //Poti links

					//Licht Regler bekommen -wert
					int wertLicht = (sbyte)data[5];
					axisValues.Add(wertLicht); //Licht Regler Poti rechts

					//Für QR-Code
					int wert3 = (sbyte)data[3];
					axisValues.Add(wert3); // Button links unten - Up

					//Button links und Rechts
					// ok - Button
					bool value1 = false;
					bool value2 = false;   //Buttons am Joystick
					// Button 0 is bit 4 of byte 4 (0x10), and button 1 is bit 0 of the same byte.
					if ((data[4] & 0b00010000) == 0b00010000)//Taster oben (links) prüfen
						value1 = true;
					buttonValues.Add(value1);

					//Awake
					if ((data[4] & 1) == 1) //Awake und Ok prüfen
						value2 = true;
					buttonValues.Add(value2);
				}

			}
		}

	    /// <summary>
	    /// Both buttons are mapped with Guid.Empty as their third argument.
	    /// </summary>
	    public JoystickMapping GetDefaultMappingCompactPlus()
	    {
	        return new JoystickMapping
	        {
	            AxisMappings = {
                    new AxisMapping(0, new InputCommandPeripherieCameraMoveX().CommandId),
                    new AxisMapping(1, new InputCommandPeripherieCameraMoveY().CommandId),
                    new AxisMapping(2, new InputCommandPeripherieCameraFocus().CommandId),
                    new AxisMapping(3, new InputCommandPeripherieCameraLichtAbsolut().CommandId),
                    new AxisMapping(4, new InputCommandCompactPlusMenüMoveVertical().CommandId)
                },
	            ButtonMappings = {
	                new ButtonMapping(0, new InputCommandPeripherieCameraNurAusrichten().CommandId, Guid.Empty),
	                new ButtonMapping(1, new InputCommandCompactPlusMenüOk().CommandId, Guid.Empty),
	            }
	        };
	    }

        public JoystickMapping GetDefaultMappingCompactPlusCamFlex()
        {
            return new JoystickMapping
            {
                AxisMappings = {
                    new AxisMapping(0, new InputCommandPeripherieCameraMoveX().CommandId),
                    new AxisMapping(1, new InputCommandPeripherieCameraMoveY().CommandId),
                    new AxisMapping(2, new InputCommandPeripherieCameraFocus().CommandId),
                    new AxisMapping(3, new InputCommandPeripherieCameraLichtAbsolut().CommandId),
                    new AxisMapping(4, new InputCommandCompactPlusMenüMoveVertical().CommandId)
                },
                ButtonMappings = {
                    new ButtonMapping(0, new InputCommandPeripherieCamFlexHaltebetriebToggle().CommandId, Guid.Empty),
                    new ButtonMapping(1, new InputCommandCompactPlusMenüOk().CommandId, Guid.Empty),
                }
            };
        }

        /// <summary>
        /// Axis 3 is explicitly mapped to Guid.Empty, so the light control has no command in laser
        /// measurement mode.
        /// </summary>
        public JoystickMapping GetDefaultMappingCompactPlusLasermessung()
	    {
	        return new JoystickMapping
	        {
	            AxisMappings = {
                    new AxisMapping(0, new InputCommandZalvoDorMoveX().CommandId),
                    new AxisMapping(1, new InputCommandZalvoDorMoveY().CommandId),
                    new AxisMapping(2, new InputCommandZalvoDorMoveResize().CommandId),
                    new AxisMapping(3, Guid.Empty),
                    new AxisMapping(4, new InputCommandCompactPlusMenüMoveVertical().CommandId)
                },
	            ButtonMappings = {
	                new ButtonMapping(0, new InputCommandPeripherieCameraAusrichten().CommandId, Guid.Empty),
	                new ButtonMapping(1, new InputCommandCompactPlusMenüOk().CommandId, Guid.Empty),
	            }
	        };
	    }

        /// <summary>
        /// The peripheral tables belong to the HD device; this class returns null for all of them.
        /// </summary>
        public JoystickMapping GetDefaultMappingPeripherie(bool autoTempomat)
	    {
	        return null; // Nicht unterstützt
	    }

        public JoystickMapping GetDefaultMappingPeripherieCamFlex(bool autoTempomat)
	    {
	        return null;
	    }

        public JoystickMapping GetDefaultMappingPeripherieFahrwagen(bool autoTempomat)
	    {
	        return null; // nicht unterstützt
	    }

        public JoystickMapping GetDefaultMappingZalvoDor()
	    {
	        return null; // nicht unterstützt
	    }

        // CompactPlus für allgemeine Nutzung menüsteuerung standard INT-Nr 1
        public void SetMappingCompactPlusDefault()
		{
			SetMapping(GetDefaultMappingCompactPlus());
		}


		// CompactPlus für Laserwagen INT-Nr 2
		public void SetMappingCompactPlusLasermessung()
		{
			SetMapping(GetDefaultMappingCompactPlusLasermessung());
		}

        // CompactPlus für CamFlex
        public void SetMappingCompactPlusCamFlex()
        {
            SetMapping(GetDefaultMappingCompactPlusCamFlex());
        }

        /// <summary>
        /// Branches like the HD version but without clearing axis commands first and without a
        /// CamFlexHD case; each branch hands SetMapping the null returned by this class's getters.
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
	}
}

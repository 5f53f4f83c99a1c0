/*
 * Decodes a version record from a CAN message into group, article number, article family and
 * version date. The constructor reads the group from P0 and the article number from P1, maps the
 * article number to a family through a switch, and finally builds the date from DATA[4], DATA[5]
 * and P3. ArtNr and ArtNrBezeichnung report the family when one was found and the raw article
 * number otherwise, so every variant of one board shows the same number and name. All fields are
 * readonly and set once in the constructor.
 */
using PeripherieBus.Contract.ASCII_Commands;
using System;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Debugger windows show the group and the article number instead of the type name.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Gruppe: {Gruppe} - ArtikelNr: {Artikelnummer}")]
    public class VersionsInfo
    {
        private readonly Artikelnummer _artikelnummer;
        /// <summary>
        /// Null when the article number belongs to no listed family.
        /// </summary>
        private readonly SchrittArtikelnummer? _schrittArtikelnummer;
        private readonly Gruppe _gruppe;
        /// <summary>
        /// DateTime.MinValue when the message holds no valid date.
        /// </summary>
        private readonly DateTime _versionsDatum;

        public DateTime VersionsDatum
        {
            get { return _versionsDatum; }
        }

        public Gruppe Gruppe
        {
            get { return _gruppe; }
        }

        public Artikelnummer Artikelnummer
        {
            get { return _artikelnummer; }
        }

        /// <summary>
        /// Example: K28_Sensor_0021 yields the integer of SchrittArtikelnummer.K28_Sensor, while an
        /// article number without a family yields its own integer.
        /// </summary>
        public int ArtNr
        {
            get
            {
                if (_schrittArtikelnummer != null)
                    return (int) _schrittArtikelnummer.Value;
                else
                    return (int) _artikelnummer;
            }
        }

        public SchrittArtikelnummer? SchrittArtikelnummer
        {
            get { return _schrittArtikelnummer; }
        }

        /// <summary>
        /// Enum ToString gives the member name, such as K28_Sensor, for defined values and the
        /// plain number for undefined ones.
        /// </summary>
        public string ArtNrBezeichnung
        {
            get
            {
                string artNrBezeichnung = "";
                if (_schrittArtikelnummer != null)
                    artNrBezeichnung = _schrittArtikelnummer.Value.ToString();
                else
                    artNrBezeichnung = _artikelnummer.ToString();
                return artNrBezeichnung;
            }
        }

        public VersionsInfo(CANMsg msg)
        {
            // Enum casts accept any integer, so an unknown group or article number is kept as an
            // undefined value rather than rejected, and the family switch then returns null for
            // it.
            _gruppe = (Gruppe) msg.P0;
            _artikelnummer = (Artikelnummer) msg.P1;
            // Must follow the assignment of _artikelnummer, because the mapping reads that field.
            _schrittArtikelnummer = SetArtikelNummerSchrittNummer();

            // Day and month come from single data positions, and the year comes from P3.
            int tag = msg.DATA[4];
            int monat = msg.DATA[5];
            int jahr = msg.P3;

            try
            {
                // Zero parts become 1, so an all-zero date yields 1 January of year 1, which
                // equals DateTime.MinValue.
                if (tag == 0) tag = 1;
                if (monat == 0) monat = 1;
                if (jahr == 0) jahr = 1;

                // Impossible dates throw ArgumentOutOfRangeException, which the catch turns into
                // DateTime.MinValue. Examples: day 31 with month 2 fails, and so does any month of
                // 13 or more.
                _versionsDatum = new DateTime(jahr, monat, tag);
            }
            catch (Exception)
            {
                _versionsDatum = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Collapses the numbered variants of one board into a single family value. Each case group
        /// lists every variant that shares a family, and a value in no group falls through to
        /// default and stays null. Despite its name, the method only computes and returns the
        /// value; the constructor stores it.
        /// </summary>
        private SchrittArtikelnummer? SetArtikelNummerSchrittNummer()
        {
            SchrittArtikelnummer? value = null;

            switch (_artikelnummer)
            {
                // K28 Sensor
                case Artikelnummer.K28_Sensor:
                case Artikelnummer.K28_Sensor_0021:
                    // Example: K28_Sensor and K28_Sensor_0021 both map here, so ArtNr and
                    // ArtNrBezeichnung are identical for the two.
                    value = Contract.SchrittArtikelnummer.K28_Sensor;
                    break;
                // K35 Sensor
                case Artikelnummer.K35_Sensor:
                case Artikelnummer.Mansfield35:
                case Artikelnummer.Mansfield35_W:
                    value = Contract.SchrittArtikelnummer.K35_Sensor;
                    break;
                // K50 Power
                case Artikelnummer.K50_Power:
                case Artikelnummer.K50_Power_0017:
                    value = Contract.SchrittArtikelnummer.K50_Power;
                    break;
                // K50 Motor
                case Artikelnummer.K50_Motor:
                case Artikelnummer.K50_Motor_0021:
                case Artikelnummer.Oberon:
                    // Three article numbers share this family, including one whose name does not
                    // follow the numbered-variant pattern.
                    value = Contract.SchrittArtikelnummer.K50_Motor;
                    break;
                // K50D Endstück Stecker
                case Artikelnummer.K50D_Endstück_Stecker:
                case Artikelnummer.K50D_Endstück_Stecker_0011:
                    value = Contract.SchrittArtikelnummer.K50D_Endstück_Stecker;
                    break;
                // K50D Sensor
                case Artikelnummer.K50D_Sensor:
                case Artikelnummer.K50D_Sensor_0019:
                    value = Contract.SchrittArtikelnummer.K50D_Sensor;
                    break;
                // HR07S Motor
                case Artikelnummer.K70_HR07S_Motor:
                case Artikelnummer.K70_HR07S_Motor_0032:
                    value = Contract.SchrittArtikelnummer.K70_HR07S_Motor;
                    break;
                // HR07S Power
                case Artikelnummer.K70_HR07S_Power:
                case Artikelnummer.K70_HR07S_Power_0008:
                    value = Contract.SchrittArtikelnummer.K70_HR07S_Power;
                    break;
                // FocusBlock
                case Artikelnummer.K70_Fokusblock:
                case Artikelnummer.K70_Fokusblock_001:
                    value = Contract.SchrittArtikelnummer.K70_Fokusblock;
                    break;
                // K70 Controller
                case Artikelnummer.K70_Controller:
                case Artikelnummer.K70_Controller_0030:
                    value = Contract.SchrittArtikelnummer.K70_Controller;
                    break;
                // K70+ Conroller
                case Artikelnummer.K70_Plus_Controller:
                case Artikelnummer.K70_Plus_Controller_0032:
                // A second controller line with its own numbering, Controller2_0001, also maps to
                // this family.
                case Artikelnummer.K70_Plus_Controller2_0001:
                    value = Contract.SchrittArtikelnummer.K70_Plus_Controller;
                    break;
                // K70L Laser
                case Artikelnummer.K70L_Laser:
                case Artikelnummer.K70L_Laser_0026:
                    value = Contract.SchrittArtikelnummer.K70L_Laser;
                    break;
                // CamFlex SW01 Motor
                case Artikelnummer.CamFlex_Motor:
                case Artikelnummer.CamFlex_Motor_0007:
                case Artikelnummer.CamFlex_Motor_0031:
                case Artikelnummer.CamFlex_Motor_0033:
                    // Four variants map here, the largest group in the switch.
                    value = Contract.SchrittArtikelnummer.CamFlex_Motor;
                    break;
                // CamFlex SW01 Controller
                case Artikelnummer.CamFlex_Controller:
                case Artikelnummer.CamFlex_Controller_0056:
                case Artikelnummer.CamFlex_Controller_0133:
                    value = Contract.SchrittArtikelnummer.CamFlex_Controller;
                    break;
                // CamFlex Endstück
                case Artikelnummer.CamFlex_Endstück:
                case Artikelnummer.CamFlex_Endstück_0011:
                case Artikelnummer.CamFlex_Endstück_0017:
                    value = Contract.SchrittArtikelnummer.CamFlex_Endstück;
                    break;
                // F100 Motor Power
                case Artikelnummer.F100_Motor_Power_Links:
                case Artikelnummer.F100_Motor_Power_Links_0018:
                    value = Contract.SchrittArtikelnummer.F100_Motor_Power_Links;
                    break;
                // Motor Sensor
                case Artikelnummer.F100_Motor_Sensor_rechts:
                case Artikelnummer.F100_Motor_Sensor_rechts_0018:
                    value = Contract.SchrittArtikelnummer.F100_Motor_Sensor_rechts;
                    break;
                // Zusatzbeleuchtung
                case Artikelnummer.F100_Zusatzbeleuchtung_Power:
                case Artikelnummer.F100_Zusatzbeleuchtung_Power_0019:
                    value = Contract.SchrittArtikelnummer.F100_Zusatzbeleuchtung_Power;
                    break;
                // Flir Hubeinheit
                case Artikelnummer.F200_Hubeinheit:
                case Artikelnummer.F200_Hubeinheit_0019:
                case Artikelnummer.F200_Hubeinheit_0029:
                    value = Contract.SchrittArtikelnummer.F200_Hubeinheit;
                    break;
                // FLIR  Kamerasteuerung
                case Artikelnummer.F200_Kamerasteuerung:
                case Artikelnummer.F200_Kamerasteuerung_0019:
                    value = Contract.SchrittArtikelnummer.F200_Kamerasteuerung;
                    break;
                // FLIR Schwenkoopf Motor
                case Artikelnummer.F200_Schwenkkopf_Motor:
                case Artikelnummer.F200_Schwenkkopf_Motor_0019:
                    value = Contract.SchrittArtikelnummer.F200_Schwenkkopf_Motor;
                    break;
                // F200 Power
                case Artikelnummer.F200_Power:
                case Artikelnummer.F200_Power_0025:
                    value = Contract.SchrittArtikelnummer.F200_Power;
                    break;
                // F200 Motor
                case Artikelnummer.F200_Motor:
                case Artikelnummer.F200_Motor_0038:
                    value = Contract.SchrittArtikelnummer.F200_Motor;
                    break;
                // F200 Ortung
                case Artikelnummer.F200_Ortung:
                case Artikelnummer.F200_Ortung_0020:
                    value = Contract.SchrittArtikelnummer.F200_Ortung;
                    break;
                // Haspel XS Federn
                case Artikelnummer.Haspel_XS_Federn:
                case Artikelnummer.Haspel_XS_Federn_0019:
                // The third variant has a shorter numeric suffix but joins the same family.
                case Artikelnummer.Haspel_XS_Federn_002:
                    value = Contract.SchrittArtikelnummer.Haspel_XS_Federn;
                    break;
                // Haspel Federn
                case Artikelnummer.Haspel_Federn:
                case Artikelnummer.Haspel_Federn_0025:
                case Artikelnummer.Haspel_Federn_0068:
                    value = Contract.SchrittArtikelnummer.Haspel_Federn;
                    break;
                // KR Steuer
                case Artikelnummer.KR_Steuer:
                case Artikelnummer.KR_Steuer_0030:
                    value = Contract.SchrittArtikelnummer.KR_Steuer;
                    break;
                // KR MOtor
                case Artikelnummer.KR_Motor:
                case Artikelnummer.KR_Motor_0029:
                    value = Contract.SchrittArtikelnummer.KR_Motor;
                    break;
                //KRXS
                case Artikelnummer.KRXS_Steuer:
                case Artikelnummer.KRXS_Steuer_0020:
                case Artikelnummer.KRXS_Steuer_0023:
                    value = Contract.SchrittArtikelnummer.KRXS_Steuer;
                    break;
                // Profi 3 Power
                case Artikelnummer.Profi_3_Power:
                case Artikelnummer.Profi_3_Power_0030:
                    value = Contract.SchrittArtikelnummer.Profi_3_Power;
                    break;
                // Profi 3 Baseboard
                case Artikelnummer.Profi_3_Baseboard:
                case Artikelnummer.Profi_3_Baseboard_0016:
                case Artikelnummer.Profi_3_Baseboard_0026:
                    value = Contract.SchrittArtikelnummer.Profi_3_Baseboard;
                    break;
                // Profi 3 Inverter
                case Artikelnummer.Profi_3_Inverter:
                case Artikelnummer.Profi_3_Inverter_018:
                    value = Contract.SchrittArtikelnummer.Profi_3_Inverter;
                    break;
                // Profi 3 Controller
                case Artikelnummer.Profi_3_Steuer_USB:
                case Artikelnummer.Profi_3_Steuer_USB_0027:
                    value = Contract.SchrittArtikelnummer.Profi_3_Steuer_USB;
                    break;
                // Compact Plus Baseboard
                case Artikelnummer.Compact_Plus_Baseboard:
                case Artikelnummer.Compact_Plus_Baseboard_0029:
                    value = Contract.SchrittArtikelnummer.Compact_Plus_Baseboard;
                    break;
                // Compact Plus Power
                case Artikelnummer.Compact_Plus_Power:
                case Artikelnummer.Compact_Plus_Power_0027:
                case Artikelnummer.Compact_Plus_Power_0037:
                    value = Contract.SchrittArtikelnummer.Compact_Plus_Power;
                    break;
                //  Compact Plus Controller
                case Artikelnummer.Compact_Plus_Steuer:
                case Artikelnummer.Compact_Plus_Steuer_0024:
                    value = Contract.SchrittArtikelnummer.Compact_Plus_Steuer;
                    break;
                // Any unlisted article number, including an undefined integer taken from the
                // message, leaves value null, so callers fall back to the raw article number.
                default:
                    break;
            }

            // The result is either null or a family value, and the method changes no fields.
            return value;
        }
    }
}

/*
 * Holds the software and board identifiers, their revisions, the FPGA type and the device address
 * of one board, and formats them as a single line for display.
 */
namespace PeripherieBus.Contract
{
    using System;

    public class PlatinenSoftwareNummer
    {
        private int _softwareID;

        private int _softwareRevision;

        private int _platinenID;

        private int _platinenRevision;
        private IP_Devices _ipAdresse;
        private FPGA_TYP _fpgaTyp;

        public int SoftwareID { get => _softwareID;
            set => _softwareID = value; }

        public int SoftwareRevision { get => _softwareRevision;
            set => _softwareRevision = value; }

        public int PlatinenID { get => _platinenID;
            set => _platinenID = value; }

        public int PlatinenRevision { get => _platinenRevision;
            set => _platinenRevision = value; }

       public FPGA_TYP FpgaTyp { get => _fpgaTyp;
            set => _fpgaTyp = value; }

        public IP_Devices IpAdresse { get => _ipAdresse;
            set => _ipAdresse = value; }
       

        public PlatinenSoftwareNummer()
        {
        }

        /// <summary>
        /// The IP field normally shows the IpAdresse enum name, but SoftwareIDs 22, 26 and 31
        /// replace it with fixed board names; SoftwareID 22 with revision 3, for example, yields a
        /// line starting "SID:  22  -  SREV: 3" and followed by that fixed name.
        /// </summary>
        public override string ToString()
        {
            String appIpS = IpAdresse.ToString();

            if (this.SoftwareID == 22)
                appIpS = "Profi4_Power";
            else if (this.SoftwareID == 26)
                appIpS = "Profi4_Joystick";
            else if (this.SoftwareID == 31)
                appIpS = "Profi4_Joystick_Analog";

            return "SID:  " + SoftwareID.ToString() + "  -  SREV: " + SoftwareRevision.ToString() + "  -  IP:  " + appIpS
                + "  -  PID: " + PlatinenID.ToString() + "  -  PREV: " + PlatinenRevision.ToString() + "  -  FPGA: " + FpgaTyp.ToString();
        }
    }
}

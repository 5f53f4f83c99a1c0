/*
 * Builds ready-to-send CANMsg frames, one method per device command. Each method creates a new
 * CANMsg with a fixed ID and a length, packs the call's values into P0–P3 (or DATA), and returns
 * it without sending anything. The class keeps no state, so calls may come in any order and each
 * result is independent of the others. Several IDs are shared by more than one method, with P0
 * acting as a selector: 0x320 takes P0 1, 2, 4 or 5, and 0x50B takes P0 1, 2 or 3. Double and int
 * arguments are narrowed to short by explicit casts, which drop any fraction.
 */
using PeripherieBus.Contract;
using System;

namespace CanMessageProvider
{
    public class CanMessageProvider : ICanMessageProvider
    {
        /// <summary>
        /// The class has no fields, so the parameterless constructor has nothing to set up.
        /// </summary>
        public CanMessageProvider()
        {
        }

        public CANMsg GetFwKalibrieren(short p0)
        {
            // p0 is passed through unchanged in P0, and P1–P3 are sent as zeros to fill the 8-byte
            // length.
            return new CANMsg { ID = 0x121, LEN = 0x8, P0 = p0, P1 = 0x00, P2 = 0x00, P3 = 0x00 };
        }

        public CANMsg GetFahrwagenLicht(short licht)
        {
            // Uses the same ID 0x214 and LEN 8 as GetLedStrom, but only P3 carries the value here
            // and P0–P2 are zeroed.
            return new CANMsg { ID = 0x214, LEN = 0x8, P0 = 0, P1 = 0, P2 = 0, P3 = licht };
        }

        public CANMsg GetFahrwagenFocusAbsolut(short value, short geschwindigkeit = 100)
        {
            // geschwindigkeit defaults to 100 when omitted. ID 0x215 is also used by
            // GetLichtFahrwagenChanged, but with LEN 2 and only P0.
            return new CANMsg { ID = 0x215, LEN = 0x4, P0 = value, P1 = geschwindigkeit };
        }

        public CANMsg GetFahrwagenSchärfeFilter()
        {
            // All three words are fixed constants, and the method takes no input.
            return new CANMsg { ID = 0x25A, LEN = 0x6, P0 = 100, P1 = 200, P2 = 3 };
        }

        public CANMsg GetLedStrom(short valueLed1, short valueLed2, short mode, short helligkeit)
        {
            return new CANMsg { ID = 0x214, LEN = 0x8, P0 = valueLed1, P1 = valueLed2, P2 = mode, P3 = helligkeit };
        }

        public CANMsg GetHomeSweetHome(bool valueFahrwagen, bool valueKabeltrommel)
        {
            // Each flag becomes 1 or 0, so (true, false) gives P0 = 1, P1 = 0.
            return new CANMsg
                           {
                           ID = 0x202, LEN = 0x4,
                           P0 = valueFahrwagen == true ? (short)1 : (short)0,
                           P1 = valueKabeltrommel == true ? (short)1 : (short)0
                           };
        }

        public CANMsg GetJoystockRohdatenMessage(short x, short y, short z)
        {
            return new CANMsg
                       {
                           ID = 0x20C, LEN = 0x6,
                           P0 = x, P1 = y, P2 = z
                       };
        }

        public CANMsg GetFahrenMessage(short rechts, short links, short durchmesser)
        {

            return new CANMsg
                                   {
                                       ID = 0x203, LEN = 0x6,
                                       P0 = rechts, P1 = links, P2 = durchmesser
                                   };
        }

        public CANMsg GetFahrwagenZoom(short zoom, short zoomDigital)
        {
            return new CANMsg { ID = 0x20B, LEN = 0x4, P0 = zoom, P1 = zoomDigital };
        }

        public CANMsg GetKalibrierung(short driftGradMinuteDif)
        {
            // Builds exactly the same frame as GetKalibrierungMessage: ID 0x591, LEN 2, and only
            // P0 set.
            return new CANMsg { ID = 0x591, LEN = 0x2, P0 = driftGradMinuteDif };
        }


        /// <summary>
        /// (168493055U, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0)
        /// </summary>
        public CANMsg GetResetMessage()
        {
            // Built through the 11-argument CANMsg constructor instead of an initializer. It
            // differs from GetAbfrageGruppeTypVersion only in the second argument, which is 1 here
            // and 2 there.
            return new PeripherieBus.Contract.CANMsg(168493055U, 1, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00);
        }

        public CANMsg GetAbfrageGruppeTypVersion()
        {
            return new PeripherieBus.Contract.CANMsg(168493055U, 2, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00);
        }

        public PeripherieBus.Contract.CANMsg GetKameraSteuerModus(int x, int y, int z)
        {
            // Each int is cast to short, so only values in -32768..32767 keep their value.
            return new CANMsg
                       {
                           ID = 0x20F, LEN = 0x06,
                           P0 = (short)x, P1 = (short)y, P2 = (short)z };
        }

        public PeripherieBus.Contract.CANMsg GetAusrichtenMessage()
        {
            return new PeripherieBus.Contract.CANMsg { ID = 0x50C, LEN = 0x02, P0 = 0x03 };
        }

        public PeripherieBus.Contract.CANMsg GetLaserAnMessage()
        {
            // Only ID and LEN are assigned; no P field is written.
            return new PeripherieBus.Contract.CANMsg { ID = 0x50E, LEN = 0x02 };
        }

        public CANMsg GetKameraStopMessage()
        {
            // ID 0x50A with P0 = 1 is shared with GetDrehenMessage and
            // GetJoystickPostitionChanged. This variant leaves P1 and P2 unassigned.
            return new PeripherieBus.Contract.CANMsg
                       {
                           ID = 0x50A,
                           LEN = 0x0006,
                           P0 = 0x01 };
        }


        /// <summary>
        /// Fahre die Motor Nullposition an
        /// </summary> 
        public CANMsg GetCamFlexMotornullpositionAnfahren()
        {
            // LEN 0 sends a frame with no data bytes. ID 0x794 is also built by the HD provider's
            // reset and Entlasten methods, which use a 2-byte payload.
            return new PeripherieBus.Contract.CANMsg { ID = 0x794, LEN = 0 };
        }

        public CANMsg GetPositionAnfahrenMessage(short p0, short p1)
        {
            return new CANMsg
                 {
                     ID = 0x50D, LEN = 0x04,
                     P0 = p0, P1 = p1 };

        }

        public CANMsg GetDrehenMessage(short p0)
        {
            // Uses the same ID and P0 as GetKameraStopMessage. The value travels in P2, with P1
            // and P3 zeroed.
            return new PeripherieBus.Contract.CANMsg
                   {
                       ID = 0x50A,
                       LEN = 0x0006,
                       P0 = 0x01,
                       P1 = 0x00,
                       P2 = p0,
                       P3 = 0x00 };
        }

        public CANMsg GetLasermessungAbbruch()
        {
            // A zero-length frame on 0x50F, the same ID that CanMessageProviderHD.GetLaserModeOff
            // uses.
            return new PeripherieBus.Contract.CANMsg { ID = 0x50F, LEN = 0 };
        }

        public CANMsg Get96VStromMessage(bool value)
        {
            // P0 selects the command among this class's 0x320 frames: 1 in both GetShutdownMessage
            // overloads, 2 in GetStromGrundgerätMessage, 4 here, and 5 in
            // GetShutdownVerzögerungMessage. P1 is 1 for true and 0 for false.
            return new PeripherieBus.Contract.CANMsg { ID = 0x320, LEN = 0x4,
                           P0 = 0x04, P1 = value == true ? (short)1 : (short)0 };
        }

        public CANMsg GetStromGrundgerätMessage(bool value)
        {
            // Same layout as Get96VStromMessage, with P0 = 2 as the selector.
            return new PeripherieBus.Contract.CANMsg { ID = 0x320, LEN = 0x4,
                           P0 = 0x02, P1 = value == true ? (short)1 : (short)0 };
        }
        public CANMsg GetBildstatusMessage()
        {
            return new PeripherieBus.Contract.CANMsg { ID = 0x32A, LEN = 0 };
        }

        public CANMsg GetShutdownMessage()
        {
            // The parameterless shutdown sends LEN 4 with P0 = 1 and P1 = 0. The overload that
            // takes zehntelSekunden adds the time in P2 and raises LEN to 6.
            return new PeripherieBus.Contract.CANMsg { ID = 0x320, LEN = 0x4, P0 = (short)1, P1 = (short)0 };
        }

        public CANMsg GetShutdownVerzögerungMessage(short verzögerungSekunden)
        {
            // Selector 5, with the delay in seconds in P2 and P3 zeroed to fill LEN 8.
            return new PeripherieBus.Contract.CANMsg { ID = 0x320, LEN = 0x8, P0 = (short)5, P1 = (short)0, P2 = verzögerungSekunden, P3 = (short)0 };
        }

        public CANMsg GetShutdownMessage(short zehntelSekunden)
        {
            return new PeripherieBus.Contract.CANMsg { ID = 0x320, LEN = 0x6, P0 = (short)1, P1 = 0, P2 = zehntelSekunden };
        }

        public CANMsg GetJoystickPostitionChanged(double x, double y)
        {
            // The short casts truncate toward zero, so 12.9 becomes 12 and -3.7 becomes -3.
            return new PeripherieBus.Contract.CANMsg { ID = 0x50A, LEN = 0x06,
                           P0 = 0x01,
                           P1 = (short)x,
                           P2 = (short)y
                          };
        }

        public CANMsg GetFocusChanged(short proz)
        {
            // Among the 0x50B frames, P0 is the selector: 1 here, 2 in GetLichtChanged and 3 in
            // GetZusatzBeleuchtung. The value follows in P1.
            return new PeripherieBus.Contract.CANMsg { ID = 0x50B, LEN = 0x04, P0 = 0x01, P1 = proz };
        }

        public CANMsg GetOrtungssondeFahrwagen(short frequenz)
        {
            // Uses ID 0x223, unlike the two GetOrtungssonde overloads, which use 0x5B0.
            return new CANMsg { ID = 0x223, LEN = 0x0002, P0 = frequenz };
        }

        public CANMsg GetOrtungssonde(bool an)
        {
            // Both overloads write P0 of ID 0x5B0. This one sends 1 or 0, while the short overload
            // sends the frequency itself in the same field.
            return new CANMsg { ID = 0x5B0, LEN = 0x0002, P0 = (short)(an ? 1 : 0) };
        }

        public CANMsg GetOrtungssonde(short frequenz)
        {
            return new CANMsg { ID = 0x5B0, LEN = 0x0002, P0 = frequenz };
        }

        public CANMsg GetLichtChanged(short value)
        {
            return new CANMsg { ID = 0x50B, LEN = 0x04, P0 = 0x02, P1 = value };
        }

        public CANMsg GetJoystickPositionChangedHaltebetrieb(double x, double y)
        {
            return new PeripherieBus.Contract.CANMsg { ID = 0x30A, LEN = 0x08,
                           P0 = 0x01, P1 = (short)x, P2 = (short)y };
        }

        public CANMsg GetWeißabgleichMessage(bool isAuto)
        {
            // The flag is inverted: isAuto true sends 0, and false sends 1.
            return new PeripherieBus.Contract.CANMsg { ID = 0x511, LEN = 0x02, P0 = (short)(isAuto == true ? 0 : 1) };
        }

        public CANMsg GetKalibrierungMessage(short p)
        {
            return new PeripherieBus.Contract.CANMsg { ID = 0x591, LEN = 0x2, P0 = p };
        }
        public CANMsg GetLichtFahrwagenChanged(short value)
        {
            return new CANMsg { ID = 0x215, LEN = 0x02, P0 = value };
        }

        public CANMsg GetFocusFahrwagenChanged(int value)
        {
            // value is narrowed from int to short.
            return new CANMsg { ID = 0x217, LEN = 0x02, P0 = (short)value };
        }

        public CANMsg GetDeformationsmessung(bool aktiv)
        {
            // P0 reflects aktiv as 1 or 0, while P1 = 65 and P2 = 60 are the same in both states.
            CANMsg retMsg = new CANMsg
            {
                ID = 0x212,
                LEN = 6
            };

            if (aktiv)
            {
                retMsg.P0 = 1;
            }
            else
            {
                retMsg.P0 = 0;
            }

            retMsg.P1 = 65;
            retMsg.P2 = 60;

            return retMsg;

        }


        public CANMsg GetFernlichtFahrwagenMessage(short wert)
        {
            return new CANMsg { ID = 0x213, LEN = 0x2, P0 = wert };
        }

        public CANMsg GetFocusBildausschnitt(int x, int y)
        {
            return new CANMsg
            {
                ID = 0x211, LEN = 0x04,
                P0 = (short)x, P1 = (short)y };
        }

        public CANMsg GetCamRoverHubeinheitWinkelSetzen(double winkel)
        {
            // The angle is sent in tenths: 12.34 becomes 123.4, which the cast truncates to 123.
            return new CANMsg { ID = 0x20D, LEN = 0x2, P0 = (short)(winkel * 10.0) };
        }

        public CANMsg GetHubeinheitDurchmesser(double durchmesser)
        {
            // The cast drops the fraction, so 99.8 is sent as 99.
            return new CANMsg { ID = 0x20E, LEN = 0x02, P0 = (short)durchmesser };
        }



        public CANMsg GetZoomGeschwindigkeitMessage(short value)
        {
            return new CANMsg { ID = 0x250, LEN = 0x2, P0 = value };
        }

        public CANMsg GetLichtGeschwindigkeitMessage(short value)
        {
            // P1 is always -1 and only P0 varies. ID 0x251 is shared with GetLichtRelativMessage,
            // which puts a direction in P0 and a magnitude in P1.
            return new CANMsg { ID = 0x251, LEN = 0x4, P0 = value, P1 = -1 };
        }

        public CANMsg GetLichtRelativMessage(short relativ)
        {
            // Splits a signed step into a direction and a size. P0 is -100 for negative input and
            // 100 otherwise, and P1 is the magnitude. For example, -30 gives P0 = -100, P1 = 30,
            // and 0 gives P0 = 100, P1 = 0.
            CANMsg msg = new CANMsg();
            msg.ID = 0x251;
            msg.LEN = 0x4;
            if (relativ < 0)
            {
                msg.P0 = -100;
            }
            else
            {
                msg.P0 = 100;
            }

            // Math.Abs throws OverflowException for -32768, because its magnitude does not fit in
            // a short.
            msg.P1 = Math.Abs(relativ);

            return msg;
        }

        public CANMsg GetCamRoverHaspelGeschwindigkeit(double g)
        {
            // g is truncated to a short, and P1 is fixed at 1.
            return new CANMsg { ID = 0x22B, LEN = 0x2, P0 = (short)g, P1 = 1 };
        }

        public CANMsg GetCamRoverPositionAnfahrenKameraKopf(short drehWinkel, short schwenkWinkel, short aktPos)
        {
            // The two angles pass through unchanged, and P2 is aktPos multiplied by four, so 5
            // gives 20.
            return new CANMsg
                           {
                           ID = 0x218, LEN = 0x04,
                           P0 = drehWinkel,
                           P1 = schwenkWinkel,
                           P2 = (short)(4 * aktPos)
                           };
        }







        public CANMsg GetCamFlexModusMessage(CamFlexModus modus, double par1)
        {
            // Each handled mode writes ID 0x510 with its own payload, and par1 is read only for
            // PositionAnfahren. Any other mode returns a default-constructed CANMsg with nothing
            // assigned.
            switch (modus)
            {
                case CamFlexModus.Inaktiv:
                    // Inaktiv clears the four data bytes directly through DATA instead of through
                    // the P fields.
                    CANMsg m1 = new CANMsg(4);
                    m1.ID = 0x510;
                    m1.DATA[0] = 0x00;
                    m1.DATA[1] = 0x00;
                    m1.DATA[2] = 0x00;
                    m1.DATA[3] = 0x00;
                    return m1;
                case CamFlexModus.EndlageHoch:
                    CANMsg m2 = new CANMsg(4);
                    m2.ID = 0x510;
                    // EndlageHoch uses selector 5 in P0.
                    m2.P0 = 5;
                    m2.P1 = 0;
                    return m2;
                case CamFlexModus.PositionAnfahren:
                    CANMsg m3 = new CANMsg(6);
                    m3.ID = 0x510;
                    m3.P0 = 7;
                    m3.P1 = 0;
                    // Only an upper limit is applied, so 150 becomes 110. The cast then truncates,
                    // so 42.9 is sent as 42.
                    if (par1 > 110.0)
                    {
                        par1 = 110.0;
                    }
                    m3.P2 = (short)par1;
                    return m3;
                default:
                    return new CANMsg();
            }
        }

        public PeripherieBus.Contract.CANMsg GetZusatzBeleuchtung(double newLichtValProzent)
        {
            // Selector 3 on 0x50B, with the percentage truncated to a whole number in P1.
            return new PeripherieBus.Contract.CANMsg { ID = 0x50B, LEN = 0x04,
                           P0 = 0x03,
                           P1 = (short)newLichtValProzent };
        }
    }
}

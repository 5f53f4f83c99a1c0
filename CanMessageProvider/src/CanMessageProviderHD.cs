/*
 * Builds CANMsg frames for a second set of device commands. Each one is created through the
 * CANMsg(int) constructor with a per-command count, and the call's values are filled into P0–P3.
 * Like CanMessageProvider, it holds no state and sends nothing; callers pass the returned message
 * on. Most methods copy their arguments straight into the payload. The ones with logic turn speed
 * levels or percentages into a signed speed (GetVorschubDigitalHaspel), pack flags into a bit
 * field (GetK61HD_Kippen_Drehen), scale pixels to tenths, or choose the frame size from which
 * optional arguments are given.
 */
using PeripherieBus.Contract;
using System;


namespace CanMessageProvider
{
    public class CanMessageProviderHD : ICanMessageProviderHD
    {
        public PeripherieBus.Contract.CANMsg GetEasyKameraAn(int kamera)
        {
            // The int camera number is narrowed to short for P0.
            return new PeripherieBus.Contract.CANMsg(2)
            {
                ID = 0x10,
                P0 = (short)kamera
            };

        }

        /// <summary>
        /// Turns a speed request into a signed speed in P0 of a 2-byte 0x203 frame. In stufenlos
        /// mode, geschwindigkeit is a percentage of whichever maximum applies. Otherwise it is a
        /// level: 1 and 2 select a speed, and any other value leaves 0.
        /// </summary>
        public PeripherieBus.Contract.CANMsg GetVorschubDigitalHaspel(int geschwindigkeit, bool isVorwärts, short maxGeschwindigkeitRecord, bool isRecord, short maxGeschwindigkeitVorwärts,
                                                                        short maxGeschwindigkeitRückwärts, bool isStufenlos)
        {
            // This stays 0 unless a branch below assigns it, which is how an unrecognised level
            // ends up as a stop.
            short geschwindigkeitSend = 0;
            if (isStufenlos)
            {
                // isRecord takes precedence over direction. The product is formed in int and
                // divided by 100 with truncation, so a maximum of 301 at 50 % gives 15050 / 100 =
                // 150.
                if (isRecord)
                {
                    geschwindigkeitSend = (short)(maxGeschwindigkeitRecord * geschwindigkeit / 100);
                }
                else if (isVorwärts)
                {
                    geschwindigkeitSend = (short)(maxGeschwindigkeitVorwärts * geschwindigkeit / 100);
                }
                else
                {
                    geschwindigkeitSend = (short)(maxGeschwindigkeitRückwärts * geschwindigkeit / 100);
                }
            }
            else
            {
                short geschwindigkeitStufe1 = 0;
                short geschwindigkeitStufe2 = 0;
                if (isVorwärts)
                {
                    // Level 1 is two thirds of the direction's maximum, using integer division: a
                    // maximum of 300 gives 200, and 100 gives 66.
                    geschwindigkeitStufe1 = (short)((maxGeschwindigkeitVorwärts * 2) / 3);
                    geschwindigkeitStufe2 = maxGeschwindigkeitVorwärts; //der Höchstwert, wenn volle Fahrt gedrückt wurde

                }
                else
                {
                    geschwindigkeitStufe1 = (short)((maxGeschwindigkeitRückwärts * 2) / 3);
                    geschwindigkeitStufe2 = maxGeschwindigkeitRückwärts;
                }



                if (isRecord)
                {
                    // In record mode, levels 1 and 2 both give maxGeschwindigkeitRecord, so the
                    // two step values computed above go unused.
                    if (geschwindigkeit == 1 || geschwindigkeit == 2)
                    {
                        geschwindigkeitSend = maxGeschwindigkeitRecord;
                    }
                    else
                    {
                        //Halt
                    }
                }
                else
                {
                    if (geschwindigkeit == 1)
                    {
                        geschwindigkeitSend = geschwindigkeitStufe1;

                    }
                    else if (geschwindigkeit == 2)
                    {
                        geschwindigkeitSend = geschwindigkeitStufe2;
                    }
                    else
                    {
                        //Halt
                    }
                }

                // Only the stepped path negates for reverse, so level 1 backwards with a maximum
                // of 300 sends -200. The stufenlos path sends the scaled value without changing
                // its sign.
                if (isVorwärts == false)
                {
                    geschwindigkeitSend = (short)(geschwindigkeitSend * -1);
                }
            }


            return new CANMsg(2)
            {
                ID = 0x203,
                P0 = geschwindigkeitSend
            };

        }

        public CANMsg GetRohrsohleMitte(bool rohrsohleMitteAutomatik, short rohrsohleMitteFenster, short rohrsohleMitteGeschwindigkeitFaktor)
        {
            // The flag becomes 1 or 0, and the window and factor pass through in P1 and P2.
            return new CANMsg(6)
            {
                ID = 0x208,
                P0 = rohrsohleMitteAutomatik == true ? (short)1 : (short)0,
                P1 = rohrsohleMitteFenster,
                P2 = rohrsohleMitteGeschwindigkeitFaktor,
            };
        }

        public CANMsg GetVorschubSpreizerDigitalHaspel(short geschwindigkeit)
        {
            return new CANMsg(2)
            {
                ID = 0x205,
                P0 = geschwindigkeit
            };
        }


        public CANMsg SendDrehWinkelFallRohr(short drehWinkel)
        {
            // Like the Get methods, this only builds and returns the frame.
            return new CANMsg(2)
            {
                ID = 0x505,
                P0 = drehWinkel
            };
        }


        public CANMsg GetLaserAnMessage(short an)
        {
            // an is copied as given, so callers supply the on/off value themselves.
            return new CANMsg(2)
            {
                ID = 0x509,
                P0 = an
            };
        }

        public CANMsg GetFokusUndHelligkeit(short focus, short helligkeit)
        {
            // focus goes into P0 and helligkeit into P1.
            return new CANMsg(4)
            {
                ID = 0x513,
                P0 = focus,
                P1 = helligkeit
            };
        }


        public CANMsg GetLichtSteuerung(short modus, short belichtungszeit, short ledFern, short ledNah)
        {
            // The parameter order differs from the payload order: ledNah goes into P2 and ledFern
            // into P3.
            return new CANMsg(8)
            {
                ID = 0x669,
                P0 = modus,
                P1 = belichtungszeit,
                P2 = ledNah,
                P3 = ledFern
            };
        }

        public CANMsg GetBelichtungszeit(short? ms)
        {
            // Shares ID 0x669 with GetLichtSteuerung, where P0 is the modus. Null sends P0 = 0 and
            // leaves P1 unassigned. A value sends P0 = 2 with the time in P1, so 40 gives P0 = 2,
            // P1 = 40.
            var msg = new CANMsg(4)
            {
                ID = 0x669,
            };
            if (ms.HasValue == false)
            {
                msg.P0 = 0;
            }
            else
            {
                msg.P0 = 2;
                msg.P1 = ms.Value;
            }

            return msg;
        }




        public CANMsg GetCamFlexHD_Schwenken(short richtungswinkel, short knickwinkelHinten, short knickwinkelVorne, short bildShift)
        {
            // The direction, both knick angles and the shift are copied into P0–P3 in parameter
            // order.
            return new CANMsg(8)
            {
                ID = 0x517,
                P0 = richtungswinkel,
                P1 = knickwinkelHinten,
                P2 = knickwinkelVorne,
                P3 = bildShift
            };
        }

        public CANMsg GetCamFlexHD_Schwenken_Neu(short richtungsWinkel, short knickWinkelGesamt, short shiftRichtungWinkel, short bildShiftPixel)
        {
            // A second Schwenken layout on its own ID, 0x51C. It carries a total knick angle and a
            // shift direction in place of the separate rear and front angles sent on 0x517.
            return new CANMsg(8)
            {
                ID = 0x51C,
                P0 = richtungsWinkel,
                P1 = knickWinkelGesamt,
                P2 = shiftRichtungWinkel,
                P3 = bildShiftPixel
            };
        }

        public CANMsg GetK61HD_Kippen_Drehen(short kippWinkelZehntelGrad, short drehWinkelZehntelGrad, bool nurMechanisch, bool kameraDeaktivieren, bool resetInShift = false, bool reset = false)
        {
            // Each flag lands on its own bit, so adding them equals OR-ing them. nurMechanisch
            // with reset gives 1 + 4 = 5 in P2, and resetInShift alone gives 2.
            int nurMechanischI = nurMechanisch == true ? 1 : 0;
            int resetInShiftI = resetInShift == true ? 1 << 1 : 0;
            int resetI = reset == true ? 1 << 2 : 0;
            short all = (short)(nurMechanischI + resetInShiftI + resetI);
            return new CANMsg(8)
            {
                ID = 0x506,
                P0 = kippWinkelZehntelGrad, //restliche Kippwinkel für mechanische Bewegung  
                P1 = drehWinkelZehntelGrad,
                P2 = all, // Bit0 Nur mechanisch, Bit1 reset in shift, Bit2 normaler Reset
                P3 = (short)(kameraDeaktivieren == true ? 1 : 0)
            };

        }


        public CANMsg GetK61HD_LaserkorrekturpunkteAbfragen()
        {

            // A zero-length request frame identified by its ID alone.
            return new CANMsg(0)
            {
                ID = 0x788
            };
        }

        public CANMsg SetK61HD_Laserkorrekturpunkte(short mm1, short mm2, float pixel1, float pixel2)
        {

            // The pixel values are sent in tenths and rounded with Math.Round's default to-even
            // rule, so 12.34 gives 123. ID 0x57F is also built by GetBildshiftOffsetKalibrieren
            // with a 4-byte layout.
            return new CANMsg(8)
            {

                ID = 0x57F,
                P0 = mm1,
                P1 = mm2,
                P2 = (short)(Math.Round(pixel1 * 10)),
                P3 = (short)(Math.Round(pixel2 * 10))
            };
        }


        public CANMsg GetK61HD_BildRotation(short rotationsWinkelZehntelGrad, short? planVerdrehungZehntelGrad = null, bool? isInFallRohrModus = null)
        {
            CANMsg msg = new CANMsg(6)
            {
                ID = 0x507,
                P0 = rotationsWinkelZehntelGrad //Zehntel-Grad
            };


            // P1 and P2 are written only when their optional arguments are given; otherwise they
            // keep whatever the new CANMsg(6) holds.
            if (planVerdrehungZehntelGrad.HasValue)
            {
                msg.P1 = planVerdrehungZehntelGrad.Value; //0.1°-Schritte
            }
            if (isInFallRohrModus.HasValue)
            {
                msg.P2 = (short)(isInFallRohrModus.Value == true ? 1 : 0); //UmrechnungBildhöhe
            }
            return msg;
        }

        public CANMsg K61HD_MotorRotationSetzen(short rotationGrad, short motorSteigungZehntelGrad)
        {
            var ret = new CANMsg(4);
            ret.ID = 0x508;
            ret.P0 = rotationGrad;//Ganze Grad
            ret.P1 = motorSteigungZehntelGrad; //Zehntel Grad

            return ret;
        }

        public CANMsg GetCameraFlashMode(short mode, short? fernlichtModus)
        {
            // Without fernlichtModus the frame is 2 bytes carrying only mode. With it, the frame
            // is 4 bytes and adds the value in P1.
            if (fernlichtModus.HasValue == false)
            {
                return new CANMsg(2)
                {
                    ID = 0x518,
                    P0 = mode
                };
            }
            return new CANMsg(4)
            {
                ID = 0x518,
                P0 = mode,
                P1 = fernlichtModus.Value
            };
        }

        public CANMsg GetBelichtungsZeitLaserModus(short licht)
        {
            return new CANMsg(2)
            {
                ID = 0x519,
                P0 = licht
            };
        }

        public CANMsg SendHelligkeitsHistrogrammInfos(short posX, short posY, short zoomFaktorHD, short kameraModus)
        {
            // Position, zoom factor and camera mode fill all four words in parameter order.
            return new CANMsg(8)
            {
                ID = 0x51A,
                P0 = posX,
                P1 = posY,
                P2 = zoomFaktorHD,
                P3 = kameraModus
            };
        }


        public PeripherieBus.Contract.CANMsg GetK60HDSChwenkOffsetSpeichern()
        {
            // A zero-length frame; the ID alone carries the command.
            return new PeripherieBus.Contract.CANMsg(0)
            {
                ID = 0x578
            };
        }

        public CANMsg GetFokusKalibrieren(short minValue, short defaultValue, short maxValue, short helligkeit)
        {
            // min, default and max fill P0–P2, and helligkeit fills P3, using all 8 bytes.
            return new PeripherieBus.Contract.CANMsg(8)
            {
                ID = 0x579,
                P0 = minValue,
                P1 = defaultValue,
                P2 = maxValue,
                P3 = helligkeit
            };
        }

        public CANMsg GetKalibrierungswerteFokusLicht()
        {

            // No P field is assigned; only the ID is set on the 2-byte frame.
            return new PeripherieBus.Contract.CANMsg(2)
            {
                ID = 0x57B,
            };
        }

        public CANMsg GetSetzeFokusAbsolut(short focusAbsolut)
        {
            return new PeripherieBus.Contract.CANMsg(2)
            {
                ID = 0x57C,
                P0 = focusAbsolut
            };
        }

        public CANMsg GetAutoFokusHDKamera(int x, int y)
        {
            // LEN is set to 4 explicitly on top of the constructor count of 4, and x and y are
            // narrowed to short.
            return new PeripherieBus.Contract.CANMsg(4)
            {
                ID = 0x57D,
                LEN = 4,
                P0 = (short)x,
                P1 = (short)y
            };
        }

        public CANMsg GetBildshiftOffsetKalibrieren(double x, double y)
        {
            // The short casts truncate both coordinates to whole numbers.
            return new PeripherieBus.Contract.CANMsg(4)
            {
                ID = 0x57F,
                P0 = (short)x,
                P1 = (short)y
            };
        }

        public CANMsg GetCamFlexHDNeigungKalibrieren()
        {
            return new PeripherieBus.Contract.CANMsg(2) { ID = 0x593 };
        }

        public CANMsg GetTypDigitalHaspelSetzen(byte letztesByteIPAdresse)
        {
            // The byte widens to short without change, so P0 is always in 0..255.
            return new PeripherieBus.Contract.CANMsg(2)
                          {
                          ID = 0x5FF,
                          P0 = (short)letztesByteIPAdresse };
        }

        public CANMsg GetDigitalHaspelStromMessage(bool stromAn)
        {
            return new PeripherieBus.Contract.CANMsg(2)
                          {
                          ID = 0x603,
                          P0 = (short)(stromAn == true ? 1 : 0) };
        }

        public CANMsg GetResetMessageCamFlexHD()
        {
            // ID 0x794 is also built by GetEntlastenMessageCamFlexHD with P0 of 1 or 2. P0 = 0 is
            // what marks this frame as the reset.
            return new PeripherieBus.Contract.CANMsg(2) { ID = 0x794, P0 = 0 };
        }

        public CANMsg GetEntlastenMessageCamFlexHD(bool entlasten)
        {
            var msg = new CANMsg(2) { ID = 0x794 };
            // entlasten true sends 1 and false sends 2, so neither state uses the reset value 0 on
            // the same ID.
            if (entlasten)
            {
                msg.P0 = 1;
            }
            else
            {
                msg.P0 = 2;
            }
            return msg;
        }

        public PeripherieBus.Contract.CANMsg GetLaserModeOn()
        {
            // Zero-length frames on 0x50E and 0x50F, the same IDs that CanMessageProvider uses in
            // GetLaserAnMessage and GetLasermessungAbbruch.
            return new PeripherieBus.Contract.CANMsg(0)
            {
                ID = 0x50E
            };
        }

        public PeripherieBus.Contract.CANMsg GetLaserModeOff()
        {
            return new PeripherieBus.Contract.CANMsg(0)
            {

                ID = 0x50F,
            };
        }

        public CANMsg GetPushBuddyGeschwindigkeit(int geschwindigkeit, byte spreizerRichtung, bool radioAktiv)
        {

            CANMsg msg = new CANMsg(8)
            {
                ID = 0x21
            };

            // geschwindigkeit is narrowed from int to short and spreizerRichtung widens from byte.
            // radioAktiv becomes 1 or 0 in P2, and P3 is not assigned.
            msg.P0 = (short)geschwindigkeit;
            msg.P1 = (short)spreizerRichtung;
            if (radioAktiv == true)
            {
                msg.P2 = 1;
            }
            else
            {
                msg.P2 = 0;
            }

            return msg;
        }

        public CANMsg SetKameraAuflösung(short id)
        {
            // P0 is fixed at 1 and the resolution id goes into P1. P2 and P3 are not assigned.
            return new CANMsg(8)
            {
                ID = 0x57E,
                P0 = (short)1,
                P1 = id
            };
        }
    }
}

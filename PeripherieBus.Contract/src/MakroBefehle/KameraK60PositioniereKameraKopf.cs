/*
 * Moves the camera head to given turn and swivel angles, sets focus and light, and lets the caller
 * poll until the head is near the target. SendeCanBefehle acts only on a CCanBus peripheral. It
 * sends focus and brightness through the HD message provider, copies both values into the
 * peripheral's focus and light objects, and sends the position command through the standard
 * provider. Both messages carry IPAdresse, which is read at send time.
 */
using System;
using PeripherieBus.Contract.ASCII_Commands;

namespace PeripherieBus.Contract.MakroBefehle
{
    public class KameraK60PositioniereKameraKopf : IMakroBefehl, IMakroBefehl_Digital
    {
        private IPeripherie _peripherie;
        private ICanMessageProvider _canMessageProvider;

        private readonly double _drehWinkel;
        private readonly double _schwenkWinkel;
        private readonly int _licht;
        private readonly int _fokus;

        public int Fokus
        {
            get
            {
                return _fokus;
            }
        }

        private IP_Devices _ipAdresse;

        public KameraK60PositioniereKameraKopf(double drehWinkel, double schwenkWinkel, int licht, int fokus)
        {
            _drehWinkel = drehWinkel;
            _schwenkWinkel = schwenkWinkel;
            _licht = licht;
            _fokus = fokus;
        }

        public void SetPeripherie(IPeripherie peripherie, ICanMessageProvider canMessageProvider, ICanMessageProviderHD canMessageProviderHD)
        {
            _peripherie = peripherie;
            _canMessageProvider = canMessageProvider;
        }

        public void SendeCanBefehle()
        {
            if (_peripherie is CCanBus)
            {
                var canBus = _peripherie;
                // The HD provider comes from the peripheral itself, not from the argument passed
                // to SetPeripherie.
                var focusMsg = _peripherie.CanMessageProviderHD.GetFokusUndHelligkeit((short)_fokus, (short)_licht);

                focusMsg.IP_ADDRESS = (uint)IPAdresse;
                _peripherie.SendToCan(focusMsg);

                if (_peripherie.KameraFocus != null)
                {
                    _peripherie.KameraFocus.Focus = _fokus;
                }

                if (_peripherie.KameraLicht != null)
                {
                    _peripherie.KameraLicht.Licht = _licht;
                }

                // The angles are cast to short, which drops any fraction: 452.7 is sent as 452.
                var positionAnfahrenMsg = _canMessageProvider.GetPositionAnfahrenMessage((short) _drehWinkel, (short) _schwenkWinkel);
                positionAnfahrenMsg.IP_ADDRESS = (uint)IPAdresse;
                _peripherie.SendToCan(positionAnfahrenMsg);
            }
        }

        public bool Wait
        {
            get
            {
                if (_peripherie.KameraSchwenkPos != null)
                {
                    // The constructor angles are divided by 10 before they are compared with the
                    // reported angles, so 450 matches a reported 45.0.
                    var deltaDreh = _peripherie.KameraSchwenkPos.DrehWinkel - (_drehWinkel / 10.0);
                    var deltaSchwenk = _peripherie.KameraSchwenkPos.SchwenkWinkel - (_schwenkWinkel / 10.0);

                    // Waiting ends when both deltas are under 2.0, or once WaitCount reaches 30
                    // regardless of position, since && binds tighter than ||. Example: target
                    // 450/300 with reported 44.0/31.5 gives deltas 1.0 and 1.5, so waiting ends.
                    if (Math.Abs(deltaDreh) < 2.0 && Math.Abs(deltaSchwenk) < 2.0 || WaitCount >= 30)
                        return false;

                    return true;
                }
                // Without a swivel position source there is nothing to compare, so the macro
                // reports itself done.
                return false;
            }
        }

        public int WaitCount { get; set; }
        public bool IsAbbruch { get; set; }

        public bool IsCameraMoveMakro
        {
            get
            {
                return true;

            }
        }

        public bool IsRoverMoveMakro
        {
            get
            {
                return false;

            }
        }

        public IP_Devices IPAdresse
        {
            get { return _ipAdresse; }
            set
            {
                _ipAdresse = value;
            }
        }
    }
}

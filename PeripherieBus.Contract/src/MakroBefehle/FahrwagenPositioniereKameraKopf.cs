/*
 * Sets light, focus and zoom of the rover camera and, when a target direction is given, sends it
 * as a head steering command. SendeCanBefehle acts only on a CCanBus peripheral and sends its
 * messages in a fixed order: light, absolute focus, zoom, then head direction. Alongside the
 * messages it updates the rover's computed zoom factor and the light value held by the peripheral.
 * Wait then polls the rover until the head reports the target direction or the wait counter
 * reaches 30.
 */
using System;
using System.Windows.Media.Media3D;
using PeripherieBus.Contract.ASCII_Commands;

namespace PeripherieBus.Contract.MakroBefehle
{
    public class FahrwagenPositioniereKameraKopf : IMakroBefehl, IMakroBefehl_Digital
    {
        private IPeripherie _peripherie;
        private ICanMessageProvider _canMessageProvider;

        private Vector3D? _zielVektor;

        private readonly int _licht;
        private readonly int _fokus;
        private readonly int _zoomAnalog;
        /// <summary>
        /// Not readonly, because SendeCanBefehle raises it to at least 100 and keeps that value.
        /// </summary>
        private int _zoomDigital;

        private IP_Devices _ipAdresse;

        public FahrwagenPositioniereKameraKopf(Vector3D? zielVektor, int licht, int fokus, int zoomAnalog, int zoomDigital)
        {
            _zielVektor = zielVektor;
            _licht = licht;
            _fokus = fokus;
            _zoomAnalog = zoomAnalog;
            _zoomDigital = zoomDigital;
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
                _peripherie.SendToCan(_canMessageProvider.GetFahrwagenLicht((short)_licht));
                _peripherie.SendToCan(_canMessageProvider.GetFahrwagenFocusAbsolut((short)_fokus, 100));

                // Example: a digital zoom of 40 is sent as 100, while 250 stays 250.
                if (_zoomDigital < 100)
                    _zoomDigital = 100;
                
                _peripherie.SendToCan(_canMessageProvider.GetFahrwagenZoom((short)_zoomAnalog, (short)_zoomDigital));

                if (_peripherie.FahrwagenRenveno != null)
                {
                    var fk = _peripherie.FahrwagenRenveno as FahrwagenRenveno;
                    if (fk != null)
                    {
                        // The factor is rounded with Math.Round, whose default midpoint rule turns
                        // 12.5 into 12 and 13.5 into 14, and is then cast to short.
                        var berechneterZoomFaktor = fk.BerechneZoomFaktor(_zoomAnalog, _zoomDigital);
                        fk.ZoomFaktorExact = (short)System.Math.Round(berechneterZoomFaktor, 0);
                    }
                }

                if (_peripherie.KameraLicht != null)
                {
                    _peripherie.KameraLicht.Licht = _licht;
                }

                // Components are truncated toward zero, so 12.9 is sent as 12 and -3.7 as -3.
                if (_zielVektor != null && _peripherie.FahrwagenRenveno != null)
                {
                    _peripherie.SendToCan(_canMessageProvider.GetKameraSteuerModus((int)_zielVektor.Value.X,
                        (int)_zielVektor.Value.Y,
                        (int)_zielVektor.Value.Z));
                }
            }
        }

        public bool Wait
        {
            get
            {
                // Reports done when there is no rover, the target is null or the rover is not the
                // concrete FahrwagenRenveno. Otherwise waiting ends once ZielErreicht is set and
                // every head component matches the target, where a difference below double.Epsilon
                // holds only for equal values, or once WaitCount reaches 30.
                if (_peripherie.FahrwagenRenveno != null)
                {
                    var fk = _peripherie.FahrwagenRenveno as FahrwagenRenveno;
                    if (_zielVektor == null || fk == null || (fk.ZielErreicht && Math.Abs(_zielVektor.Value.X - fk.KopfRichtungX) < double.Epsilon
                         && Math.Abs(_zielVektor.Value.Y - fk.KopfRichtungY) < double.Epsilon &&
                          Math.Abs(_zielVektor.Value.Z - fk.KopfRichtungZ) < double.Epsilon) || WaitCount >= 30)
                        return false;

                    return true;
                }
                return false;
            }
        }

        public int WaitCount { get; set; }
        public bool IsAbbruch { get; set; }
        public bool IsAusrichten { get; set; }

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

using System;
using System.Timers;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Digitale Haspel im Kameranetz (10.10.1.x, Vorschub 10.10.11.x). Sie meldet ihren Stand über
    /// 1809/1536/1811; bleibt die Meldung aus, gilt sie nicht mehr als verfügbar (CheckHaspelVerfügbar,
    /// vom Wächter in CCanBus jede Sekunde gefragt). Mit Bus (Vorschub) sendet sie beim Setzen der
    /// Adresse den Haspeltyp (0x5FF) und alle 100 ms eine neue oder neu gesetzte Vorschubgeschwindigkeit (0x203)
    /// und Spreizerrichtung (0x205) an ihre Adresse.
    /// </summary>
    public class StationierungRenvenoDigital : StationierungRenveno, IDigitalKey, IDisposable
    {
        private const int SENDE_INTERVALL_MS = 100;
        private const double HASPEL_TIMEOUT_SEKUNDEN = 3;

        private readonly IPeripherie _bus;
        private readonly object _sendeLock = new object();
        private Timer _sendeTimer;
        private IP_Devices _ipAdresse;
        private DateTime _letzteMeldung = DateTime.UtcNow;
        private decimal? _wunschStationierung;
        private byte? _letzteSpreizerRichtung;
        private int _letzteGeschwindigkeit;

        public StationierungRenvenoDigital()
        {
        }

        public StationierungRenvenoDigital(IPeripherie peripherie)
        {
            _bus = peripherie;
            if (_bus != null)
            {
                _sendeTimer = new Timer(SENDE_INTERVALL_MS);
                _sendeTimer.Elapsed += (s, e) => SendeVorschub();
                _sendeTimer.Start();
            }
        }

        /// <summary>
        /// Adresse der Haspel. Beim Wechsel wird ihr mit 0x5FF das letzte Adressbyte als Typ gesendet.
        /// </summary>
        public IP_Devices IPAdresse
        {
            get { return _ipAdresse; }
            set
            {
                if (_ipAdresse != value)
                {
                    _ipAdresse = value;
                    OnPropertyChanged(nameof(IPAdresse));
                    SendeHaspelTyp();
                }
            }
        }

        public int IpAdressNumber => (int)_ipAdresse;

        public int Seriennummer { get; set; }

        public bool IsHaspelProgrammierenAktiv { get; set; }

        /// <summary>
        /// Stationierung, mit der die neue Haspel weiterzählen soll (der Stand der vorigen
        /// Stationierung). Die erste Meldung setzt den Offset entsprechend.
        /// </summary>
        public decimal WunschStationierung
        {
            get { return _wunschStationierung ?? StationierungMeter; }
            set { _wunschStationierung = value; }
        }

        public DateTime LetzteMeldung => _letzteMeldung;

        public override void SetStationierungHaspel(decimal value)
        {
            _letzteMeldung = DateTime.UtcNow;
            base.SetStationierungHaspel(value);
            if (_wunschStationierung.HasValue)
            {
                var wunsch = _wunschStationierung.Value;
                _wunschStationierung = null;
                SetStationierungMeter(wunsch);
            }
        }

        /// <summary>
        /// Die Haspel ist verfügbar, solange ihre letzte Meldung (oder das Anlegen) höchstens
        /// 3 s zurückliegt. Ohne Bild wird sie nur gehalten, solange sie weiter meldet.
        /// </summary>
        public bool CheckHaspelVerfügbar(bool isBildDa)
        {
            return (DateTime.UtcNow - _letzteMeldung).TotalSeconds <= HASPEL_TIMEOUT_SEKUNDEN;
        }

        public override void Send48VAusschalten()
        {
            base.Send48VAusschalten();
            if (_bus != null && _ipAdresse != IP_Devices.NONE)
            {
                _bus.SendDigitalHaspelStrom(false, _ipAdresse);
            }
        }

        private void SendeHaspelTyp()
        {
            OnHaspelDigitalTypSetzen();
            var provider = _bus?.CanMessageProviderHD;
            if (provider == null || _ipAdresse == IP_Devices.NONE)
            {
                return;
            }

            var msg = provider.GetTypDigitalHaspelSetzen((byte)((uint)_ipAdresse & 0xFF));
            msg.IP_ADDRESS = (uint)_ipAdresse;
            _bus.SendToCan(msg);
        }

        /// <summary>
        /// Sendet die Vorschubgeschwindigkeit, wenn sie sich seit dem letzten Senden geändert hat
        /// (StationierungRenvenoDigitalVorschub.GeschwindigkeitChanged), und die Spreizerrichtung bei
        /// einer Änderung.
        /// </summary>
        protected void SendeVorschub()
        {
            var vorschub = this as StationierungRenvenoDigitalVorschub;
            var provider = _bus?.CanMessageProviderHD;
            if (vorschub == null || provider == null)
            {
                return;
            }

            lock (_sendeLock)
            {
                var geschwindigkeit = vorschub.Geschwindigkeit;
                if (vorschub.GeschwindigkeitChanged || geschwindigkeit != _letzteGeschwindigkeit)
                {
                    vorschub.GeschwindigkeitChanged = false;
                    _letzteGeschwindigkeit = geschwindigkeit;
                    var msg = provider.GetVorschubDigitalHaspel(geschwindigkeit, vorschub.IsVorwärts,
                        (short)vorschub.MaxGeschwindigkeitRecord, vorschub.IsRecord,
                        (short)vorschub.MaxGeschwindigkeitVorwärts, (short)vorschub.MaxGeschwindigkeitRückwärts,
                        vorschub.IsStufenlos);
                    msg.IP_ADDRESS = (uint)_ipAdresse;
                    _bus.SendToCan(msg);
                }

                var spreizer = vorschub.SpreizerRichtung;
                if (_letzteSpreizerRichtung != spreizer && (_letzteSpreizerRichtung.HasValue || spreizer != 0))
                {
                    _letzteSpreizerRichtung = spreizer;
                    var msg = provider.GetVorschubSpreizerDigitalHaspel(spreizer);
                    msg.IP_ADDRESS = (uint)_ipAdresse;
                    _bus.SendToCan(msg);
                }
            }
        }

        public virtual void Dispose()
        {
            if (_sendeTimer != null)
            {
                _sendeTimer.Stop();
                _sendeTimer.Dispose();
                _sendeTimer = null;
            }
        }
    }
}

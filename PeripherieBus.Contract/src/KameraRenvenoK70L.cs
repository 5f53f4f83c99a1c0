using System;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// K70 mit Lasermessung (Meldung 1805, Bit 1). LasermessungStart schaltet den Laser ein (0x50E),
    /// LasermessungAbbruch bricht ab (0x50F); das Ergebnis meldet die Auswertung über
    /// OnLasermessungFertig.
    /// </summary>
    public class KameraRenvenoK70L : KameraRenvenoK70, IKameraLasermessung
    {
        private bool _isLaserAn;
        private bool _isSingle;

        public KameraRenvenoK70L(IPeripherie peripherie) : base(peripherie)
        {
        }

        public event Action LasermessungFertig;

        public event Action<double> FindeLaserpunkt;

        /// <summary>
        /// Zuletzt gemessener Laserabstand in mm (0 bis zur ersten Messung).
        /// </summary>
        public float AbstandLaserInMM { get; set; }

        public bool IsLaserAn => _isLaserAn;

        public bool IsLasermessungAktiv { get; private set; }

        public void LasermessungStart()
        {
            _isSingle = false;
            StarteMessung();
        }

        public void LasermessungSingleStart()
        {
            _isSingle = true;
            StarteMessung();
        }

        private void StarteMessung()
        {
            IsLasermessungAktiv = true;
            SetLaser(true);
            FindeLaserpunkt?.Invoke(AbstandLaserInMM);
        }

        public void LasermessungAbbruch()
        {
            IsLasermessungAktiv = false;
            _isLaserAn = false;
            bd.SendToCan(_canMessageProvider.GetLasermessungAbbruch());
        }

        /// <summary>
        /// Ergebnis einer Testmessung: bei Erfolg ist die Messung fertig, sonst wird bei einer
        /// laufenden (nicht einzelnen) Messung erneut gesucht.
        /// </summary>
        public void LasermessungTest(bool result)
        {
            if (result)
            {
                OnLasermessungFertig();
            }
            else if (IsLasermessungAktiv && !_isSingle)
            {
                FindeLaserpunkt?.Invoke(AbstandLaserInMM);
            }
        }

        public void SetLaser(bool val)
        {
            _isLaserAn = val;
            bd.SendToCan(val ? _canMessageProvider.GetLaserAnMessage() : _canMessageProvider.GetLasermessungAbbruch());
        }

        public void OnLasermessungFertig()
        {
            IsLasermessungAktiv = false;
            if (_isLaserAn)
            {
                SetLaser(false);
            }

            LasermessungFertig?.Invoke();
        }
    }
}

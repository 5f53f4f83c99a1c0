/*
 * Stores the last mode, starting at AUS, and raises ModusChanged with the new mode and frequency
 * only when the mode differs, so a frequency change alone is not passed on.
 */
namespace PeripherieBus.Contract
{
    using System;

    public class Ortungssonde
    {
        private readonly IPeripherie _peripherie;

        private OrtungssondeModus _aktMode = OrtungssondeModus.AUS;

        public event Action<OrtungssondeModus, short> ModusChanged;

        public Ortungssonde(IPeripherie peripherie)
        {
            if (peripherie == null)
                throw new ArgumentNullException("peripherie");
            _peripherie = peripherie;
        }

        public void SetModus(OrtungssondeModus modus, short frequenz)
        {
            if (modus == _aktMode) return;

            ModusChanged?.Invoke(modus, frequenz);
            _aktMode = modus;
        }
    }
}

namespace PeripherieBus.Contract
{
    using System;
    using PeripherieBus.Contract.MakroBefehle;

    /// <summary>
    /// Analoge Kamera...
    /// </summary>
    [Obsolete("Analoge Kamera...")]
    public class KameraRenvenoK60 : KameraRenvenoK70L
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="KameraRenvenoK60"/> class.
        /// </summary>
        /// <param name="peripherie"></param>
        public KameraRenvenoK60(IPeripherie peripherie) : base(peripherie)
        {
        }

        public override void MakroMuffeAbfahren()
        {
            var makroPri = bd as IMakro;

            makroPri?.AddMakro(new KameraK70VertikalerKreis(2 / 0.1, this));
        }
    }
}

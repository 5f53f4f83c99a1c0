/*
 * Declares two read-only decimal offsets and a bool switch, MuffeAmBodenAnschauen.
 */
namespace PeripherieBus.Contract
{
    public interface INennweiteAnMuffe
    {
        decimal NennweiteAnMuffeZusätzlicherOffset { get; }
        decimal OffsetNachUntenInMeter { get; }
        void MuffeAmBodenAnschauen(bool value);
    }
}

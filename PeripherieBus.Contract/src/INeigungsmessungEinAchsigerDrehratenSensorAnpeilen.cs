/*
 * Extends Neigung and Kreisel measurement with an Uhrzeit Blickwinkel, a settable Bereich and
 * BlickwinkelBereich, and an event that reports both. The enum holds range names valued 0 to 5,
 * followed by directions from GERADE_AUS (6) to UNTEN_RECHTS (14), so an unset BlickwinkelBereich
 * is ERSTER_180.
 */
namespace PeripherieBus.Contract
{
    #region Enums
    public enum BlickwinkelBereiche
    {
        ERSTER_180,
        DURCH_180,
        SECHS_UHR_BIS_SECHS_UHR,
        ZWÖLF_UHR_BIS_ZWÖLF_UHR,
        SCHON_VORHER,
        NOCH_ZEIT,
        // Viewing direction from GetBlickwinkelBereich
        GERADE_AUS,
        RECHTS,
        OBEN_RECHTS,
        OBEN,
        OBEN_LINKS,
        LINKS,
        UNTEN_LINKS,
        UNTEN,
        UNTEN_RECHTS
    }

    #endregion

    #region Delegates

    /// <summary>
    /// Passes the int Bereich and the enum value together, so a handler gets both without reading
    /// the properties.
    /// </summary>
    public delegate void EventVermessenBereichChange(int bereich, BlickwinkelBereiche blickwinkelBereich);

    #endregion
    public interface INeigungsmessungEinAchsigerDrehratenSensorAnpeilen : INeigungsmessungAnpeilen, IEinAchsigerDrehratenSensorAnpeilen
    {
        int UhrzeitKameraBlickwinkel { get; }

        BlickwinkelBereiche BlickwinkelBereich { get; set; }

        int Bereich { get; set; }

        event EventVermessenBereichChange VermessenBereichChange;

    }
}

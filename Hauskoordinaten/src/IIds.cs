/*
 * Common view of an entry that links districts, municipalities and postcodes by id, plus the
 * SearchTyp values naming the kinds of search.
 */
using System.Collections.Generic;

namespace Hauskoordinaten
{
    public interface IIds
    {
        Dictionary<int, Ortsteil> Ortsteile { get; }
        Dictionary<int, Gemeinde> Gemeinden { get; }
        Dictionary<int, Plz> Postleitzahlen { get; }

        bool Correct(int plzId, int gemeindeId, int ortsteilId);

        string AnzeigeText { get; }
    }

    public enum SearchTyp
    {
        None,
        PostleitzahlenGemeindenOrte,
        StrassenHausnummern,
        Adresse,
        Adressen
    }
}

/*
 * Contract for an address search service whose search methods all return void, so results can only
 * reach callers through the four events; it also requires disposal through IDisposable.
 */
using System;
using System.Collections.Generic;

namespace Hauskoordinaten
{
    public interface IHauskoordinaten : IDisposable
    {
        event Action<List<IIds>> SearchFinished;
        event Action<SortedDictionary<int, Strasse>> SearchStrasseFinished;
        event Action<List<AdressResult>> SearchAdressFinished;
        event Action SearchUpdateUmkreissucheFinished;

        void Search(string search);
        void Search(string search, IIds ids);
        void Search(IIds selectedPostleitzahlGemeindeOrtsteil, Strasse selectedStrasse, Hausnummer selectedHausnummer);
        void Search(double utmo, double utmn, double radius);
        void SetUmkreissuche(double utmo, double utmn, double radius);
        void ResetUmkreissuche();

        SearchTyp LastSearchTyp { get; set; }
    }
}

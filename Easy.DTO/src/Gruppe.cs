/*
 * Named group of Eintrag labels in an observable collection that starts null.
 */
using System.Collections.ObjectModel;

namespace Easy.DTO
{
    public class Gruppe
    {
        public ObservableCollection<Eintrag> Einträge;
        public string Bezeichnung;
    }
}

/*
 * Named list of Gruppe objects, observable so changes raise notifications; it starts null.
 */
using System.Collections.ObjectModel;

namespace Easy.DTO
{
    public class Storage
    {
        public string Bezeichnung;
        public ObservableCollection<Gruppe> Gruppen;
    }
}

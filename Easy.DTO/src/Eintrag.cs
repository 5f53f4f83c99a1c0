/*
 * Carries one text label; Gruppe collects these in an observable list.
 */
namespace Easy.DTO
{
    public class Eintrag
    {
        public string Bezeichnung;
    }
}

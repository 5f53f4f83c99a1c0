/*
 * Holds one Bezeichnung string, listed in GruppeViewModel.Einträge.
 */
namespace CamEasy.ViewModels
{
    public class EintragViewModel
    {
        public string Bezeichnung { get; set; }
    }

}

/*
 * Holds a group label plus an observable list of EintragViewModel entries; Bezeichnung raises no
 * change notification.
 */
using System.Collections.ObjectModel;


namespace CamEasy.ViewModels
{
	public class GruppeViewModel
	{

		#region private Fields
		#endregion private Fields

		#region ctor

		public GruppeViewModel()
		{

		}

		#endregion ctor

		#region public Properties
		public string Bezeichnung { get; set; }

		/// <summary>
		/// Get-only, so the collection instance is never replaced; only its contents change.
		/// </summary>
		public ObservableCollection<EintragViewModel> Einträge { get; } = new
			ObservableCollection<EintragViewModel>();
		#endregion public Properties
	}


}

/*
 * Screen for entering a free-text finding. It takes a photo, can open it in EditFotoViewModel for
 * drawing, and reads a clock range from the embedded VonPunktBisPunktViewModel. Ok raises
 * FeststellungChanged with the start position, the optional end position and the photo file;
 * Abbruch raises AbbruchFeststellung.
 */
using System;
using Caliburn.Micro;
using Action = System.Action;
using System.Windows;
using pelriRel;
using CamEasy.Helpers;
using Easy.DTO;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.IO;
using System.Threading.Tasks;

namespace CamEasy.ViewModels
{
	public class FreierTextViewModel : Screen
	{
		#region private Fields
		private string _speicherPfad;
		private int _uhrzeitVon;
		private int? _uhrzeitBis;
		private string _headerName;
		#endregion private Fields

		#region public properties

		public BitmapImage ImageSource { get; internal set; }

		public FileInfo ImageSourceName { get; set; }

		public string HeaderName
		{
			get { return this._headerName; }
			set
			{
				if(this._headerName != value)
				{
					this._headerName = value;
					this.NotifyOfPropertyChange("HeaderName");
				}
			}
		}

		public event Action<int, int?, FileInfo> FeststellungChanged;
		public event Action AbbruchFeststellung;

		public VonPunktBisPunktViewModel VonPunktBisPunktViewModel { get; } = new VonPunktBisPunktViewModel()
		{ MultiSelectErlaubt = true }; 
		#endregion public properties

		#region ctor
		public FreierTextViewModel(string speicherPfad)
		{
			_speicherPfad = speicherPfad;
			if (this.VonPunktBisPunktViewModel != null)
			{
				this.VonPunktBisPunktViewModel.MultiSelectErlaubt = true;
				// Removing each handler before adding it means it is attached only once.
				this.VonPunktBisPunktViewModel.UhrzeitChanged -= VonPunktBisPunktViewModel_UhrzeitChanged;
				this.VonPunktBisPunktViewModel.UhrzeitChanged += VonPunktBisPunktViewModel_UhrzeitChanged;

				this.VonPunktBisPunktViewModel.UhrzeitMouseUp -= VonPunktBisPunktViewModel_UhrzeitMouseUp;
				this.VonPunktBisPunktViewModel.UhrzeitMouseUp += VonPunktBisPunktViewModel_UhrzeitMouseUp;
			}
		}

		/// <summary>
		/// Example: a press at 3 sets start 3 and clears the end. A release at 5 then sets end 5,
		/// while a release at 3 leaves the end null as a single point.
		/// </summary>
		private void VonPunktBisPunktViewModel_UhrzeitMouseUp(int uhrzeit)
		{
			if (uhrzeit != _uhrzeitVon)
				_uhrzeitBis = uhrzeit;
		}

		private void VonPunktBisPunktViewModel_UhrzeitChanged(int uhrzeit)
		{
			_uhrzeitVon = uhrzeit;
			_uhrzeitBis = null;
		}
		#endregion ctor

		#region public Methods
		public void FotoAufnehmen()
		{
			// Creates the photo under LOCAL_ROOT combined with the save path, then loads it into
			// memory for display.
			var imageFileName = ImageHelper.CreateImage(Path.Combine(Global.Paths.LOCAL_ROOT, this._speicherPfad));
			this.ImageSourceName = new FileInfo(imageFileName);
			this.ImageSource = this.BitmapImageFromFile(imageFileName);
			// ImageSource is an auto-property, so the change notification must be raised by hand.
			this.NotifyOfPropertyChange("ImageSource");
		}

		public async Task FotoBearbeitenAsync(Grid g, MouseButtonEventArgs mbea)
		{
			// Passing this screen as the external view model lets EditFotoViewModel write the
			// edited image back into ImageSource.
			var bildBearbeitungsViewModel = new ViewModels.EditFotoViewModel(this.ImageSource, this.ImageSourceName.FullName, this);

			NotifyOfPropertyChange("fotoBearbeiten");
			await Global.Overlay.ShowGlobalOverlay(bildBearbeitungsViewModel, false, true);
		}

		public void FotoLoeschen(Grid g, MouseButtonEventArgs mbea)
		{
			this.ImageSource = null;
			// Ok reports a null file after this.
			this.ImageSourceName = null;
			NotifyOfPropertyChange("ImageSource");
		}

		public BitmapImage BitmapImageFromFile(string fileName)
		{
			if (fileName == null || fileName == "" || !File.Exists(fileName))
				return null;

			var image = new BitmapImage();
			image.BeginInit();
			image.StreamSource = new MemoryStream(File.ReadAllBytes(fileName));
			image.EndInit();

			return image;
		}

		public void Ok()
		{
			// _uhrzeitVon is a non-nullable int that starts at 0, so a finding with no clock
			// selection reports 0 as its start.
			FileInfo imageFileInfo = null;
			imageFileInfo = this.ImageSourceName;
		
		FeststellungChanged?.Invoke(_uhrzeitVon, _uhrzeitBis, imageFileInfo);
		}
		
		public void Abbruch()
		{
			AbbruchFeststellung?.Invoke();
		}
		#endregion public Methods

	}
}

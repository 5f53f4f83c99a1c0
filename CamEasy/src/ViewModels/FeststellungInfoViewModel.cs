/*
 * Wraps one FeststellungInfo DTO in a bindable view model. Text, angle, clock positions,
 * Stationierung and Durchmesser raise change notifications; the other values are plain
 * auto-properties. The constructor copies every field once, turns the photo name into a FileInfo,
 * and strips a unit suffix from the diameter.
 */
using System;
using Easy.DTO;
using CamEasy.Helpers;
using System.IO;

namespace CamEasy.ViewModels
{
	public class FeststellungInfoViewModel : PropertyChangedHelper
	{
		public FESTSTELLUNG_TYP FeststellungTyp { get; set; }
		public FileInfo FotoName { get; set; }
		public long FrameNr { get; set; }

		private string _feststellungText;
		public string FeststellungText
		{
			get { return _feststellungText; }
			set
			{
				if (_feststellungText != value)
				{
					_feststellungText = value;
					OnPropertyChanged("FeststellungText");
				}

			}
		}

		private double? _winkel;
		public double? Winkel
		{
			get { return _winkel; }
			set
			{
				if (_winkel != value)
				{
					_winkel = value;
					OnPropertyChanged("Winkel");
				}
			}
		}

		private int? _vonUhrzeit;
		public int? VonUhrzeit
		{
			get { return _vonUhrzeit; }
			set
			{
				if (_vonUhrzeit != value)
				{
					_vonUhrzeit = value;
					OnPropertyChanged("VonUhrzeit");
				}
			}
		}

		private int? _bisUhrzeit;
		public int? BisUhrzeit
		{
			get { return _bisUhrzeit; }
			set
			{
				if (_bisUhrzeit != value)
				{
					_bisUhrzeit = value;
					OnPropertyChanged("BisUhrzeit");
				}
			}
		}

		private decimal _stationierung;
		public decimal Stationierung
		{
			get { return _stationierung; }
			set
			{
				if (_stationierung != value)
				{
					_stationierung = value;
					OnPropertyChanged("Stationierung");
				}

			}
		}
		public DateTime ErstellungsDatum { get; set; }

		private string _durchmesser;
		public string Durchmesser
		{
			get { return _durchmesser; }
			set
			{
				if (_durchmesser != value)
				{
					// Only the stored value loses the suffix, for example "150mm" becomes "150".
					// The comparison above uses the raw input, so assigning "150mm" again after
					// "150" is stored still notifies.
					_durchmesser = value.Replace("mm", "");
					OnPropertyChanged("Durchmesser");
				}
			}
		}

		public FeststellungInfoViewModel(FeststellungInfo fi)
		{
			this.Durchmesser = fi.Durchmesser;
			this.Winkel = fi.Winkel;
			this.VonUhrzeit = fi.VonUhrzeit;
			this.BisUhrzeit = fi.BisUhrzeit;
			this.FeststellungTyp = fi.FeststellungTyp;
			this.FeststellungText = fi.FeststellungText;
			this.Stationierung = fi.Stationierung;

			// A null or empty name gives a null FotoName, because constructing FileInfo with an
			// empty path throws.
			if (!String.IsNullOrEmpty(fi.FotoName))
				this.FotoName = new FileInfo(fi.FotoName);
			else
				this.FotoName = null;
			this.FrameNr = fi.FrameNr;
			this.ErstellungsDatum = fi.ErstellungsDatum;
		}
	}
}

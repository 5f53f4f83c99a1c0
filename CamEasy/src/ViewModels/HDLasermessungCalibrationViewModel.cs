/*
 * A calibration dialog that pairs two laser measurements with two known pipe inner diameters and
 * writes the correction to the camera. Loaded preselects two pipe sizes, which fills both actual
 * diameters. Each Messung method then runs a measurement in the background and stores its pixel
 * distance, diameter, quality and image. Every setter that feeds CheckCanOk re-evaluates whether
 * Ok is allowed. Ok derives a multiplier and offset through the helper and, only when both exist,
 * sends both diameter/pixel pairs to the camera before closing.
 */
using PeripherieBus.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Media;

namespace CamEasy.ViewModels
{
	public class HDLasermessungCalibrationViewModel : Caliburn.Micro.Screen, IDisposable
	{
		/// <summary>
		/// Smallest gap in millimetres allowed between the two actual diameters; with the defaults
		/// 103.6 and 237.6 the gap is 134, well above it.
		/// </summary>
		private const double MESSUNGEN_MIN_DIFF_MM = 13;

		private readonly IKameraHDLasermessung _kameraHDLasermessung;
		private readonly LasermessungHelper _lasermessungHelper;
		private bool _isLoading;

		private double? _gemessen1Mm;
		private double? _gemessen2Mm;
		private double? _tatsächlich1Mm;
		private double? _tatsächlich2Mm;

		private double? _gemessen1QualitätProzent;
		private double? _gemessen2QualitätProzent;

		private double? _gemessen1Px;
		private double? _gemessen2Px;

		private ImageSource _image1;
		private ImageSource _image2;

		private RohrDurchmesser _selectedRohrDurchmesser1;
		private RohrDurchmesser _selectedRohrDurchmesser2;
		private bool _canOk;

		public HDLasermessungCalibrationViewModel(IKameraHDLasermessung kameraHDLasermessung, LasermessungHelper lasermessungHelper)
		{
			_kameraHDLasermessung = kameraHDLasermessung ?? throw new ArgumentNullException(nameof(kameraHDLasermessung));
			_lasermessungHelper = lasermessungHelper ?? throw new ArgumentNullException(nameof(lasermessungHelper));
		}

		/// <summary>
		/// Ok is enabled only with two different actual diameters at least 13 mm apart and a pixel
		/// reading for each. For example, DN110 (103.6) with DN125 (118.6) gives 15 and passes once
		/// both measurements exist.
		/// </summary>
		public void CheckCanOk()
        {
			if (Tatsächlich1Mm != null && Tatsächlich2Mm != null && Tatsächlich1Mm != Tatsächlich2Mm && Math.Abs(Tatsächlich1Mm.Value - Tatsächlich2Mm.Value) >= MESSUNGEN_MIN_DIFF_MM && Gemessen1Px != null && Gemessen2Px != null)
            {
				CanOk = true;
			}
			else
            {
				CanOk = false;
            }
        }

        /// <summary>
        /// Calculate must run first, because Multiplikator and Offset are set nowhere else. The
        /// dialog closes even if nothing was written.
        /// </summary>
        public void Ok()
		{
			Calculate();
			if (Multiplikator != null && Offset != null)
			{
				_kameraHDLasermessung.WriteLasermessungKorrekturenToCamera(Tatsächlich1Mm.Value, Tatsächlich2Mm.Value, Gemessen1Px.Value, Gemessen2Px.Value);
			}

			TryClose();
		}

		public void Cancel()
		{
			TryClose();
		}

		/// <summary>
		/// Runs off the UI thread so the dialog stays responsive while IsLoading is true. A null
		/// result clears all four values through the null-conditional reads. An exception also
		/// clears them and shows its message under the dialog title. The finally block resets
		/// IsLoading in every case.
		/// </summary>
		public void Messung1()
		{
			IsLoading = true;
			Task.Run(async () =>
			{
				try
				{
					var info = await _lasermessungHelper.Messen(8000, 0.5, false);
					Gemessen1Mm = info?.RohrInnenDurchmesserMm;
					Gemessen1QualitätProzent = info?.QualitätProzent;
					Gemessen1Px = info?.AbstandPixel;
					Image1 = info?.ImageSource;
				}
				catch (Exception ex)
				{
					Gemessen1Mm = null;
					Gemessen1QualitätProzent = null;
					Gemessen1Px = null;
					Image1 = null;
					System.Windows.MessageBox.Show(ex.Message, Title);
				}
				finally
				{
					IsLoading = false;
				}
			});
		}

		/// <summary>
		/// Same flow as Messung1, but it fills the second set of values.
		/// </summary>
		public void Messung2()
		{
			IsLoading = true;
			Task.Run(async () =>
			{
				try
				{
					var info = await _lasermessungHelper.Messen(8000, 0.5, false);
					Gemessen2Mm = info?.RohrInnenDurchmesserMm;
					Gemessen2QualitätProzent = info?.QualitätProzent;
					Gemessen2Px = info?.AbstandPixel;
					Image2 = info?.ImageSource;
				}
				catch (Exception ex)
				{
					Gemessen2Mm = null;
					Gemessen2QualitätProzent = null;
					Gemessen2Px = null;
					Image2 = null;
					System.Windows.MessageBox.Show(ex.Message, Title);
				}
				finally
				{
					IsLoading = false;
				}
			});
		}

		public bool CanOk
		{
			get { return _canOk; }
			set
			{
				if (value == _canOk) return;
				_canOk = value;
				NotifyOfPropertyChange();
			}
		}

		/// <summary>
		/// A non-null selection copies its inner diameter into Tatsächlich1Mm. Clearing the
		/// selection keeps the previous diameter, so a value typed on the keypad is not lost.
		/// </summary>
		public RohrDurchmesser SelectedRohrDurchmesser1
		{
			get => _selectedRohrDurchmesser1;
			set
			{
				if (value == _selectedRohrDurchmesser1)
					return;
				_selectedRohrDurchmesser1 = value;
				NotifyOfPropertyChange();
				if (_selectedRohrDurchmesser1 != null)
                {
					Tatsächlich1Mm = _selectedRohrDurchmesser1.InnendurchmesserMm;
				}
				CheckCanOk();
			}
		}

		public RohrDurchmesser SelectedRohrDurchmesser2
		{
			get => _selectedRohrDurchmesser2;
			set
			{
				if (value == _selectedRohrDurchmesser2)
					return;
				_selectedRohrDurchmesser2 = value;
				NotifyOfPropertyChange();
				if (_selectedRohrDurchmesser2 != null)
				{
					Tatsächlich2Mm = _selectedRohrDurchmesser2.InnendurchmesserMm;
				}
				CheckCanOk();
			}
		}

		public NumTastaturViewModel NumTastaturViewModel { get; set; }

		public bool IsLoading
		{
			get => _isLoading;
			set
			{
				if (value == _isLoading)
					return;
				_isLoading = value;
				NotifyOfPropertyChange();
			}
		}
		/// <summary>
		/// Joins two localized resource strings with a space. Also used as the caption of error
		/// message boxes.
		/// </summary>
		public string Title => pelriRel.App.GetResourceString("s418", null) + " " + pelriRel.App.GetResourceString("s537", null);

        public double? Gemessen1Mm
		{
			get => _gemessen1Mm;
			set
			{
				if (value == _gemessen1Mm)
					return;
				_gemessen1Mm = value;
				NotifyOfPropertyChange();
			}
		}

		public double? Gemessen2Mm
		{
			get => _gemessen2Mm;
			set
			{
				if (value == _gemessen2Mm)
					return;
				_gemessen2Mm = value;
				NotifyOfPropertyChange();
			}
		}

		/// <summary>
		/// Pixel readings take part in the Ok rule, so a change re-runs CheckCanOk. The mm and
		/// quality values do not.
		/// </summary>
		public double? Gemessen1Px
		{
			get => _gemessen1Px;
			set
			{
				if (value == _gemessen1Px)
					return;
				_gemessen1Px = value;
				NotifyOfPropertyChange();
                CheckCanOk();
			}
		}
		public double? Gemessen2Px
		{
			get => _gemessen2Px;
			set
			{
				if (value == _gemessen2Px)
					return;
				_gemessen2Px = value;
				NotifyOfPropertyChange();
                CheckCanOk();
			}
		}
		public double? Gemessen1QualitätProzent
		{
			get => _gemessen1QualitätProzent;
			set
			{
				if (value == _gemessen1QualitätProzent)
					return;
				_gemessen1QualitätProzent = value;
				NotifyOfPropertyChange();
			}
		}

		public double? Gemessen2QualitätProzent
		{
			get => _gemessen2QualitätProzent;
			set
			{
				if (value == _gemessen2QualitätProzent)
					return;
				_gemessen2QualitätProzent = value;
				NotifyOfPropertyChange();
			}
		}
		public double? Tatsächlich1Mm
		{
			get => _tatsächlich1Mm;
			set
			{
				if (value == _tatsächlich1Mm)
					return;
				_tatsächlich1Mm = value;
				NotifyOfPropertyChange();
				CheckCanOk();
			}
		}

		public double? Tatsächlich2Mm
		{
			get => _tatsächlich2Mm;
			set
			{
				if (value == _tatsächlich2Mm)
					return;
				_tatsächlich2Mm = value;
				NotifyOfPropertyChange();
				CheckCanOk();
			}
		}
		/// <summary>
		/// Filled only by Calculate, and only if the helper returns a result. They act as the gate
		/// for writing to the camera in Ok.
		/// </summary>
		private double? Multiplikator { get; set; }
		private double? Offset { get; set; }

		public ImageSource Image1
		{
			get => _image1;
			set
			{
				if (value == _image1)
					return;
				_image1 = value;
				NotifyOfPropertyChange();
			}
		}
		public ImageSource Image2
		{
			get => _image2;
			set
			{
				if (value == _image2)
					return;
				_image2 = value;
				NotifyOfPropertyChange();
			}
		}

		/// <summary>
		/// Selectable pipes as outer and inner diameter in millimetres. Loaded looks entries up by
		/// outer diameter.
		/// </summary>
		public List<RohrDurchmesser> RohrDurchmessers { get; } = new List<RohrDurchmesser>()
		{
			new RohrDurchmesser(110, 103.6),
			new RohrDurchmesser(125, 118.6),
			new RohrDurchmesser(160, 152),
			new RohrDurchmesser(200, 190.2),
			new RohrDurchmesser(250, 237.6)
        };

		/// <summary>
		/// Needs all four inputs. If the helper returns null, any earlier Multiplikator and Offset
		/// are left unchanged.
		/// </summary>
		private void Calculate()
		{
			if (Tatsächlich1Mm != null && Tatsächlich2Mm != null && Gemessen1Px != null && Gemessen2Px != null)
			{
				LasermessungHelper.MultiOffset multiOffset = _lasermessungHelper.CalculateMultiOffset(Tatsächlich1Mm.Value, Tatsächlich2Mm.Value, Gemessen1Px.Value, Gemessen2Px.Value);
				if (multiOffset != null)
				{
					Multiplikator = multiOffset.Multiplikator;
					Offset = multiOffset.Offset;
				}
			}
		}

		/// <summary>
		/// Reads Tatsächlich1Mm.Value, so it expects a diameter to be present, as the default
		/// selection in Loaded provides. The result comes back through the Deactivated handler.
		/// </summary>
		public void ÄndereTatsächlich1()
		{
			NumTastaturViewModel = new NumTastaturViewModel("test123", 1, (decimal)Tatsächlich1Mm.Value);
			NumTastaturViewModel.Deactivated += this.NumTastaturViewModel_Deactivated;
			Global.Overlay.ShowGlobalOverlay<NumTastaturViewModel>(NumTastaturViewModel, false, true);
		}

		public void ÄndereTatsächlich2()
		{
			NumTastaturViewModel = new NumTastaturViewModel("123test", 1, (decimal)Tatsächlich2Mm.Value);
			NumTastaturViewModel.Deactivated += this.NumTastaturViewModel_Deactivated2;
			Global.Overlay.ShowGlobalOverlay<NumTastaturViewModel>(NumTastaturViewModel, false, true);
		}

		/// <summary>
		/// Text that does not parse as a double leaves the diameter unchanged. The handler
		/// unsubscribes and drops the keypad view model, so each keypad session updates the value
		/// at most once.
		/// </summary>
		private void NumTastaturViewModel_Deactivated(object sender, Caliburn.Micro.DeactivationEventArgs e)
		{
			if (double.TryParse(NumTastaturViewModel.Text, out double value))
			{
				Tatsächlich1Mm = value;
			}
			NumTastaturViewModel.Deactivated -= this.NumTastaturViewModel_Deactivated;
			NumTastaturViewModel = null;
		}

		private void NumTastaturViewModel_Deactivated2(object sender, Caliburn.Micro.DeactivationEventArgs e)
		{
			if (double.TryParse(NumTastaturViewModel.Text, out double value))
			{
				Tatsächlich2Mm = value;
			}
			NumTastaturViewModel.Deactivated -= this.NumTastaturViewModel_Deactivated2;
			NumTastaturViewModel = null;
		}

		public class RohrDurchmesser
        {
			public string Bezeichnung
			{
				// F0 drops decimals, so an outer diameter of 110 gives "KG Rohr DN110".
				get { return string.Format("KG Rohr DN{0:F0}", AußendurchmesserMm); }
			}

			public double AußendurchmesserMm { get; set; }

			public double InnendurchmesserMm { get; set; }

            public RohrDurchmesser(double außendurchmesserMm, double innendurchmesserMm)
            {
				AußendurchmesserMm = außendurchmesserMm;
				InnendurchmesserMm = innendurchmesserMm;
            }
        }

		/// <summary>
		/// Defaults are applied only to empty selections, so a repeated load keeps the user's
		/// choices. The 110 and 250 entries give inner diameters 103.6 and 237.6.
		/// </summary>
		public void Loaded()
        {
			if (SelectedRohrDurchmesser1 == null)
            {
				SelectedRohrDurchmesser1 = RohrDurchmessers.FirstOrDefault((RohrDurchmesser rd) => rd.AußendurchmesserMm == 110);
			}
			if (SelectedRohrDurchmesser2 == null)
			{
				SelectedRohrDurchmesser2 = RohrDurchmessers.FirstOrDefault((RohrDurchmesser rd) => rd.AußendurchmesserMm == 250);
			}
		}

        /// <summary>
        /// Releases the helper when the view unloads. Dispose does nothing.
        /// </summary>
        public void Unloaded()
        {
			this._lasermessungHelper.Dispose();
        }

        public void Dispose()
        {
        }
	}
}

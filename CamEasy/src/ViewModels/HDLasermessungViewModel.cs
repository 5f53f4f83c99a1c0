/*
 * Runs one laser diameter measurement dialog. Loading the view runs a measurement through a
 * LasermessungHelper built on the injected camera, and the returned LasermessungBild becomes
 * SelectedMessung; its diameter, pixel distance, quality and image are exposed as read-through
 * properties. The two centring-carriage flags live on the helper and are mirrored in static
 * fields, so the next instance starts with the last choice, and toggling either flag recalculates
 * the current measurement. Eight nominal-size checkboxes feed RohrInnenDurchmesserMmSelected and
 * switch on the OK button. Ok renders the image with a caption into BitmapSource, and Ok, Cancel
 * and Dispose each dispose the helper.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using pelriRel;
using Global = CamEasy.Global;
using PeripherieBus.Contract;

namespace CamEasy.ViewModels
{
    public class HDLasermessungViewModel : Screen, IHDLasermessung, IDisposable
    {
        private readonly IKameraHDLasermessung _kameraHDLasermessung;
        private readonly LasermessungHelper _lasermessungHelper;
        /// <summary>
        /// Null until the first measurement completes; every derived property below falls back to 0
        /// or null in that case.
        /// </summary>
        private LasermessungHelper.LasermessungBild _selectedMessung;
        private bool _showOk;
        /// <summary>
        /// Set once in the constructor; while true, ShowOk can never change from false.
        /// </summary>
        private readonly bool _neverShowOk;
        private bool _isLoading;
        private bool _isDN70Selected;
        private bool _isDN100Selected;
        private bool _isDN110Selected;
        private bool _isDN125Selected;
        private bool _isDN150Selected;
        private bool _isDN160Selected;
        private bool _isDN200Selected;
        private bool _isDN250Selected;

        /// <summary>
        /// Static so the carriage choice outlives the dialog; the constructor copies both values
        /// into each new helper.
        /// </summary>
        private static bool _lastMitZentrierWagen;
        private static bool _lastMitNeuemZentrierWagen;
        private BitmapSource _bitmapSource;

        public void Ok()
        {
            // The captioned image is built from the current measurement before the helper is
            // disposed and the dialog closes.
            BitmapSource = GetImageWithText();
            _lasermessungHelper.Dispose();
            TryClose();
        }

        public void Cancel()
        {
            // Each setter also assigns ShowOk = true, so clearing the boxes still turns the OK
            // button on unless _neverShowOk is set.
            IsDN70Selected = false;
            IsDN100Selected = false;
            IsDN110Selected = false;
            IsDN125Selected = false;
            IsDN150Selected = false;
            IsDN160Selected = false;
            IsDN200Selected = false;
            IsDN250Selected = false;

            _lasermessungHelper.Dispose();
            TryClose();
        }

        public void Calibration()
        {
            // The calibration view model shares this dialog's camera and helper, and it is
            // disposed as soon as ShowGlobalOverlay returns.
            using (var viewModel = new HDLasermessungCalibrationViewModel(_kameraHDLasermessung, _lasermessungHelper))
            {
                Global.Overlay.ShowGlobalOverlay(viewModel, false, true);
            }
        }

        public async void NeuMessen()
        {
            await Messen();
        }

        public string Title => App.GetResourceString("s418");

        public LasermessungHelper.LasermessungBild SelectedMessung
        {
            get => _selectedMessung;
            set
            {
                // Returning early on an unchanged value avoids redundant notifications for the
                // four dependent properties raised below.
                if (value == _selectedMessung)
                {
                    return;
                }

                _selectedMessung = value;

                // The derived values have no setters of their own, so they are refreshed here
                // whenever the measurement object changes.
                NotifyOfPropertyChange(nameof(SelectedMessung));
                NotifyOfPropertyChange(nameof(RohrInnenDurchmesserMm));
                NotifyOfPropertyChange(nameof(AbstandPixel));
                NotifyOfPropertyChange(nameof(QualitätProzent));
            }
        }

        public double? MessungBreite => null;

        public double? MessungHöhe => null;

        public bool IsRund => true;

        /// <summary>
        /// Reads 0 rather than null when nothing has been measured, and that 0 is what
        /// GetImageWithText prints in that case.
        /// </summary>
        public double RohrInnenDurchmesserMm => SelectedMessung?.RohrInnenDurchmesserMm ?? 0;

        public double? AbstandPixel => SelectedMessung?.AbstandPixel;

        public double QualitätProzent => SelectedMessung?.QualitätProzent ?? 0;

        public ImageSource ImageSource => SelectedMessung?.ImageSource;

        public double? RohrInnenDurchmesserMmSelected
        {
            get
            {
                // The checks run from DN70 upward and the first ticked box wins, so with DN100 and
                // DN200 both ticked the result is 100.0. With none ticked it stays null.
                double? value=null;
                if (IsDN70Selected)
                {
                    value= 70.0;
                }
                else
                {
                    if (IsDN100Selected)
                    {
                        value = 100.0;
                    }
                    else if (IsDN110Selected)
                    {
                        value = 110.0;
                    }
                    else if(IsDN125Selected)
                    {
                        value = 125.0;
                    }
                    else if(IsDN150Selected)
                    {
                        value = 150.0;
                    }
                    else if(IsDN160Selected)
                    {
                        value = 160.0;
                    }
                    else if(IsDN200Selected)
                    {
                        value = 200.0;
                    }
                    else if(IsDN250Selected)
                    {
                        value = 250.0;
                    }
                }
                return value;
            }
        }

        public bool IsDN70Selected
        {
            get => _isDN70Selected;
            set
            {
                _isDN70Selected = value;
                // The OK button is enabled on any change, whether the box is ticked or cleared.
                ShowOk = true;
            }
        }
        public bool IsDN100Selected
        {
            get => _isDN100Selected;
            set
            {
                _isDN100Selected = value;
                ShowOk = true;
            }
        }

        public bool IsDN110Selected
        {
            get => _isDN110Selected;
            set
            {
                _isDN110Selected = value;
                ShowOk = true;
            }
        }

        public bool IsDN125Selected
        {
            get => _isDN125Selected;
            set
            {
                _isDN125Selected = value;
                ShowOk = true;
            }
        }

        public bool IsDN150Selected
        {
            get => _isDN150Selected;
            set
            {
                _isDN150Selected = value;
                ShowOk = true;
            }
        }

        public bool IsDN160Selected
        {
            get => _isDN160Selected;
            set
            {
                _isDN160Selected = value;
                ShowOk = true;
            }
        }

        public bool IsDN200Selected
        {
            get => _isDN200Selected;
            set
            {
                _isDN200Selected = value;
                ShowOk = true;
            }
        }
        public bool IsDN250Selected
        {
            get => _isDN250Selected;
            set
            {
                _isDN250Selected = value;
                ShowOk = true;
            }
        }

        public bool CanClose { get; set; }

        public bool ShowOk
        {
            get => _showOk;
            set
            {
                // Ignores a value equal to the current one, and ignores every value when
                // _neverShowOk is set, so the notification fires only on a real change.
                if (_showOk != value && !_neverShowOk)
                {
                    _showOk = value;
                    NotifyOfPropertyChange(nameof(ShowOk));
                }
            }
        }

        public bool IsDebug => false;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (value == _isLoading)
                {
                    return;
                }

                _isLoading = value;
                NotifyOfPropertyChange(nameof(IsLoading));
            }
        }

        /// <summary>
        /// True when either carriage variant is chosen; both carriage setters raise its change
        /// notification.
        /// </summary>
        public bool MitIrgendeinemZentrierWagen => MitZentrierWagen || MitNeuemZentrierWagen;

        public bool MitZentrierWagen
        {
            get => _lasermessungHelper.MitZentrierWagen;
            set
            {
                // Compares against the helper rather than a local field, because the helper holds
                // the actual flag.
                if (value == _lasermessungHelper.MitZentrierWagen)
                {
                    return;
                }

                _lasermessungHelper.MitZentrierWagen = value;
                _lastMitZentrierWagen = value;

                // The two carriage options exclude each other. Turning this one on clears the
                // other through its setter, which receives false, does not call back here, and so
                // ends the chain. If the other flag had been on, Recalculate runs once in that
                // nested setter and once more below.
                if (value)
                {
                    MitNeuemZentrierWagen = false;
                }

                NotifyOfPropertyChange(nameof(MitZentrierWagen));
                NotifyOfPropertyChange(nameof(MitIrgendeinemZentrierWagen));

                if (SelectedMessung != null)
                {
                    // Replacing SelectedMessung with the recalculated result refreshes diameter,
                    // pixel distance and quality in the view.
                    SelectedMessung = _lasermessungHelper.Recalculate(SelectedMessung);
                }
            }
        }

        public bool MitNeuemZentrierWagen
        {
            get => _lasermessungHelper.MitNeuemZentrierWagen;
            set
            {
                if (value == _lasermessungHelper.MitNeuemZentrierWagen)
                {
                    return;
                }

                _lasermessungHelper.MitNeuemZentrierWagen = value;
                _lastMitNeuemZentrierWagen = value;

                // Mirrors the MitZentrierWagen setter: switching this option on clears the other
                // flag.
                if (value)
                {
                    MitZentrierWagen = false;
                }

                NotifyOfPropertyChange(nameof(MitNeuemZentrierWagen));
                NotifyOfPropertyChange(nameof(MitIrgendeinemZentrierWagen));

                if (SelectedMessung != null)
                {
                    SelectedMessung = _lasermessungHelper.Recalculate(SelectedMessung);
                }
            }
        }

        public BitmapSource BitmapSource
        {
            get => _bitmapSource;
            set
            {
                if (value != _bitmapSource)
                {
                    _bitmapSource = value;
                    NotifyOfPropertyChange(nameof(BitmapSource));
                }
            }
        }

        public HDLasermessungViewModel(IKameraHDLasermessung kameraHDLasermessung, bool neverShowOk = false)
        {
            // A null camera is rejected immediately, because the helper is built on it.
            _kameraHDLasermessung = kameraHDLasermessung ?? throw new ArgumentNullException(nameof(kameraHDLasermessung));
            _neverShowOk = neverShowOk;
            _lasermessungHelper = new LasermessungHelper(kameraHDLasermessung, true);
            // Restores the carriage choice made in an earlier instance of this dialog.
            _lasermessungHelper.MitZentrierWagen = _lastMitZentrierWagen;
            _lasermessungHelper.MitNeuemZentrierWagen = _lastMitNeuemZentrierWagen;
        }

        private async Task Messen()
        {
            try
            {
                // The finally block resets IsLoading even when the helper's Messen throws, so the
                // loading indicator is not left on.
                IsLoading = true;

                // The arguments are passed through to the helper as they stand.
                SelectedMessung = await _lasermessungHelper.Messen(8000, 1, false);
            }
            finally
            {
                IsLoading = false;
            }
        }
        public async void Loaded()
        {
            // CanClose becomes true only after the first measurement finishes. If Messen throws,
            // this assignment is skipped and CanClose stays false.
            await Messen();
            CanClose = true;
        }

        public void Unloaded()
        {

        }

        public void Dispose()
        {
            _lasermessungHelper.Dispose();
        }
        internal BitmapSource GetImageWithText()
        {
            int resolution = 720;
            // Renders into a 720 × 720 pixel bitmap at 96 DPI, so one device-independent unit
            // equals one pixel.
            var rtb = new RenderTargetBitmap(resolution, resolution, 96, 96, PixelFormats.Pbgra32);


            // Both numbers are formatted with F0 as whole values, so for example a quality of 97.6
            // prints as 98 and a diameter of 149.4 prints as 149.
            string text = "Qualität " + QualitätProzent.ToString("F0") + "%  gemessener Innendurchmesser " + RohrInnenDurchmesserMm.ToString("F0") + "mm";

            DrawingVisual drawingVisual = new DrawingVisual();

            double fontsize = 96;
            // With fontsize 96 the multiplicator is 96 / 96 = 1, so the caption is drawn at size
            // 24 starting at point (70, 670).
            double multiplicator = 96 / fontsize;

            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                // The measurement image is stretched over the whole bitmap, and the caption is
                // drawn on top of it in white.
                dc.DrawImage(ImageSource, new Rect(0, 0, resolution, resolution));

                dc.DrawText(
                    new FormattedText(
                        text,
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface("Arial"),
                        24 * multiplicator,
                        Brushes.White),
                    new Point(70 * multiplicator, resolution - 50 * multiplicator));
            }

            // Rendering happens after the using block has closed the DrawingContext, because a
            // DrawingVisual's content is complete only then.
            rtb.Render(drawingVisual);

            return rtb;
        }
    }
}

/*
 * Collects laser measurement points from a camera into a list of lines while a measurement runs,
 * then fits a circle or rectangle to them and scales the drawing to fit the view. The constructor
 * subscribes to the point and finish events and then starts the measurement. Each point event adds
 * a line on the UI thread until MessungFinished is set. The finish event calls MessungFinish,
 * which computes the bounding box, sizes and display transform. MessungFinished and
 * IsEllipseChecked together drive ShowOk, ShowDurchmesserAuswahl and which shape is visible, and
 * joystick input then moves or resizes that shape until Ok captures a bitmap or Cancel aborts.
 */
using Caliburn.Micro;
using Action = System.Action;
using Joystick.Contract;
using Joystick.Manager;
using PeripherieBus.Contract;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Concurrent;
using System.ComponentModel;
using LiveVideoProviderManager;
using static LiveVideoProviderManager.Lasermessung;

namespace CamEasy.ViewModels
{
    public class HDLasermessungKreisViewModel : Screen, IDisposable, IInputCommandReceiver, IHDLasermessung
    {

        /// <summary>
        /// Filled only while MessungFinished is false, and emptied by NeuMessen; MessungFinish
        /// reads it to derive every size and offset.
        /// </summary>
        private ObservableCollection<LaserLine> _collectionOfLines = new ObservableCollection<LaserLine>();
        private JoystickManager _joystickManager;
        private KameraRenvenoSchwenkkopfHD _kameraRenvenoSchwenkkopfHD;
        private IKameraLasermessung _kameraLasermessung;
        private Lasermessung _lasermessung;

        private double _ellipseWidth = 100;
        private double _ellipseHeight = 100;
        private double _ellipseTranslateX;
        private double _ellipseTranslateY;

        private double _grafikScaleX = 1;
        private double _grafikScaleY = 1;
        private double _grafikTranslateX;
        private double _grafikTranslateY;
        private double _innendurchmesser;

        private double _rectangleWidth;
        private double _rectangleHeight;
        private double _rectangleRotation;

        private bool _isDebug;

        private bool _isDN70Selected;
        private bool _isDN100Selected;
        private bool _isDN110Selected;
        private bool _isDN125Selected;
        private bool _isDN150Selected;
        private bool _isDN160Selected;
        private bool _isDN200Selected;
        private bool _isDN250Selected;

        private bool _isEllipseChecked = true;

        private bool _isEllipseVisible;
        private bool _isRectangleVisible;

        private bool _messungFinished;

        private bool _isNeuMessenEnabled;
        private bool _isRectangleHöheChecked;
        private bool _isRectangleBreiteChecked;
        private bool _isRectangleRotateChecked;

        private Grid _grdMessung;
        private BitmapSource _bitmapSource;

        /// <summary>
        /// Display factor set by MessungFinish as 390 divided by the measured mean diameter; the
        /// *Scaliert properties multiply by it.
        /// </summary>
        private double _scale;
        private string _zusatztext;
        private string _zusatztext2;

        /// <summary>
        /// Must be called before Ok, because Ok renders this grid into the result bitmap.
        /// </summary>
        internal void SetGrid(Grid grdMessung)
        {
            _grdMessung = grdMessung;
        }

        /// <summary>
        /// Width and height are reported only in rectangle mode; in round mode both are null.
        /// </summary>
        public double? MessungBreite => IsRund ? null : (double?)RectangleWidth;

        public double? MessungHöhe => IsRund ? null : (double?)RectangleHeight;

        private bool _showOk;
        /// <summary>
        /// Set once by the constructor; when true, ShowOk can never change from its initial false
        /// and ShowDurchmesserAuswahl is always forced to false.
        /// </summary>
        private bool _neverShowOk;
        public bool ShowOk
        {
            get => _showOk;
            set
            {
                // The _neverShowOk guard blocks every write, including the ones from the DN
                // setters and UpdateShowOk.
                if (_showOk != value && !_neverShowOk)
                {
                    _showOk = value;
                    NotifyOfPropertyChange(() => ShowOk);
                }
            }
        }

        public bool MessungFinished
        {
            get => _messungFinished;
            set
            {
                // The two Update calls run before the notification, so ShowDurchmesserAuswahl and
                // ShowOk are already consistent when listeners see MessungFinished change.
                if (_messungFinished != value)
                {
                    _messungFinished = value;
                    UpdateShowDurchmesserAuswahl();
                    UpdateShowOk();
                    NotifyOfPropertyChange(() => MessungFinished);
                }
            }
        }

        private bool _showDurchmesserAuswahl;
        public bool ShowDurchmesserAuswahl
        {
            get => _showDurchmesserAuswahl;
            set
            {
                if (_showDurchmesserAuswahl != value)
                {
                    _showDurchmesserAuswahl = value;
                    NotifyOfPropertyChange(() => ShowDurchmesserAuswahl);
                }
            }
        }

        /// <summary>
        /// The size choice is offered only after a finished measurement in ellipse mode, and never
        /// when _neverShowOk is set.
        /// </summary>
        private void UpdateShowDurchmesserAuswahl()
        {
            if (!_neverShowOk && MessungFinished)
            {
                ShowDurchmesserAuswahl = IsEllipseChecked;
            }
            else
            {
                ShowDurchmesserAuswahl = false;
            }
        }

        /// <summary>
        /// The rules are: not finished gives false; finished in rectangle mode gives true; finished
        /// in ellipse mode gives true only once some DN flag is set and
        /// RohrInnenDurchmesserMmSelected has a value.
        /// </summary>
        private void UpdateShowOk()
        {
            if (MessungFinished)
            {
                if (IsEllipseChecked)
                {
                    if (RohrInnenDurchmesserMmSelected.HasValue)
                    {
                        ShowOk = true;
                    }
                    else
                    {
                        ShowOk = false;
                    }
                }
                else
                {
                    ShowOk = true;
                }
            }
            else
            {
                ShowOk = false;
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
                    NotifyOfPropertyChange(() => BitmapSource);
                }
            }
        }

        public bool IsRund => IsEllipseChecked;

        /// <summary>
        /// Round mode uses the ellipse height, and rectangle mode uses the mean of both sides; for
        /// example, width 80 and height 120 give 100.
        /// </summary>
        public double RohrInnenDurchmesserMm => IsEllipseChecked ? EllipseHeight : (RectangleWidth + RectangleHeight) / 2;

        /// <summary>
        /// The flags are checked in ascending order, and the first one that is true wins. If DN100
        /// and DN200 are both set, the result is 100. If none is set, the result is null, which
        /// keeps ShowOk false in ellipse mode.
        /// </summary>
        public double? RohrInnenDurchmesserMmSelected
        {
            get
            {
                double? value = null;
                if (IsDN70Selected)
                {
                    value = 70;
                }
                else if (IsDN100Selected)
                {
                    value = 100;
                }
                else if (IsDN110Selected)
                {
                    value = 110;
                }
                else if (IsDN125Selected)
                {
                    value = 125;
                }
                else if (IsDN150Selected)
                {
                    value = 150;
                }
                else if (IsDN160Selected)
                {
                    value = 160;
                }
                else if (IsDN200Selected)
                {
                    value = 200;
                }
                else if (IsDN250Selected)
                {
                    value = 250;
                }
                return value;
            }
        }

        /// <summary>
        /// Every DN setter stores its flag and requests ShowOk = true without raising a change
        /// event for the flag itself. This applies even before the measurement is finished, subject
        /// only to _neverShowOk.
        /// </summary>
        public bool IsDN70Selected
        {
            get { return _isDN70Selected; }
            set
            {
                _isDN70Selected = value;
                ShowOk = true;
            }
        }

        public bool IsDN100Selected
        {
            get { return _isDN100Selected; }
            set
            {
                _isDN100Selected = value;
                ShowOk = true;
            }
        }

        public bool IsDN110Selected
        {
            get { return _isDN110Selected; }
            set
            {
                _isDN110Selected = value;
                ShowOk = true;
            }
        }

        public bool IsDN125Selected
        {
            get { return _isDN125Selected; }
            set
            {
                _isDN125Selected = value;
                ShowOk = true;
            }
        }

        public bool IsDN150Selected
        {
            get { return _isDN150Selected; }
            set
            {
                _isDN150Selected = value;
                ShowOk = true;
            }
        }

        public bool IsDN160Selected
        {
            get { return _isDN160Selected; }
            set
            {
                _isDN160Selected = value;
                ShowOk = true;
            }
        }

        public bool IsDN200Selected
        {
            get { return _isDN200Selected; }
            set
            {
                _isDN200Selected = value;
                ShowOk = true;
            }
        }

        public bool IsDN250Selected
        {
            get { return _isDN250Selected; }
            set
            {
                _isDN250Selected = value;
                ShowOk = true;
            }
        }

        public bool IsDebug
        {
            get { return _isDebug; }
            private set
            {
                _isDebug = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsDebug)));
            }
        }

        public bool IsEllipseChecked
        {
            get { return _isEllipseChecked; }
            set
            {
                if (_isEllipseChecked != value)
                {
                    _isEllipseChecked = value;
                    // Switching between round and rectangle mode re-evaluates the size choice, the
                    // OK button and which shape is drawn.
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEllipseChecked)));
                    UpdateShowDurchmesserAuswahl();
                    UpdateShowOk();
                    UpdateEllipseRectangleVisibility();
                }
            }
        }

        /// <summary>
        /// The three rectangle check states select what Resize changes: Breite first, then Höhe,
        /// then Rotate.
        /// </summary>
        public bool IsRectangleHöheChecked
        {
            get { return _isRectangleHöheChecked; }
            set
            {
                if (_isRectangleHöheChecked != value)
                {
                    _isRectangleHöheChecked = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsRectangleHöheChecked)));
                    UpdateEllipseRectangleVisibility();
                }
            }
        }

        public bool IsRectangleBreiteChecked
        {
            get { return _isRectangleBreiteChecked; }
            set
            {
                if (_isRectangleBreiteChecked != value)
                {
                    _isRectangleBreiteChecked = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsRectangleBreiteChecked)));
                    UpdateEllipseRectangleVisibility();
                }
            }
        }

        public bool IsRectangleRotateChecked
        {
            get { return _isRectangleRotateChecked; }
            set
            {
                if (_isRectangleRotateChecked != value)
                {
                    _isRectangleRotateChecked = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsRectangleRotateChecked)));
                    UpdateEllipseRectangleVisibility();
                }
            }
        }

        public bool IsRectangleVisible
        {
            get { return _isRectangleVisible; }
            private set
            {
                _isRectangleVisible = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsRectangleVisible)));
            }
        }
        /// <summary>
        /// The setter also notifies RectangleWidthScaliert, so the bound drawn size follows the raw
        /// width.
        /// </summary>
        public double RectangleWidth
        {
            get { return _rectangleWidth; }
            set
            {
                _rectangleWidth = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RectangleWidth)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RectangleWidthScaliert)));
            }
        }

        public double RectangleWidthScaliert => RectangleWidth * Scale;

        public double RectangleHeight
        {
            get { return _rectangleHeight; }
            set
            {
                _rectangleHeight = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RectangleHeight)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RectangleHeightScaliert)));
            }
        }

        public double RectangleHeightScaliert => RectangleHeight * Scale;

        public double RectangleRotation
        {
            get { return _rectangleRotation; }
            set
            {
                _rectangleRotation = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RectangleRotation)));
            }
        }

        public double Innendurchmesser
        {
            get { return _innendurchmesser; }
            set
            {
                _innendurchmesser = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Innendurchmesser)));
            }
        }
        public string Zusatztext
        {
            get
            {
                return _zusatztext;
            }
            set
            {
                _zusatztext = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Zusatztext)));
            }
        }

        public double GrafikScaleX
        {
            get { return _grafikScaleX; }
            set
            {
                _grafikScaleX = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GrafikScaleX)));
            }
        }

        public double GrafikScaleY
        {
            get { return _grafikScaleY; }
            set
            {
                _grafikScaleY = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GrafikScaleY)));
            }
        }

        /// <summary>
        /// The setter notifies only the four derived *Scaliert properties, which are the values the
        /// view needs to redraw when the scale changes.
        /// </summary>
        public double Scale
        {
            get { return _scale; }
            private set
            {
                _scale = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EllipseWidthScaliert)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EllipseHeightScaliert)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RectangleWidthScaliert)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RectangleHeightScaliert)));
            }
        }
        public double GrafikTranslateX
        {
            get { return _grafikTranslateX; }
            set
            {
                _grafikTranslateX = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GrafikTranslateX)));
            }
        }

        public double GrafikTranslateY
        {
            get { return _grafikTranslateY; }
            set
            {
                _grafikTranslateY = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GrafikTranslateY)));
            }
        }

        public string Zusatztext2
        {
            get
            {
                return _zusatztext2;
            }
            set
            {
                _zusatztext2 = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Zusatztext2)));
            }
        }

        /// <summary>
        /// Turned on by MessungFinish once a measurement with at least one line has finished.
        /// </summary>
        public bool IsNeuMessenEnabled
        {
            get { return _isNeuMessenEnabled; }
            private set
            {
                if (_isNeuMessenEnabled != value)
                {
                    _isNeuMessenEnabled = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsNeuMessenEnabled)));
                }
            }
        }

        /// <summary>
        /// Ellipse sizes are in measurement units; EllipseWidthScaliert and EllipseHeightScaliert
        /// are the same sizes multiplied by Scale.
        /// </summary>
        public double EllipseWidth
        {
            get { return _ellipseWidth; }
            set
            {
                _ellipseWidth = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EllipseWidth)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EllipseWidthScaliert)));
            }
        }

        public double EllipseWidthScaliert => EllipseWidth * Scale;


        public double EllipseHeightScaliert => EllipseHeight * Scale;

        public bool IsEllipseVisible
        {
            get { return _isEllipseVisible; }
            private set
            {
                _isEllipseVisible = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsEllipseVisible)));
            }
        }

        public double EllipseHeight
        {
            get { return _ellipseHeight; }
            set
            {
                _ellipseHeight = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EllipseHeight)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EllipseHeightScaliert)));
            }
        }

        public double EllipseTranslateX
        {
            get { return _ellipseTranslateX; }
            set
            {
                _ellipseTranslateX = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EllipseTranslateX)));
            }
        }

        public double EllipseTranslateY
        {
            get { return _ellipseTranslateY; }
            set
            {
                _ellipseTranslateY = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EllipseTranslateY)));
            }
        }


        /// <summary>
        /// Lines are added on the UI dispatcher thread by Lasermessung_LaserpunktBerechnet.
        /// </summary>
        public ObservableCollection<LaserLine> CollectionOfLines => _collectionOfLines;


        public HDLasermessungKreisViewModel(KameraRenvenoSchwenkkopfHD kameraRenvenoSchwenkkopfHD, Lasermessung lasermessung, JoystickManager joystickManager, bool neverShowOk)
        {
            _kameraRenvenoSchwenkkopfHD = kameraRenvenoSchwenkkopfHD;
            _lasermessung = lasermessung;
            // UsePunktewolke is enabled for the lifetime of this screen.
            _lasermessung.UsePunktewolke = true;
            // The camera must implement IKameraLasermessung, because the event subscription below
            // uses the cast result without a null check.
            _kameraLasermessung = kameraRenvenoSchwenkkopfHD as IKameraLasermessung;
            _joystickManager = joystickManager;
            _neverShowOk = neverShowOk;
            if (joystickManager != null)
            {

                // The joystick is switched to the ZalvoDor mapping and routed to this instance.
                // Cancel and Ok later switch it back to the peripheral mapping.
                joystickManager.SetJoystickMappingZalvoDor();
                joystickManager.InputCommandReceiver = this;
            }
            // The K70 variant gets the PixelEntfernungs parameter, exposure 8500 and max-RGB
            // detection while measuring. MessungFinish and Cancel call the parameterless
            // SetBelichtungszeit again.
            if (kameraRenvenoSchwenkkopfHD is KameraRenvenoK70HD renveno70)
            {
                lasermessung.SetParameter(LaserParameter.PixelENtfernung, renveno70.PixelEntfernungs);
                renveno70.SetBelichtungszeit(8500);
                _lasermessung.DetectMaxRgbValue = true;
            }
            // Both handlers are attached before LasermessungStart, so no early point or finish
            // event is lost.
            _lasermessung.LaserpunktBerechnet += Lasermessung_LaserpunktBerechnet;
            _kameraLasermessung.LasermessungFertig += _kameraLasermessung_LasermessungFertig;
            _kameraLasermessung.LasermessungStart();
        }

        private void _kameraLasermessung_LasermessungFertig()
        {
            MessungFinish();
        }

        /// <summary>
        /// When no line was collected, this only restores the K70 settings and leaves
        /// MessungFinished false, so nothing is shown and NeuMessen stays disabled.
        /// </summary>
        public void MessungFinish()
        {
            if (_kameraRenvenoSchwenkkopfHD is KameraRenvenoK70HD renveno70)
            {
                _lasermessung.DetectMaxRgbValue = false;
                renveno70.SetBelichtungszeit();
            }
            // The Any check is required because LINQ Min and Max throw on an empty sequence.
            if (CollectionOfLines.Any())
            {
                // Setting MessungFinished first stops any queued point callbacks from adding
                // further lines while the sizes are computed.
                MessungFinished = true;
                IsNeuMessenEnabled = true;
                // The bounding box spans both endpoints of every line. For example, if X values
                // run from 10 to 110 and Y values from -30 to 50, then breite is 100, höhe is 80
                // and durchmesser is 90.
                double minX1 = CollectionOfLines.Min(col => col.X1);
                double minX2 = CollectionOfLines.Min(col => col.X2);
                double minY1 = CollectionOfLines.Min(col => col.Y1);
                double minY2 = CollectionOfLines.Min(col => col.Y2);

                double minX = Math.Min(minX1, minX2);
                double minY = Math.Min(minY1, minY2);
                double maxX1 = CollectionOfLines.Max(col => col.X1);
                double maxX2 = CollectionOfLines.Max(col => col.X2);
                double maxY1 = CollectionOfLines.Max(col => col.Y1);
                double maxY2 = CollectionOfLines.Max(col => col.Y2);
                double maxX = Math.Max(maxX1, maxX2);
                double maxY = Math.Max(maxY1, maxY2);
                double breite = (maxX - minX);
                double höhe = (maxY - minY);
                double durchmesser = (breite + höhe) / 2.0;

                // Both text lines format values with two decimals.
                Zusatztext = $"MessungOben: {minY:F2}" + $" |MessungUnten: {maxY:F2}" + $" |MessungLinks: {minX:F2}" +
                    $" |MessungRechts: {maxX:F2}";

                Zusatztext2 = $"Breite: {breite:F2}" + $" |Höhe: {höhe:F2}";

                EllipseTranslateX = 0;
                EllipseTranslateY = 0;
                // This fits the mean diameter into 390 display units. Using the example above, 390
                // / 90 gives a scale of about 4.33.
                double scale = 390.0 / durchmesser;
                GrafikScaleX = scale;
                GrafikScaleY = scale;

                Scale = scale;

                // The offsets move the box centre to the origin. With X from 10 to 110,
                // GrafikTranslateX = (110 + 10) * -0.5 = -60, and with Y from -30 to 50,
                // GrafikTranslateY = -10.
                GrafikTranslateY = (maxY + minY) * -0.5;
                GrafikTranslateX = (maxX + minX) * -0.5;

                // Both shape forms are seeded from the same box: a circle with the mean diameter,
                // and a rectangle with the measured width and height.
                EllipseWidth = durchmesser;
                EllipseHeight = durchmesser;
                Innendurchmesser = durchmesser;
                RectangleWidth = breite;
                RectangleHeight = höhe;

                // Each line gets the same offset and scale as the graphic, so lines and shapes
                // share one coordinate frame.
                foreach (var col in _collectionOfLines)
                {
                    col.OffsetX = GrafikTranslateX;
                    col.OffsetY = GrafikTranslateY;
                    col.Scale = scale;
                }
                UpdateEllipseRectangleVisibility();
            }
        }

        /// <summary>
        /// Before a measurement is finished neither shape is shown; afterwards exactly one is
        /// shown, chosen by IsEllipseChecked.
        /// </summary>
        private void UpdateEllipseRectangleVisibility()
        {
            if (MessungFinished)
            {
                if (IsEllipseChecked)
                {
                    IsEllipseVisible = true;
                    IsRectangleVisible = false;
                }
                else
                {
                    IsEllipseVisible = false;
                    IsRectangleVisible = true;
                }
            }
            else
            {
                IsEllipseVisible = false;
                IsRectangleVisible = false;
            }
        }

        /// <summary>
        /// The outer check avoids queueing work once the measurement is finished. The inner check
        /// repeats it on the UI thread, because MessungFinish may run between queueing and
        /// execution. Points with length 0 or less are dropped.
        /// </summary>
        private void Lasermessung_LaserpunktBerechnet(float länge, int pixel, double? istDrehWinkel)
        {
            if (!MessungFinished)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (länge > 0 && !MessungFinished)
                    {
                        if (istDrehWinkel != null)
                        {
                            // The angle is taken from the event if it is present, otherwise from
                            // the camera's current IstDrehWinkelGrad. In both cases it is shifted
                            // by -90 before the LaserLine is built.
                            CollectionOfLines.Add(new LaserLine(istDrehWinkel.Value - 90, länge, pixel));
                        }
                        else
                        {
                            CollectionOfLines.Add(new LaserLine(_kameraRenvenoSchwenkkopfHD.IstDrehWinkelGrad - 90, länge, pixel));
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Resetting MessungFinished first lets new point events through again. Its setter also
        /// sets ShowOk and ShowDurchmesserAuswahl back to false.
        /// </summary>
        public void NeuMessen()
        {
            if (_kameraRenvenoSchwenkkopfHD is KameraRenvenoK70HD renveno70)
            {
                renveno70.SetBelichtungszeit(8500);
                _lasermessung.DetectMaxRgbValue = true;
            }
            MessungFinished = false;
            CollectionOfLines.Clear();
            UpdateEllipseRectangleVisibility();
            _kameraLasermessung?.LasermessungStart();
        }


        /// <summary>
        /// The joystick mapping and the K70 exposure are restored before the measurement is
        /// aborted. TryClose runs before Dispose detaches the handlers.
        /// </summary>
        public void Cancel()
        {
            if (_joystickManager != null)
                _joystickManager.SetJoystickMappingPeripherie();
            if (_kameraRenvenoSchwenkkopfHD is KameraRenvenoK70HD renveno70)
            {
                renveno70.SetBelichtungszeit();
            }
            _kameraLasermessung?.LasermessungAbbruch();
            TryClose();
            Dispose();
        }

        /// <summary>
        /// Detaches both event handlers. The joystick receiver is cleared only if it still points
        /// to this instance, so a receiver installed by another screen is left in place.
        /// </summary>
        public void Dispose()
        {
            _lasermessung.LaserpunktBerechnet -= Lasermessung_LaserpunktBerechnet;
            if (_kameraLasermessung != null)
                _kameraLasermessung.LasermessungFertig -= _kameraLasermessung_LasermessungFertig;
            if (_joystickManager != null && _joystickManager.InputCommandReceiver == this)
                _joystickManager.InputCommandReceiver = null;
        }

        /// <summary>
        /// Each call shifts the ellipse by x / 20; for example, an input of 40 moves it by 2.
        /// </summary>
        public void SetMoveX(int x)
        {
            EllipseTranslateX += ((double)x / 20);

        }

        public void SetMoveY(int y)
        {
            // The Y offset is subtracted, so a positive input lowers EllipseTranslateY, which
            // moves the ellipse up in WPF coordinates where Y grows downward.
            EllipseTranslateY -= ((double)y / 20);
        }

        public void SetNavigateVertical(int value) { }



        /// <summary>
        /// The grid snapshot is stored in BitmapSource before the screen closes and Dispose
        /// detaches its handlers.
        /// </summary>
        public void Ok()
        {
            BitmapSource = RenderBitmap(_grdMessung, 720, 720);
            if (_joystickManager != null)
                _joystickManager.SetJoystickMappingPeripherie();
            TryClose();
            Dispose();
        }

        /// <summary>
        /// The visual is painted through a VisualBrush into a rectangle of the requested size,
        /// stretched by the brush's default Fill. It is rendered at 96 DPI in Pbgra32, with
        /// fractional sizes rounded up to whole pixels.
        /// </summary>
        public BitmapSource RenderBitmap(Visual visual, double renderWidth, double renderHeight)
        {
            var visualBrush = new VisualBrush(visual);
            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawRectangle(visualBrush, null, new Rect(0, 0, renderWidth, renderHeight));
            }

            var renderTargetBitmap = new RenderTargetBitmap((int)Math.Ceiling(renderWidth),
                                                            (int)Math.Ceiling(renderHeight), 96, 96,
                                                            PixelFormats.Pbgra32);
            renderTargetBitmap.Render(drawingVisual);
            return renderTargetBitmap;
        }

        public Action<int> ActionSetMoveX { get; set; }
        public Action<int> ActionSetMoveY { get; set; }
        public Action<int> ActionSetNavigateVertical { get; set; }
        public void SetNavigateOk() { }

        public Action ActionSetNavigateOk { get; set; }

        /// <summary>
        /// Each step changes the chosen value by value / 40; for example, 80 adds 2. Only the first
        /// matching case acts: the visible ellipse, then rectangle width, height, then rotation.
        /// Innendurchmesser follows the ellipse width.
        /// </summary>
        public void Resize(int value)
        {
            if (IsEllipseVisible)
            {
                EllipseWidth += (double)value / 40;
                EllipseHeight += (double)value / 40;
                Innendurchmesser = EllipseWidth;
            }
            else if (IsRectangleBreiteChecked)
            {
                RectangleWidth += (double)value / 40;
            }
            else if (IsRectangleHöheChecked)
            {
                RectangleHeight += (double)value / 40;
            }
            else if (IsRectangleRotateChecked)
            {
                RectangleRotation += (double)value / 40;
            }
        }

        public Action<int> ActionResize { get; set; }
    }
}

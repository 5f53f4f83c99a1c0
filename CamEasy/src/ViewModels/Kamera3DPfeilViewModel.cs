/*
 * Shows a yellow 3D arrow with a curved rotate handle in a WPF Viewport3D, oriented by
 * look-direction events from the camera. Each event sets the pitch and yaw rotations on the UI
 * dispatcher, and the very first one also seeds CustomRotation. After that, dragging the handle
 * changes only CustomRotation. Viewport3DLoaded has to run before any drag, because the mouse
 * handlers measure positions against that viewport.
 */
using EventAggregator;
using EventAggregator.Events.Hardware;
using PeripherieBus.Contract;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Utilities;

namespace CamEasy.ViewModels
{
	public class Kamera3DPfeilViewModel : Caliburn.Micro.Screen, ISubscriber<HDKamera3DLookDirectionChanged>
	{
		public bool IsInit { get; set; } = false;

		public KameraRenvenoHD KameraRenvenoHD { get; set; } = null;

		public Model3DGroup Light { get; } = new Model3DGroup();
		public PerspectiveCamera Camera { get; }
		public AxisAngleRotation3D CameraLookSteigung { get; } = new AxisAngleRotation3D(new Vector3D(1.0, 0.0, 0.0), 0.0);
		public AxisAngleRotation3D CameraLookInvertedSteigung { get; } = new AxisAngleRotation3D(new Vector3D(1.0, 0.0, 0.0), 0.0);
		public AxisAngleRotation3D CameraLookRotation { get; } = new AxisAngleRotation3D(new Vector3D(0.0, -1.0, 0.0), 0.0);
		public AxisAngleRotation3D CustomRotation { get; } = new AxisAngleRotation3D(new Vector3D(0.0, -1.0, 0.0), 0.0);

		private bool _isEasyTab;
		private Viewport3D _viewport3D;
		private readonly ContainerUIElement3D _container = new ContainerUIElement3D();
		private readonly Material _material;
		private readonly GeometryModel3D _gmArrow;
		private readonly GeometryModel3D _gmRotate;
		private readonly ModelUIElement3D _uieRotate;
		/// <summary>
		/// Arrow direction in model space: length 2.4 along negative Z.
		/// </summary>
		private readonly Vector3D _north = new Vector3D(0, 0, -2.4);

		private bool _isMouseDown;
		private Point _mouseDownPos;
		private Cursor _closedHand;
		private Cursor _openHand;
		private double _viewSteigung;

		public double ViewSteigung
		{
			get => _viewSteigung;
			set
			{
				_viewSteigung = value;
				NotifyOfPropertyChange(() => ViewSteigung);
			}
		}

		public Kamera3DPfeilViewModel(bool isEasyTab)
		{
			this._isEasyTab = isEasyTab;
			// The camera looks down the Y axis from above. The tiny Z offset keeps the look
			// direction from being exactly parallel to the up vector (0,1,0), which would leave
			// the view orientation undefined.
			this.Camera = new PerspectiveCamera(new Point3D(0, 5, 1E-3), new Vector3D(0, -5, -1E-3), new Vector3D(0, 1, 0), 60)
			{
				NearPlaneDistance = 0.01,
			};

			Light.Children.Add(new AmbientLight());
			this._material = new DiffuseMaterial(Brushes.Yellow);
			_material.Freeze();

			double radius = 0.15;
			this._gmArrow = BuildModel(this._material, (mb) =>
			{
				var origin = new Point3D(0, 0, 0);
				mb.AddArrow(origin, origin + _north, 0.3, 3.0, 18);
			});
			this._container.Children.Add(this._gmArrow.ToModelUIElement3D());

			this._gmRotate = BuildModel(this._material, (mb) =>
			{
				mb.AddBend(1.0, radius * 2, 180, new Point3D(0, 0, 0));
				double arrowLength = radius * 4;
				mb.AddConus(new Point3D(0, 0, -1 - arrowLength / 2), new Point3D(-arrowLength, 0, -1 - arrowLength / 2), arrowLength, 18);
				mb.AddConus(new Point3D(0, 0, 1 + arrowLength / 2), new Point3D(-arrowLength, 0, 1 + arrowLength / 2), arrowLength, 18);
			});
			// The handle is turned 90 degrees about -Y, then counter-tilted by the inverted pitch.
			// The container then applies the pitch, so the two tilts cancel and the handle stays
			// level while the arrow tilts.
			this._gmRotate.Transform = new Transform3DGroup()
			{
				Children = new Transform3DCollection()
				{
					new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, -1, 0), 90)),
					new RotateTransform3D(CameraLookInvertedSteigung),
				}
			};
			this._uieRotate = this._gmRotate.ToModelUIElement3D();
			this._uieRotate.PreviewMouseLeftButtonDown += UieRotate_PreviewMouseLeftButtonDown;
			this._uieRotate.PreviewMouseLeftButtonUp += UieRotate_PreviewMouseLeftButtonUp;
			this._uieRotate.PreviewMouseMove += UieRotate_PreviewMouseMove;
			this._uieRotate.QueryCursor += UieRotate_QueryCursor;
			this._container.Children.Add(this._uieRotate);

			// Transforms in the group apply in order: pitch first, then the look yaw, then the
			// user's extra rotation.
			_container.Transform = new Transform3DGroup()
			{
				Children = new Transform3DCollection()
				{
					new RotateTransform3D(CameraLookSteigung),
					new RotateTransform3D(CameraLookRotation),
					new RotateTransform3D(CustomRotation),
				}
			};

			this._closedHand = Application.Current.Resources["CursorClosedHand"] as Cursor;
			this._openHand = Application.Current.Resources["CursorOpenHand"] as Cursor;
		}

		private void UieRotate_QueryCursor(object sender, QueryCursorEventArgs e)
		{
			e.Cursor = this._isMouseDown ? _closedHand : _openHand;
		}

		/// <summary>
		/// The angle is measured clockwise from screen-up around the viewport centre. A point
		/// straight right of centre gives Atan2(d, 0) = 90 degrees. Dragging from top to right
		/// therefore adds 90 to the angle saved at mouse-down.
		/// </summary>
		private void UieRotate_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (this._isMouseDown)
			{
				Point pos = e.GetPosition(this._viewport3D);
				Point centerPos = new Point(this._viewport3D.ActualWidth / 2.0, this._viewport3D.ActualHeight / 2.0);
				Vector diff = pos - centerPos;
				double rot = Math.Atan2(diff.X, -diff.Y) / Math.PI * 180 - _mouseDownRot;
				this.CustomRotation.Angle = this._mouseDownRotationAngle + rot;
			}
		}

		private void UieRotate_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			this._isMouseDown = false;
			this._uieRotate.ReleaseMouseCapture();
		}

		private double _mouseDownRot;
		private double _mouseDownRotationAngle;

		/// <summary>
		/// Mouse capture keeps move and up events arriving while the pointer leaves the handle. The
		/// start angle and current rotation are saved so moves apply relative changes.
		/// </summary>
		private void UieRotate_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this._isMouseDown = true;
			this._uieRotate.CaptureMouse();
			this._mouseDownPos = e.GetPosition(this._viewport3D);

			Point centerPos = new Point(this._viewport3D.ActualWidth / 2.0, this._viewport3D.ActualHeight / 2.0);
			Vector diff = this._mouseDownPos - centerPos;
			this._mouseDownRot = Math.Atan2(diff.X, -diff.Y) / Math.PI * 180;
			this._mouseDownRotationAngle = CustomRotation.Angle;
		}

		/// <summary>
		/// Later calls are ignored, so the light and the container are never added to a second
		/// viewport or added twice.
		/// </summary>
		public void Viewport3DLoaded(Viewport3D viewport3D)
		{
			if (this._viewport3D != null)
			{ 
				return;
			}

			this._viewport3D = viewport3D;
			this._viewport3D.Camera = this.Camera;
			this._viewport3D.Children.Add(new ModelVisual3D()
			{
				Content = Light
			});
			this._viewport3D.Children.Add(_container);
		}

		/// <summary>
		/// The builder is disposed once the mesh is taken from it, so build must not keep a
		/// reference to it.
		/// </summary>
		GeometryModel3D BuildModel(Material material, Action<MeshBuilder> build)
		{
			if (material == null)
			{
				throw new ArgumentNullException("material");
			}
			if (build == null)
			{
				throw new ArgumentNullException("build");
			}

			MeshGeometry3D mesh;
			using (MeshBuilder mb = new MeshBuilder(false))
			{
				build(mb);
				mesh = mb.ToMeshGeometry3D();
			}
			return mesh.ToGeometryModel3D(material);
		}

		/// <summary>
		/// Look-direction events are received only while the screen is active.
		/// </summary>
		protected override void OnActivate()
		{
			base.OnActivate();
			EventAggregator.EventAggregator.Instance.Subscribe(this);
		}

		protected override void OnDeactivate(bool close)
		{
			EventAggregator.EventAggregator.Instance.Unsubscribe(this);
			base.OnDeactivate(close);
		}

		private Vector3D _currentLookDirection;
		/// <summary>
		/// Normalizing first keeps Y within Asin's domain. Straight up (0,1,0) gives a pitch of 90,
		/// and (1,0,0) gives a yaw of 0. Property changes are posted to the application dispatcher
		/// because the WPF rotation objects belong to the UI thread.
		/// </summary>
		public void OnEventHandler(HDKamera3DLookDirectionChanged e)
		{
			Vector3D vector = e.LookDirection;
			vector.Normalize();

			_currentLookDirection = vector;

			// Steigung: Vertikales 90 = 90; Horitontal 0 = 0
			double steigungGrad = Math.Asin(vector.Y) / Math.PI * 180;

			_currentLookDirection = vector;

			var rotationGrad = Math.Atan2(vector.Z, vector.X) / Math.PI * 180;

			System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				// Steigung: Vertikales 90 = 90; Horitontal 0 = 0
				CameraLookSteigung.Angle = steigungGrad;
				// Steigung: Vertikales 90 = -90; Horitontal 0 = 0
				CameraLookInvertedSteigung.Angle = -steigungGrad;

				// CustomRotation is seeded only on the first event, so later events do not undo
				// the user's drag. On the easy tab, a yaw of 0 seeds 180. Other cameras get a
				// fixed extra offset that depends on the camera type.
				if (!IsInit)
				{
					if (this._isEasyTab)
					{
						CustomRotation.Angle = 180 - rotationGrad;
					}
					else
					{
						if (KameraRenvenoHD is KameraRenvenoK28HD)
						{
							CustomRotation.Angle = 180 - rotationGrad - 7;
						}
						else
						{
							CustomRotation.Angle = 180 - rotationGrad + 10;
						}
					}

					IsInit = true;
				}

				CameraLookRotation.Angle = rotationGrad;
				// A pitch of 0 gives -12.5, and 90 gives -93.5.
				ViewSteigung = -steigungGrad * 0.9 - 12.5;
			}), Array.Empty<object>());
		}
	}
}

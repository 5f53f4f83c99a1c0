/*
 * Opens the joystick manager and the peripheral bus and works out which device variant is
 * attached. It then turns bus events about the battery, the position counter and the cameras into
 * its own events and CAN messages. The constructor runs the joystick setup, then the bus setup,
 * then CheckDevice, because CheckDevice reads state from both. The flags that CheckDevice sets
 * decide how cameras are switched. On EasyHd devices a message goes to one fixed address. On other
 * devices power goes to a digital reel, a converter or the joystick. CloseHardware powers things
 * down and then closes both devices.
 */
using pelriRel;
using Joystick.Manager;
using PeripherieBus;
using PeripherieBus.Contract;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace CamEasy.Hardware
{
	public partial class HardwareManager
	{
		private PeripherieBus.PeripherieBus _peripherieBus;

		private JoystickManager _joystickManager;
		private ICanMessageProvider _canMessageProvider;
		private ICanMessageProviderHD _canMessageProviderHD;

		public bool IsEasyTab { get { return _isEasyTab; } }
		public bool IsCompactHd { get { return _isCompactHd; } }

		public bool IsEasyHd { get { return _isEasyHd; } }

		/// <summary>
		/// Starts as true, before any flash message has been sent. After that it holds the mode
		/// sent last by StarteBlitzlicht or BeendeBlitzlicht.
		/// </summary>
		private bool _isBlitzlicht = true;

		public bool IsBlitzlicht
		{
			get { return _isBlitzlicht; }
		}

		public PeripherieBus.PeripherieBus PeripherieBus
		{
			get { return _peripherieBus; }
		}

		public JoystickManager JoystickManager { get { return _joystickManager; } }

		public HardwareManager()
			: this(Global.JoystickManagement.GetManagerInstance(), Global.PeripherieManagement.GetPeripherieInstance())
		{
		}

		// Joystick-Manager und Bus von außen, ohne Global.State (das WPF braucht), für Tests
		internal HardwareManager(JoystickManager joystickManager, PeripherieBus.PeripherieBus peripherieBus)
		{
			InitJoystickManager(joystickManager);
			InitPeripherie(peripherieBus);
			CheckDevice();
		}

		/// <summary>
		/// Makes sure the low-battery warning fires only once while the voltage is in the warning
		/// band. It is cleared again only when the smoothed voltage drops below 10000.
		/// </summary>
		bool _warnungGezeigt;
		bool _isEasyHd;
		bool _isCompactHd;
		bool _isEasyTab;
		bool _doubleCheckedDevice;

		/// <summary>
		/// Checks the variants in this order: the Compact HD joystick, then the EasyHD 2023
		/// joystick, then the board software numbers. When no software numbers are present yet, it
		/// waits 1 s on the calling thread and tries once more. If they are still missing, all
		/// three flags stay false. The first item with ID 34 means EasyHd and the first with ID 52
		/// means EasyTab. An item that matches neither causes one repeat of the check, with the
		/// same 1 s wait, before the loop goes on to the next item.
		/// </summary>
		private void CheckDevice()
		{
			if (!JoystickManager.IsJoystickCompactHdConnected)
			{
				if (!JoystickManager.IsJoystickEasyHD_2023Connected)
				{
					var sw = _peripherieBus?.PlatinenSoftwareNummern?.ToArray();
					if (sw == null)
					{
						if (!_doubleCheckedDevice)
						{
							_doubleCheckedDevice = true;
							Thread.Sleep(1000);
							CheckDevice();
							return;
						}
					}
					else
					{
						foreach (var item in sw)
						{
							if (item.SoftwareID == 34)
							{
								_isEasyHd = true;
								return;
							}
							if (item.SoftwareID == 52)
							{
								_isEasyHd = false;
								_isEasyTab = true;
								return;
							}
							_isEasyHd = false;
							if (!_doubleCheckedDevice)
							{
								_doubleCheckedDevice = true;
								Thread.Sleep(1000);
								CheckDevice();
							}
						}
					}
				}
				else
				{
					_isCompactHd = false;
					_isEasyHd = true;
					_isEasyTab = false;
				}
			}
			else
			{
				_isCompactHd = true;
				_isEasyHd = false;
				_isEasyTab = false;
			}
		}

		void InitJoystickManager(JoystickManager joystickManager)
		{
			_joystickManager = joystickManager;
			_joystickManager.Open(false);
			_joystickManager.SetJoystickMappingPeripherie(false);
			_joystickManager.KalibriereJoystick(true);
			_joystickManager.SendStromAn();
		}

		void InitPeripherie(PeripherieBus.PeripherieBus peripherieBus)
		{
			_peripherieBus = peripherieBus;
			// If opening fails, the bus is closed, but setup still goes on: events are registered
			// and the message providers are still read from the bus.
			if (!_peripherieBus.Open())
			{
				_peripherieBus.Close();
			}
			RegisterEvents();
			_canMessageProvider = _peripherieBus.CanMessageProvider;
			_canMessageProviderHD = _peripherieBus.CanMessageProviderHD;
		}

		int _maxKapazität = 0;
		private double? _spannungGedämpft;
		private int? _lastSpannung;

		private void AkkuRenveno_AkkuMaxCapazitätChanged(int maxKapazität)
		{
			_maxKapazität = maxKapazität;
		}

		void _peripherieBus_AkkuChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// On EasyTab the fill level and current draw are passed on unchanged. On other devices the
		/// voltage is smoothed as (old × 4 + new) / 5; for example, 18000 followed by a reading of
		/// 17000 gives 17800. Listeners to AkkuSpannungChanged get the raw reading, not the
		/// smoothed one.
		/// </summary>
		void AkkuRenveno_AkkuChanged(int spannung, int stromVerbrauch, int kapazitätGesamt, int kapazitätRest, int füllstand, int status)
		{
			if (IsEasyTab)
			{
				AkkuProzentChanged?.Invoke(füllstand, stromVerbrauch);
			}
			else
			{
				if (_spannungGedämpft == null)
				{
					_spannungGedämpft = spannung;
				}
				else
				{
					_spannungGedämpft = (_spannungGedämpft.Value * 4 + spannung) / 5;
				}



				AkkuSpannungChanged?.Invoke(spannung);

				// The warning fires when the smoothed value is inside (10000, 17500) and lower
				// than the previous smoothed value. On the first reading _lastSpannung is null,
				// the comparison is false, and so no warning is raised.
				if (_spannungGedämpft < 17500 && _spannungGedämpft > 10000)
				{
					if (!_warnungGezeigt)
					{
						if (_lastSpannung > _spannungGedämpft)
						{
							_warnungGezeigt = true;
							ShowAkkuWarnung?.Invoke();
						}
					}
				}
				else if (_spannungGedämpft < 10000)
				{
					_warnungGezeigt = false;
				}

				_lastSpannung = (int)_spannungGedämpft.Value;
			}
		}

		private void _peripherieBus_StationierungObjectChanged()
		{
			if (_peripherieBus.Stationierung != null)
			{
				// Removing the handler before adding it keeps exactly one subscription, even when
				// the same position object is reported more than once.
				_peripherieBus.Stationierung.StationierungChange -= new EventStationierungChange(Stationierung_StationierungChange);
				_peripherieBus.Stationierung.StationierungChange += new EventStationierungChange(Stationierung_StationierungChange);
			}
		}

		public event Action<bool, string> KamerasAktivChanged;

		public event Action<decimal> StationierungChanged;



		private void Stationierung_StationierungChange()
		{
			if (_peripherieBus?.Stationierung != null)
			{
				var stationierung = _peripherieBus.Stationierung.StationierungMeter;
				Global.OSD.SetStationierung(stationierung);
				StationierungChanged?.Invoke(stationierung);
			}
		}

		/// <summary>
		/// Acts only for an HD camera that allows zoom. The zoom is multiplied by 10 and sent as a
		/// short, so 2.5 becomes 25, in a message addressed to that camera's IP.
		/// </summary>
		private void _peripherieBus_KameraHDZoomChanged(float obj)
		{
			if (_peripherieBus != null)
			{
				var kamera = _peripherieBus.KameraRenveno as KameraRenvenoHD;
				if (kamera != null)
				{
					if (kamera.IsZoomErlaubt)
					{
						kamera.Zoom = obj;
						kamera.PublishZoomChanged();
						var msg = _canMessageProviderHD.SendHelligkeitsHistrogrammInfos(0, 0, (short)(obj * 10), 1);
						msg.IP_ADDRESS = (uint)kamera.IPAdresse;
						_peripherieBus.SendToCan(msg);
					}
				}
			}
		}

		/// <summary>
		/// Tests the camera types in order and the first match wins. Each supported HD camera gets
		/// the same setup: raise KameraChanged(true, false), turn off autopilot, hook up movement,
		/// ignore the next picture loss, ask for type and version, and start the flash. A K70HD on
		/// EasyHd is switched off instead, after 500 ms. A K28HD, or a Compact HD reel, turns the
		/// flash off.
		/// </summary>
		private void _peripherieBus_KameraChanged(object sender, EventArgs e)
		{
			var k50hd = _peripherieBus.KameraRenveno as KameraRenvenoK50HD;
			if (k50hd != null)
			{
				KameraChanged?.Invoke(true, false);
				k50hd.AutoPilotAktiv = false;
				k50hd.CameraMoved += K50hd_CameraMoved;
				Global.State.LiveVideoProviderManager.IgnoreNextBildWeg(true, false);
				SendAbfrageTypVersion();
				StarteBlitzlicht();
				return;
			}
			var k61hd = _peripherieBus.KameraRenveno as KameraRenvenoK61HD;
			if (k61hd != null)
			{
				KameraChanged?.Invoke(true, false);
				k61hd.AutoPilotAktiv = false;
				k61hd.CameraMoved += K50hd_CameraMoved;
				Global.State.LiveVideoProviderManager.IgnoreNextBildWeg(true, false);
				SendAbfrageTypVersion();
				StarteBlitzlicht();
				return;
			}

			var k70hd = _peripherieBus.KameraRenveno as KameraRenvenoK70HD;
			if (k70hd != null)
			{
				if (_isEasyHd)
				{
					// The switch-off and the event run on a thread-pool continuation, not on the
					// thread that raised the bus event.
					Task.Delay(500).ContinueWith(_ =>
					{
						DeaktviereKameras();
						KamerasAktivChanged?.Invoke(false, pelriRel.App.GetResourceString("s2847", null));
					});
				}
				else
				{
					k70hd.IsEasy = true;
					KameraChanged?.Invoke(true, false);
					k70hd.AutoPilotAktiv = false;
					k70hd.CameraMoved += K50hd_CameraMoved;
					k70hd.SetzeFeststellungModus();
					Global.State.LiveVideoProviderManager.IgnoreNextBildWeg(true, false);
					SendAbfrageTypVersion();
					StarteBlitzlicht();
				}
				return;
			}

			var camFlex = _peripherieBus.KameraRenveno as KameraRenvenoCamFlexHD;
			if (camFlex != null)
			{
				KameraChanged?.Invoke(true, false);
				camFlex.AutoPilotAktiv = false;
				camFlex.CameraMoved += K50hd_CameraMoved;
				Global.State.LiveVideoProviderManager.IgnoreNextBildWeg(true, false);
				SendAbfrageTypVersion();
				StarteBlitzlicht();
				return;
			}

			var k35 = _peripherieBus.KameraRenveno as KameraRenvenoK35HD;
			if (k35 != null)
			{
				KameraChanged?.Invoke(true, false);
				k35.AutoPilotAktiv = false;
				k35.CameraMoved += K50hd_CameraMoved;
				Global.State.LiveVideoProviderManager.IgnoreNextBildWeg(true, false);
				SendAbfrageTypVersion();
				StarteBlitzlicht();
				return;
			}

			if (_peripherieBus.KameraRenveno is KameraRenvenoK28HD || _peripherieBus.LastHaspelArtNr == CCanBus.RenvenoMeterzählungen.RenvenoCompactHD)
			{
				KameraChanged?.Invoke(false, false);
				Global.State.LiveVideoProviderManager.IgnoreNextBildWeg(true, false);
				SendAbfrageTypVersion();
				BeendeBlitzlicht();
				return;
			}
		}

		/// <summary>
		/// Only movements caused by the joystick reset the automatic pause.
		/// </summary>
		private void K50hd_CameraMoved(bool joystick)
		{
			if (joystick)
			{
				ResetAutoPause?.Invoke();
			}
		}

		public event Action ResetAutoPause;
		public event Action<bool?, bool> KameraChanged;
		public event Action ShowAkkuWarnung;
		public event Action<int> AkkuSpannungChanged;
		public event Action<int, int> AkkuProzentChanged;

		internal void CloseHardware()
		{
			// On a Compact HD joystick, the 36/48 V supply is switched off first, before the
			// joystick and the bus are closed.
			if (JoystickManager?.IsJoystickCompactHdConnected ?? false)
			{
				JoystickManager.Send36Und48VAusProfi4(false);
			}
			JoystickManager.Close();
			ClosePeripherie();
		}

		private void ClosePeripherie()
		{
			if (PeripherieBus != null)
			{
				// A Compact HD reel has its power switched off at its own address. Every other
				// reel gets the general camera power-off message instead.
				if (_peripherieBus.LastHaspelArtNr == CCanBus.RenvenoMeterzählungen.RenvenoCompactHD)
				{
					var compactHD = _peripherieBus.Stationierung as StationierungRenvenoDigital;
					if (compactHD != null)
					{
						_peripherieBus.SendDigitalHaspelStrom(false, compactHD.IPAdresse);
					}
				}
				else
				{
					_peripherieBus.SendKameraStrom(false);
				}

				DeaktiviereKamerasHerunterfahren();
				Thread.Sleep(100);
				App.DoEvents();
			}
			_peripherieBus.Close();
		}

		internal void SendAbfrageTypVersion()
		{
			SendToCan(_canMessageProvider.GetAbfrageGruppeTypVersion());
		}

		/// <summary>
		/// Devices that are not EasyHd use the compact power-on path. On EasyHd this variant passes
		/// 1 to GetEasyKameraAn, where the other Aktiviere methods pass 2, and it also raises
		/// KameraChanged(false, false).
		/// </summary>
		internal void AktiviereK28HD()
		{
			if (!IsEasyHd)
			{
				AktiviereCompactHdCameras();
				return;
			}

			{
				var msg = _canMessageProviderHD.GetEasyKameraAn(1);
				msg.IP_ADDRESS = 0x0A0A01C8;
				_peripherieBus.SendToCan(msg);
			}

			if (_isEasyHd)
			{
				KameraChanged?.Invoke(false, false);
			}
		}

		internal void AktiviereK50HD()
		{
			if (!IsEasyHd)
			{
				AktiviereCompactHdCameras();
				return;
			}

			{
				var msg = _canMessageProviderHD.GetEasyKameraAn(2);
				msg.IP_ADDRESS = 0x0A0A01C8;
				_peripherieBus.SendToCan(msg);
			}
		}
		internal void AktiviereK61HD()
		{
			if (!IsEasyHd)
			{
				AktiviereCompactHdCameras();
				return;
			}

			{
				var msg = _canMessageProviderHD.GetEasyKameraAn(2);
				msg.IP_ADDRESS = 0x0A0A01C8;
				_peripherieBus.SendToCan(msg);
			}
		}

		internal void AktiviereCamFlexHD()
		{
			if (!IsEasyHd)
			{
				AktiviereCompactHdCameras();
				return;
			}

			{
				var msg = _canMessageProviderHD.GetEasyKameraAn(2);
				msg.IP_ADDRESS = 0x0A0A01C8;
				_peripherieBus.SendToCan(msg);
			}
		}

		internal void AktiviereKamera()
		{
			if (!IsEasyHd)
			{
				AktiviereCompactHdCameras();
				return;
			}

			{
				var msg = _canMessageProviderHD.GetEasyKameraAn(2);
				msg.IP_ADDRESS = 0x0A0A01C8;
				_peripherieBus.SendToCan(msg);
			}
		}

		/// <summary>
		/// With a digital reel, power is switched on at the reel's own address. Without one, power
		/// is switched on through the joystick only on EasyTab, and otherwise nothing is sent.
		/// </summary>
		internal void AktiviereCompactHdCameras()
		{
			var compactHD = _peripherieBus.Stationierung as StationierungRenvenoDigital;
			if (compactHD != null)
			{
				_peripherieBus.SendDigitalHaspelStrom(true, compactHD.IPAdresse);
			}
			else
			{
				if (IsEasyTab)
				{
					JoystickManager.SendStromAn();
				}
			}
		}

		public void SendToCan(CANMsg canMsg)
		{
			_peripherieBus?.SendToCan(canMsg);
		}

		/// <summary>
		/// Does the same switch-off as DeaktviereKameras without the converter handling, and raises
		/// no KameraChanged event.
		/// </summary>
		public void DeaktiviereKamerasHerunterfahren()
		{
			if (_isEasyHd)
			{
				var msg2 = _canMessageProviderHD.GetEasyKameraAn(0);
				msg2.IP_ADDRESS = 0x0A0A01C8;
				_peripherieBus.SendToCan(msg2);
			}
			else
			{
				var compactHD = _peripherieBus.Stationierung as StationierungRenvenoDigital;
				if (compactHD != null)
				{
					_peripherieBus.SendDigitalHaspelStrom(false, compactHD.IPAdresse);
				}
			}
		}

		internal void DeaktviereKameras()
		{
			if (IsEasyHd)
			{
				{
					var msg2 = _canMessageProviderHD.GetEasyKameraAn(0);
					msg2.IP_ADDRESS = 0x0A0A01C8;
					_peripherieBus.SendToCan(msg2);
				}
			}
			else
			{
				var compactHD = _peripherieBus.Stationierung as StationierungRenvenoDigital;
				if (compactHD != null)
				{
					_peripherieBus.SendDigitalHaspelStrom(false, compactHD.IPAdresse);
				}

				// For the analog-digital converter, this switches off the converter's power,
				// resets the position counter and sends the 36/48 V call with true. The converter
				// flag is cleared 2 s later on a background continuation.
				if (_peripherieBus.IsDigitalAnalogWandler)
				{
					_peripherieBus.SendDigitalHaspelStrom(false, IP_Devices.ANALOG_DIGITAL_WANDLER);

					_peripherieBus.ResetStationierung();
					JoystickManager.Send36Und48VAusProfi4(true);

					Task.Delay(2000).ContinueWith(_ => _peripherieBus.IsDigitalAnalogWandler = false);
				}
			}
			// Raised in every branch. The null first argument sets this apart from the true and
			// false values sent when a camera is detected.
			KameraChanged?.Invoke(null, true);
		}

		/// <summary>
		/// On EasyHd, or when no HD camera object exists, the message goes to the fixed address.
		/// Otherwise it goes to the camera's own IP. BeendeBlitzlicht picks its address the same
		/// way.
		/// </summary>
		internal void StarteBlitzlicht()
		{
			var msg = _canMessageProviderHD.GetCameraFlashMode(1, 0);
			msg.IP_ADDRESS = 0x0A0A01C8;

			var kameraHD = _peripherieBus.KameraRenveno as IKameraHD;
			if (kameraHD != null && !IsEasyHd)
			{
				msg.IP_ADDRESS = (uint)kameraHD.IPAdresse;
			}

			_peripherieBus.SendToCan(msg);
			_isBlitzlicht = true;
		}

		internal void BeendeBlitzlicht()
		{
			var msg = _canMessageProviderHD.GetCameraFlashMode(2, 0);
			msg.IP_ADDRESS = 0x0A0A01C8;
			var kameraHD = _peripherieBus.KameraRenveno as IKameraHD;
			if (kameraHD != null && !IsEasyHd)
			{
				msg.IP_ADDRESS = (uint)kameraHD.IPAdresse;
			}

			_peripherieBus.SendToCan(msg);
			_isBlitzlicht = false;
		}

		/// <summary>
		/// Returns 0 when there is no bus or no position counter, so callers cannot tell that case
		/// apart from a real position of zero.
		/// </summary>
		internal decimal GetStationierung()
		{
			if (_peripherieBus?.Stationierung != null)
			{
				return _peripherieBus.Stationierung.StationierungMeter;
			}
			return 0m;
		}

		internal void SetStationierung(decimal stationierung)
		{
			_peripherieBus?.Stationierung?.SetStationierungMeter(stationierung);
		}
	}
}

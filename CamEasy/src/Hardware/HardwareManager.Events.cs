/*
 * Meldet den HardwareManager an den Ereignissen des Peripheriebusses an: Akku (Spannung/Füllstand
 * und Maximalkapazität, sobald der Bus ein Akkuobjekt hat), gewechseltes Stationierungsobjekt,
 * Zoom der HD-Kamera und gewechselte Kamera.
 */
using System;

namespace CamEasy.Hardware
{
	public partial class HardwareManager
	{
		private void RegisterEvents()
		{
			_peripherieBus.AkkuChanged += _peripherieBus_AkkuChanged;
			_peripherieBus.AkkuChanged += PeripherieBus_AkkuObjektChanged;
			_peripherieBus.StationierungObjectChanged += _peripherieBus_StationierungObjectChanged;
			_peripherieBus.KameraHDZoomChanged += _peripherieBus_KameraHDZoomChanged;
			_peripherieBus.KameraChanged += _peripherieBus_KameraChanged;

			RegisterAkkuEvents();
			_peripherieBus_StationierungObjectChanged();
		}

		private void PeripherieBus_AkkuObjektChanged(object sender, EventArgs e)
		{
			RegisterAkkuEvents();
		}

		/// <summary>
		/// Der Bus legt das Akkuobjekt erst mit der ersten Akkumeldung an; jede Meldung ruft dies
		/// erneut auf, daher erst abmelden.
		/// </summary>
		private void RegisterAkkuEvents()
		{
			var akku = _peripherieBus.AkkuRenveno;
			if (akku != null)
			{
				akku.AkkuChanged -= AkkuRenveno_AkkuChanged;
				akku.AkkuChanged += AkkuRenveno_AkkuChanged;
				akku.AkkuMaxCapazitätChanged -= AkkuRenveno_AkkuMaxCapazitätChanged;
				akku.AkkuMaxCapazitätChanged += AkkuRenveno_AkkuMaxCapazitätChanged;
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using DirectShowLib;
using DirectShowLib.Utils;

namespace DSFilter
{
	/// <summary>
	/// Basis aller Filter-Wrapper: hält den DirectShow-Filter, seine Pins und seinen Namen und lädt den Filter
	/// aus einer der Dateien <see cref="FileNamesX64"/>/<see cref="FileNamesX86"/> (ohne Registrierung) oder,
	/// wenn keine davon da ist, als registrierte Klasse. FilterBase ergänzt das Config-Interface.
	/// </summary>
	public abstract class FilterBaseSimple : IDisposable
	{
		protected IBaseFilter aBaseFilter;
		protected IPin aPinIn;
		protected IPin aPinOut;
		protected string aName = "";
		protected readonly bool _displayInitErrors;

		private Allatra.Utilities.Filter _filterX64;
		private Elecard.Utilities.Filter _filterX86;

		protected FilterBaseSimple(bool displayInitErrors = true)
		{
			_displayInitErrors = displayInitErrors;
		}

		/// <summary>
		/// Verzeichnis des Programms (der Eintrags-Assembly); darunter liegen DirectShowFilter\x64|x86.
		/// Die Basis der AppDomain ist dasselbe Verzeichnis und auch gesetzt, wenn ein Testhost startet.
		/// </summary>
		protected static string EntryAssemblyDirectory => AppDomain.CurrentDomain.BaseDirectory;

		/// <summary>Dateien, aus denen der Filter im 64-Bit-Prozess geladen wird (erste vorhandene).</summary>
		public virtual IEnumerable<string> FileNamesX64
		{
			get { yield break; }
		}

		/// <summary>Dateien, aus denen der Filter im 32-Bit-Prozess geladen wird (erste vorhandene).</summary>
		public virtual IEnumerable<string> FileNamesX86
		{
			get { yield break; }
		}

		public IPin PinIn
		{
			get { return aPinIn ?? (aPinIn = DsFindPin.ByDirection(aBaseFilter, PinDirection.Input, 0)); }
		}

		public IPin PinOut
		{
			get { return aPinOut ?? (aPinOut = DsFindPin.ByDirection(aBaseFilter, PinDirection.Output, 0)); }
		}

		public IBaseFilter BaseFilter
		{
			get { return aBaseFilter; }
		}

		public string Name
		{
			get { return aName; }
		}

		/// <summary>Lädt den Filter (64 Bit); gibt die Datei zurück, aus der er geladen wurde ("" = registrierte Klasse).</summary>
		protected virtual string InitFilter_x64(Guid clsidFilter)
		{
			string fileInitFilter = "";
			try
			{
				foreach (string fileName in FileNamesX64)
				{
					if (File.Exists(fileName))
					{
						_filterX64 = Allatra.Utilities.Filter.LoadFromFile(fileName, ref clsidFilter);
						fileInitFilter = fileName;
						break;
					}
				}

				if (_filterX64 == null && FilterGraphTools.IsThisComObjectInstalled(clsidFilter))
				{
					_filterX64 = new Allatra.Utilities.Filter(ref clsidFilter);
				}

				aName = _filterX64.Name;
				aBaseFilter = (IBaseFilter)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(_filterX64.GetIUnknown());
				InitPins();
			}
			catch (Exception ex)
			{
				ShowInitError(ex, clsidFilter);
			}
			return fileInitFilter;
		}

		/// <summary>Lädt den Filter (32 Bit).</summary>
		protected virtual void InitFilter_x86(Guid clsidFilter)
		{
			try
			{
				foreach (string fileName in FileNamesX86)
				{
					if (File.Exists(fileName))
					{
						_filterX86 = Elecard.Utilities.Filter.LoadFromFile(fileName, ref clsidFilter);
						break;
					}
				}

				if (_filterX86 == null && FilterGraphTools.IsThisComObjectInstalled(clsidFilter))
				{
					_filterX86 = new Elecard.Utilities.Filter(ref clsidFilter);
				}

				aName = _filterX86.Name;
				aBaseFilter = (IBaseFilter)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(_filterX86.GetIUnknown());
				InitPins();
			}
			catch (Exception ex)
			{
				ShowInitError(ex, clsidFilter);
			}
		}

		private void InitPins()
		{
			aPinIn = DsFindPin.ByDirection(aBaseFilter, PinDirection.Input, 0);
			aPinOut = DsFindPin.ByDirection(aBaseFilter, PinDirection.Output, 0);
		}

		private void ShowInitError(Exception ex, Guid clsidFilter)
		{
			if (_displayInitErrors)
			{
				ShowMessage($"{ex}{Environment.NewLine}clsid: {clsidFilter}");
			}
		}

		/// <summary>
		/// Fehlermeldung (RenvenoMessageBox). Eigene Methode, damit die Init-Methoden ohne WPF (Mono) übersetzt werden:
		/// die Show-Überladungen nennen WPF-Typen.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected static void ShowMessage(string message)
		{
			Utilities.RenvenoMessageBox.Show(message);
		}

		public virtual void Dispose()
		{
			_filterX64?.Dispose();
			_filterX64 = null;
			_filterX86?.Dispose();
			_filterX86 = null;
		}
	}
}

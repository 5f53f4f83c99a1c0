/*
 * Wraps a color space conversion filter and exposes its interlacer and source format parameters.
 * The base constructor loads the filter for the current bitness, searching the application's
 * DirectShowFilter folder and then a shared codec folder. Each subclass constructor then writes
 * its own output format parameters and commits them. Because of this, a subclass instance is
 * returned with its output format already fixed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DSFilter
{
	public class FilterColorSpaceConverter : FilterBase
	{
		/// <summary>
		/// Values written to the source format parameter by ForceRgb32Input: Rgb32 when forcing,
		/// Any otherwise.
		/// </summary>
		protected enum ColorFormat
		{
			Any = 0,
			Rgb32 = 0x1a
		}

		/// <summary>
		/// Parameter ids are mutable fields because aModuleConfig takes them by ref, which a
		/// constant or readonly field cannot satisfy outside a constructor.
		/// </summary>
		protected Guid _clsidInputFourcc = new Guid("{595D3585-21B1-4056-B0C7-2D7E4A9BD006}");
		protected Guid _clsidOutputFourcc = new Guid("{2B58E1BA-19DA-4BAA-9A9F-F9677F18C6D0}");
		protected Guid _clsidUseFixInputMediaType = new Guid("{01556216-C1DF-4A93-93D8-6BBC4C7627FD}");
		protected Guid _clsidUseFixOutputMediaType = new Guid("{38E52AC6-50EA-4AAA-8E50-020A9AAE8A48}");
		protected Guid _clsidCSC_FormatVideoInfo_Dest = new Guid("{F0DA179F-8C30-4ba0-A539-9FF5F7C9756E}");
		protected Guid _clsidCSC_Format_Dest = new Guid("{C69A0DB4-D9F5-4e31-93AE-46F63829BA55}");
		protected Guid _clsidInterlacer = new Guid("{44232629-BE19-4C28-AD90-8AE8AFD7CEBF}");
		protected Guid _clsidCSC_Format_Source = new Guid("{cf00ac84-56f5-4bf1-a4fb-3a16d53f8ce3}");

		/// <summary>
		/// Cached value of ForceRgb32Input. It starts false and is never read back from the filter.
		/// </summary>
		protected bool _forceRgb32Input;

		public int Interlacer
		{
			// Unboxing cast: it requires the filter to return a boxed int, otherwise it throws
			// InvalidCastException.
			get { return (int)aModuleConfig.GetParamValue(ref _clsidInterlacer, null); }
			set
			{
				aModuleConfig.SetParamValue(ref _clsidInterlacer, value);
				McCommitChanges();
			}
		}

		public bool ForceRgb32Input
		{
			get
			{
				return _forceRgb32Input;
			}
			set
			{
				// Only a change reaches the filter. Since the cache starts false, setting false on
				// a new instance writes nothing.
				if (_forceRgb32Input != value)
				{
					_forceRgb32Input = value;
					if (_forceRgb32Input)
					{
						aModuleConfig.SetParamValue(ref _clsidCSC_Format_Source, (int)ColorFormat.Rgb32);
						McCommitChanges();
					}
					else
					{
						aModuleConfig.SetParamValue(ref _clsidCSC_Format_Source, (int)ColorFormat.Any);
						McCommitChanges();
					}
				}
			}
		}

		/// <summary>
		/// Candidate paths in search order: the application's own DirectShowFilter folder first,
		/// then a shared codec folder under Common Program Files (x86).
		/// </summary>
		public override IEnumerable<string> FileNamesX64
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "mc_trans_video_colorspace_ds.ax");
				yield return Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "Renveno GmbH", "zalvoDor 2012 MPEG Codecs x64",
					"mc_trans_video_colorspace_ds.ax");
			}
		}

		public override IEnumerable<string> FileNamesX86
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "mc_trans_video_colorspace_ds.ax");
				yield return Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "Renveno GmbH", "zalvoDor 2012 MPEG Codecs",
					"mc_trans_video_colorspace_ds.ax");
			}
		}

		public FilterColorSpaceConverter() : base(true)
		{
			// Used both as the class id handed to LoadFromFile and by the registration fallback.
			Guid clsidFilter = new Guid("{272D77A0-A852-4851-ADA4-9091FEAD4C86}");
			if (Environment.Is64BitProcess)
			{
				InitFilter_x64(clsidFilter);
			}
			else
			{
				InitFilter_x86(clsidFilter);
			}
		}
	}

	public class FilterColorSpaceConverterToYUY2 : FilterColorSpaceConverter
	{
		public FilterColorSpaceConverterToYUY2()
			: base()
		{
			// Runs after the base constructor has loaded the filter. The FOURCC and the fixed
			// output media type switch are committed together.
			aModuleConfig.SetParamValue(ref _clsidOutputFourcc, 0x32595559); // YUY2
			aModuleConfig.SetParamValue(ref _clsidUseFixOutputMediaType, 1);
			McCommitChanges();
		}
	}

	public class FilterColorSpaceConverterToUYVY : FilterColorSpaceConverter
	{
		public FilterColorSpaceConverterToUYVY()
			: base()
		{
			// Uses the destination format parameter pair rather than the output FOURCC used by the
			// YUY2, RGB24 and RGB32 subclasses.
			aModuleConfig.SetParamValue(ref _clsidCSC_FormatVideoInfo_Dest, 1);
			aModuleConfig.SetParamValue(ref _clsidCSC_Format_Dest, 0x59565955); // UYVY
			McCommitChanges();
		}
	}

	public class FilterColorSpaceConverterToRGB24 : FilterColorSpaceConverter
	{
		public FilterColorSpaceConverterToRGB24()
			: base()
		{
			// The literal is uint because it exceeds int.MaxValue, unlike the int FOURCCs of the
			// other subclasses.
			aModuleConfig.SetParamValue(ref _clsidOutputFourcc, 0xE436EB7Du); // RGB24
			aModuleConfig.SetParamValue(ref _clsidUseFixOutputMediaType, 1);
			McCommitChanges();
		}
	}

	public class FilterColorSpaceConverterToRGB32 : FilterColorSpaceConverter
	{
		public FilterColorSpaceConverterToRGB32()
			: base()
		{
			// Clears the video-info destination flag that FilterColorSpaceConverterToUYVY sets to
			// 1, then selects the output FOURCC.
			aModuleConfig.SetParamValue(ref _clsidCSC_FormatVideoInfo_Dest, 0);
			aModuleConfig.SetParamValue(ref _clsidOutputFourcc, 0xE436EB7Eu); // RGB32
			aModuleConfig.SetParamValue(ref _clsidUseFixOutputMediaType, 1);
			McCommitChanges();
		}
	}
}

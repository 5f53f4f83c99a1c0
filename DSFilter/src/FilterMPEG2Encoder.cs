/*
 * Wraps an MPEG-2 video encoder DirectShow filter and sets its stream format, bitrate, aspect
 * ratio, interlacing, frame rate and 1080p mode right after loading. The constructor loads the 64-
 * or 32-bit file according to process bitness. It then writes each value through aModuleConfig
 * under its own parameter GUID and commits them together at the end. BitRate and FrameRate turn
 * the VideoQuality and VideoFrameFormat enums into the numbers the filter takes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VideoContract;

namespace DSFilter
{
	/// <summary>
	/// MPEG-2 Video Encoder (MainConcept-Filter aus dem zalvoDor-Codec-Paket).
	/// CLSID und Parameter-Guids des Herstellerfilters stehen nicht im Repository; die hier sind die des Stand-ins.
	/// </summary>
	public class FilterMPEG2Encoder : FilterBase
	{
		/// <summary>Seitenverhältnis im Sequence Header (MPEG-2 aspect_ratio_information; UNKNOWN = aus dem Eingang).</summary>
		public enum AspectRatio
		{
			/// <summary>
			/// The constructor writes (int)aspectRatio straight to the filter, so renumbering these
			/// members changes the ratio code in the stream.
			/// </summary>
			UNKNOWN = 0,
			ASPECT_1_1 = 1,
			ASPECT_4_3 = 2,
			ASPECT_16_9 = 3,
			ASPECT_2_21_1 = 4
		}

		/// <summary>
		/// Parameter GUIDs, one for each setting written in the constructor.
		/// </summary>
		private Guid _clsidStreamFormat = new Guid("{23CD3094-F604-4D3E-8EB4-57352714628E}");
		private Guid _clsidBitRate = new Guid("{CAAC4207-2C17-46E1-AF83-C17E3F039986}");
		private Guid _clsidAspectRatio = new Guid("{7AD16F5B-A62E-4238-8FAD-805727D80F1D}");
		private Guid _clsidInterlacing = new Guid("{62C54FAF-8049-4A2F-A476-1E1603270507}");
		private Guid _clsidFrameRate = new Guid("{E5555C09-B086-4474-874B-5CF8316D7385}");
		private Guid _clsidMode1080P = new Guid("{51F0E874-B4F2-4188-9A9F-36487954B0F7}");

		public override IEnumerable<string> FileNamesX64
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x64", "mc_enc_mp2v_ds.ax");
				yield return
					Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
						"Renveno GmbH",
						"zalvoDor 2012 MPEG Codecs x64",
						"mc_enc_mp2v_ds.ax");
			}
		}

		public override IEnumerable<string> FileNamesX86
		{
			get
			{
				yield return Path.Combine(EntryAssemblyDirectory, "DirectShowFilter", "x86", "mc_enc_mp2v_ds.ax");
				yield return
					Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
						"Renveno GmbH",
						"zalvoDor 2012 MPEG Codecs",
						"mc_enc_mp2v_ds.ax");
			}
		}

		public FilterMPEG2Encoder(VideoContainerFormat videoContainerFormat, VideoFrameFormat videoFrameFormat,
			VideoQuality videoQuality, AspectRatio aspectRatio, int dInterlacing, bool bMode1080P) : base(true)
		{
			Guid clsidFilterGUID = new Guid("{B35B81AF-9E1E-4C8A-9529-1A51078110AB}");
			if (Environment.Is64BitProcess)
				InitFilter_x64(clsidFilterGUID);
			else
				InitFilter_x86(clsidFilterGUID);

			// All six settings are written before a single McCommitChanges call. Container format
			// and aspect ratio go in as enum integers, and bMode1080P as 1 or 0.
			aModuleConfig.SetParamValue(ref _clsidStreamFormat, (int)videoContainerFormat);
			aModuleConfig.SetParamValue(ref _clsidBitRate, BitRate(videoQuality));
			aModuleConfig.SetParamValue(ref _clsidAspectRatio, (int)aspectRatio);
			aModuleConfig.SetParamValue(ref _clsidInterlacing, dInterlacing);
			aModuleConfig.SetParamValue(ref _clsidFrameRate, FrameRate(videoFrameFormat));
			aModuleConfig.SetParamValue(ref _clsidMode1080P, bMode1080P ? 1 : 0);
			McCommitChanges();
		}

		/// <summary>Bitrate (bit/s) der Qualitätsstufe.</summary>
		private static int BitRate(VideoQuality videoQuality)
		{
			// Only High and Medium have their own rate, for example CCIR_xxx_Medium gives 6000000;
			// any other value falls to 4000000 bit/s.
			switch (videoQuality)
			{
				case VideoQuality.CCIR_xxx_High:
					return 8000000;
				case VideoQuality.CCIR_xxx_Medium:
					return 6000000;
				default:
					return 4000000;
			}
		}

		/// <summary>Bilder pro Sekunde des Formats (wie RecordGraphNeu).</summary>
		private static int FrameRate(VideoFrameFormat videoFrameFormat)
		{
			// Only the three 20 fps formats return 20; every other format, including values not
			// listed, is encoded at 25.
			switch (videoFrameFormat)
			{
				case VideoFrameFormat.SD720x720_20FPS_H264_MKV:
				case VideoFrameFormat.HD1080x1080_20FPS_H264_MKV:
				case VideoFrameFormat.QHD1440x1440_20FPS_H264_MKV:
					return 20;
				default:
					return 25;
			}
		}
	}
}

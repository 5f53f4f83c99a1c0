// Stand-ins for the LEAD H.264 encoder filter and the MainConcept MP4 multiplexer filter (mc_mux_mp4_ds.ax),
// which are not in the repo. Written from 006 FilterLEADH264Encoder and FilterMP4Multiplexer.
// The LEAD filters only work when LEADTOOLS Multimedia is unlocked; the LEADTOOLS stand-in never unlocks,
// so this encoder connects but passes no data on.
using System;
using System.Runtime.InteropServices;
using DirectShowLib;
using DirectShowLib.StandIn;

namespace DirectShowFilter
{
	[Guid("AC7F2012-FB7B-4A40-9C38-DAF9B3C7528B")]
	public class LeadH264Encoder : StandInFilter
	{
		private static readonly Guid Quality = new Guid("82C42997-A629-46CE-B3C5-4014751D8FC4");
		private readonly StandInPin _in;

		public LeadH264Encoder() : base("LEAD H264 Encoder (4.0)")
		{
			_in = AddPin(PinDirection.Input);
			AddPin(PinDirection.Output);
			AddParam(Quality, "Quality", 0);
		}

		public override bool AcceptInput(StandInPin input, AMMediaType type)
		{
			return type.majorType == MediaType.Video && type.subType == MediaSubType.RGB32;
		}

		public override AMMediaType GetOutputType(StandInPin output)
		{
			var vih = ReadVideoInfo(_in.MediaType);
			return vih == null ? null : VideoType(MediaSubType.H264, vih.BmiHeader.Width, Math.Abs(vih.BmiHeader.Height), 0, vih.AvgTimePerFrame);
		}

		/// <summary>Locked: the frame is taken and dropped.</summary>
		public override int Receive(StandInPin input, StandInSample sample)
		{
			return HResult.S_FALSE;
		}
	}

	[Guid("0755FD77-C79A-4ed3-9E2B-8F90B1496510")]
	public class Mp4Multiplexer : StandInFilter
	{
		private static readonly Guid SyncMode = new Guid("9878201C-2E51-41F2-BEC2-0B4A1E26E62D");
		private readonly StandInPin _out;

		public Mp4Multiplexer() : base("MainConcept MP4 Multiplexer")
		{
			AddPin(PinDirection.Input);
			_out = AddPin(PinDirection.Output);
			AddParam(SyncMode, "Sync mode", 0);
		}

		public override bool AcceptInput(StandInPin input, AMMediaType type)
		{
			return type.majorType == MediaType.Video && type.subType == MediaSubType.H264;
		}

		public override AMMediaType GetOutputType(StandInPin output)
		{
			return new AMMediaType { majorType = MediaType.Stream, formatType = FormatType.None };
		}

		public override int Receive(StandInPin input, StandInSample sample)
		{
			return _out.Deliver(sample);
		}
	}
}

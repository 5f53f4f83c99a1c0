// Stand-ins for the MainConcept (zalvoDor codec pack) DirectShow filter files mc_enc_mp2v_ds.ax,
// mc_mux_mp2_ds.ax and mc_render_fileindex_ds.ax, which are not in the repo. Written from 006
// FilterMPEG2Encoder, FilterMPEG2Multiplexer and FilterFileSink (their CLSIDs and ModuleConfig parameters).
// The "encoder" and the "multiplexer" encode nothing: both are plain pass-through filters that hand each
// frame (uncompressed RGB32 pixels) on unchanged, and the sink, a raw writer, writes what reaches it to the
// file. A recording is thus its frames one after another.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using DirectShowLib;
using DirectShowLib.StandIn;

namespace DirectShowFilter
{
	/// <summary>Hands each frame on unchanged; the output type is the input type.</summary>
	public abstract class PassThroughFilter : StandInFilter
	{
		private readonly StandInPin _in;
		private readonly StandInPin _out;

		protected PassThroughFilter(string name) : base(name)
		{
			_in = AddPin(PinDirection.Input);
			_out = AddPin(PinDirection.Output);
		}

		public override bool AcceptInput(StandInPin input, AMMediaType type)
		{
			return type.majorType == MediaType.Video && type.subType == MediaSubType.RGB32;
		}

		public override AMMediaType GetOutputType(StandInPin output)
		{
			return _in.MediaType == null ? null : CopyType(_in.MediaType);
		}

		public override int Receive(StandInPin input, StandInSample sample)
		{
			return _out.Deliver(sample);
		}
	}

	[Guid("B35B81AF-9E1E-4C8A-9529-1A51078110AB")]
	public class Mpeg2VideoEncoder : PassThroughFilter
	{
		private static readonly Guid StreamFormat = new Guid("23CD3094-F604-4D3E-8EB4-57352714628E");
		private static readonly Guid BitRate = new Guid("CAAC4207-2C17-46E1-AF83-C17E3F039986");
		private static readonly Guid AspectRatio = new Guid("7AD16F5B-A62E-4238-8FAD-805727D80F1D");
		private static readonly Guid Interlacing = new Guid("62C54FAF-8049-4A2F-A476-1E1603270507");
		private static readonly Guid FrameRate = new Guid("E5555C09-B086-4474-874B-5CF8316D7385");
		private static readonly Guid Mode1080P = new Guid("51F0E874-B4F2-4188-9A9F-36487954B0F7");

		public Mpeg2VideoEncoder() : base("MainConcept MPEG-2 Video Encoder")
		{
			// None of these classes reads the six parameters back, so the bit rate of 6000000 or
			// the frame rate of 25 changes nothing in the output. A real MPEG-2 encoder compresses
			// to these settings; here they are only kept.
			AddParam(StreamFormat, "Stream format", 0);
			AddParam(BitRate, "Bit rate", 6000000);
			AddParam(AspectRatio, "Aspect ratio", 0);
			AddParam(Interlacing, "Interlacing", 0);
			AddParam(FrameRate, "Frame rate", 25);
			AddParam(Mode1080P, "1080p mode", 0);
		}
	}

	[Guid("927797C6-7E48-4B80-AAF2-8ECD78AB78A7")]
	public class Mpeg2Multiplexer : PassThroughFilter
	{
		private static readonly Guid OutputStreamType = new Guid("2300560C-1773-4B74-814C-B615E8E83578");
		private static readonly Guid InitialTimeMS = new Guid("0D319D3E-4497-4B00-9BDD-EB6C90D944CF");

		public Mpeg2Multiplexer() : base("MainConcept MPEG-2 Multiplexer")
		{
			// Nothing here reads these values either. The output stream type leaves the
			// passed-through frames as they are, while a real MPEG-2 multiplexer packs them into
			// the chosen stream type.
			AddParam(OutputStreamType, "Output stream type", 0);
			AddParam(InitialTimeMS, "Initial time (ms)", 0L);
		}
	}

	[Guid("cf2521a7-4029-4cc1-8c6e-f82bd82bb343")]
	public class FileSink : StandInFilter, IFileSinkFilter
	{
		private static readonly Guid FileName = new Guid("4CA841F6-9677-4D23-B0BC-D033BB96D8A4");
		private static readonly Guid Output = new Guid("4CA841F8-9677-4D23-B0BC-D033BB96D8A4");
		private static readonly Guid StreamType = new Guid("3EEB22F8-3D86-47D3-850B-B3E0B80C7D54");
		private static readonly Guid FileBytes = new Guid("4CA841FB-9677-4D23-B0BC-D033BB96D8A4");

		private FileStream _stream;
		private long _bytes;

		public FileSink() : base("MainConcept Sink Filter")
		{
			AddPin(PinDirection.Input);
			AddParam(FileName, "File name", "");
			AddParam(Output, "Output (0 none, 1 overwrite, 2 append)", 0);
			AddParam(StreamType, "Stream type", 0);
			AddParam(FileBytes, "File bytes", 0L);
		}

		public int SetFileName(string pszFileName, AMMediaType pmt)
		{
			SetParamValue(FileName, pszFileName ?? "");
			return CommitChanges();
		}

		protected override object ReadParam(Guid param, object stored)
		{
			if (param == FileBytes)
			{
				return _bytes;
			}

			return stored;
		}

		protected override void OnParamsCommitted(IDictionary<Guid, object> changed)
		{
			if (!changed.ContainsKey(Output) && !changed.ContainsKey(FileName))
			{
				return;
			}

			lock (StateLock)
			{
				_stream?.Dispose();
				_stream = null;
				int output = Convert.ToInt32(Param(Output));
				string file = (string)Param(FileName);
				if (output != 0 && !string.IsNullOrEmpty(file))
				{
					_stream = new FileStream(file, output == 2 ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
					_bytes = 0;
				}
			}
		}

		public override int Receive(StandInPin input, StandInSample sample)
		{
			lock (StateLock)
			{
				if (_stream == null)
				{
					return HResult.S_OK;
				}

				var data = sample.ToArray();
				_stream.Write(data, 0, data.Length);
				_stream.Flush();
				_bytes += data.Length;
			}

			return HResult.S_OK;
		}
	}
}

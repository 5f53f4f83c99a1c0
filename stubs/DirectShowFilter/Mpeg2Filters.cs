// Stand-ins for the MainConcept (zalvoDor codec pack) DirectShow filter files mc_enc_mp2v_ds.ax,
// mc_mux_mp2_ds.ax and mc_render_fileindex_ds.ax, which are not in the repo. Written from 006
// FilterMPEG2Encoder, FilterMPEG2Multiplexer and FilterFileSink (their CLSIDs and ModuleConfig parameters).
// The "encoder" writes MPEG-2 video syntax (sequence, GOP and picture headers) around each frame's
// uncompressed pixels, with start-code emulation prevented; the multiplexer packs each frame into a
// program stream (pack header, video PES packets with PTS); the sink writes what reaches it to the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using DirectShowLib;
using DirectShowLib.StandIn;

namespace DirectShowFilter
{
	[Guid("B35B81AF-9E1E-4C8A-9529-1A51078110AB")]
	public class Mpeg2VideoEncoder : StandInFilter
	{
		private static readonly Guid StreamFormat = new Guid("23CD3094-F604-4D3E-8EB4-57352714628E");
		private static readonly Guid BitRate = new Guid("CAAC4207-2C17-46E1-AF83-C17E3F039986");
		private static readonly Guid AspectRatio = new Guid("7AD16F5B-A62E-4238-8FAD-805727D80F1D");
		private static readonly Guid Interlacing = new Guid("62C54FAF-8049-4A2F-A476-1E1603270507");
		private static readonly Guid FrameRate = new Guid("E5555C09-B086-4474-874B-5CF8316D7385");
		private static readonly Guid Mode1080P = new Guid("51F0E874-B4F2-4188-9A9F-36487954B0F7");

		private readonly StandInPin _in;
		private readonly StandInPin _out;
		private bool _sequenceSent;
		private int _pictureInGop;

		public Mpeg2VideoEncoder() : base("MainConcept MPEG-2 Video Encoder")
		{
			_in = AddPin(PinDirection.Input, "Input");
			_out = AddPin(PinDirection.Output, "Output");
			AddParam(StreamFormat, "Stream format", 0);
			AddParam(BitRate, "Bit rate", 6000000);
			AddParam(AspectRatio, "Aspect ratio", 0);
			AddParam(Interlacing, "Interlacing", 0);
			AddParam(FrameRate, "Frame rate", 25);
			AddParam(Mode1080P, "1080p mode", 0);
		}

		public override bool AcceptInput(StandInPin input, AMMediaType type)
		{
			var vih = ReadVideoInfo(type);
			return type.majorType == MediaType.Video && type.subType == MediaSubType.RGB32 && vih != null
			       && vih.BmiHeader.Width > 0 && vih.BmiHeader.Width < 4096 && Math.Abs(vih.BmiHeader.Height) < 4096;
		}

		public override AMMediaType GetOutputType(StandInPin output)
		{
			var vih = ReadVideoInfo(_in.MediaType);
			if (vih == null)
			{
				return null;
			}

			var type = VideoType(MediaSubType.Mpeg2Video, vih.BmiHeader.Width, Math.Abs(vih.BmiHeader.Height), 0, vih.AvgTimePerFrame);
			type.temporalCompression = true;
			return type;
		}

		protected override void OnStateChanging(FilterState from, FilterState to)
		{
			if (from == FilterState.Stopped)
			{
				_sequenceSent = false;
				_pictureInGop = 0;
			}
		}

		public override int Receive(StandInPin input, StandInSample sample)
		{
			var vih = ReadVideoInfo(_in.MediaType);
			var es = new MemoryStream(sample.Length + sample.Length / 64 + 64);
			int fps = Convert.ToInt32(Param(FrameRate));
			if (!_sequenceSent || _pictureInGop == fps)
			{
				WriteSequenceHeader(es, vih.BmiHeader.Width, Math.Abs(vih.BmiHeader.Height), fps);
				WriteGopHeader(es, sample.Start, fps);
				_sequenceSent = true;
				_pictureInGop = 0;
			}

			// picture header: temporal reference, I picture
			int tref = _pictureInGop++ & 0x3FF;
			es.Write(new byte[] { 0, 0, 1, 0x00, (byte)(tref >> 2), (byte)(((tref & 3) << 6) | (1 << 3) | 0x7), 0xFF, 0xF8 }, 0, 8);
			// one slice holding the frame
			es.Write(new byte[] { 0, 0, 1, 0x01 }, 0, 4);
			WriteEscaped(es, sample.ToArray());

			var output = StandInSample.FromBytes(es.GetBuffer(), (int)es.Length, sample.Start, sample.Stop);
			try
			{
				return _out.Deliver(output);
			}
			finally
			{
				output.Free();
			}
		}

		private void WriteSequenceHeader(Stream s, int width, int height, int fps)
		{
			int aspect = Convert.ToInt32(Param(AspectRatio));
			if (aspect == 0)
			{
				aspect = 1;
			}

			int rateCode = fps == 25 ? 3 : fps == 30 ? 5 : fps == 50 ? 6 : fps == 60 ? 8 : fps == 24 ? 2 : 0;
			int bitRate = Convert.ToInt32(Param(BitRate)) / 400;
			s.Write(new byte[]
			{
				0, 0, 1, 0xB3,
				(byte)(width >> 4), (byte)(((width & 0xF) << 4) | (height >> 8)), (byte)(height & 0xFF),
				(byte)((aspect << 4) | rateCode),
				(byte)(bitRate >> 10), (byte)(bitRate >> 2), (byte)(((bitRate & 3) << 6) | 0x20 | 0x1F), 0xF8
			}, 0, 12);
		}

		private static void WriteGopHeader(Stream s, long start, int fps)
		{
			long frames = start * fps / 10000000L;
			int pictures = (int)(frames % fps);
			long seconds = frames / fps;
			int sec = (int)(seconds % 60), min = (int)(seconds / 60 % 60), hour = (int)(seconds / 3600 % 24);
			// drop flag 0, hours(5) minutes(6) marker seconds(6) pictures(6) closed_gop broken_link
			uint tc = (uint)((hour << 26) | (min << 20) | (1 << 19) | (sec << 13) | (pictures << 7) | (1 << 6));
			s.Write(new byte[] { 0, 0, 1, 0xB8, (byte)(tc >> 24), (byte)(tc >> 16), (byte)(tc >> 8), (byte)tc }, 0, 8);
		}

		/// <summary>Pixels as slice data: after two zero bytes a 03 is put before any byte 00..03.</summary>
		private static void WriteEscaped(Stream s, byte[] data)
		{
			int zeros = 0;
			foreach (byte b in data)
			{
				if (zeros >= 2 && b <= 3)
				{
					s.WriteByte(3);
					zeros = 0;
				}

				s.WriteByte(b);
				zeros = b == 0 ? zeros + 1 : 0;
			}

			if (zeros > 0)
			{
				s.WriteByte(3);
			}
		}
	}

	[Guid("927797C6-7E48-4B80-AAF2-8ECD78AB78A7")]
	public class Mpeg2Multiplexer : StandInFilter
	{
		private static readonly Guid OutputStreamType = new Guid("2300560C-1773-4B74-814C-B615E8E83578");
		private static readonly Guid InitialTimeMS = new Guid("0D319D3E-4497-4B00-9BDD-EB6C90D944CF");
		private const int MaxPayload = 65535 - 8;

		private readonly StandInPin _in;
		private readonly StandInPin _out;

		public Mpeg2Multiplexer() : base("MainConcept MPEG-2 Multiplexer")
		{
			_in = AddPin(PinDirection.Input, "Video");
			_out = AddPin(PinDirection.Output, "Output");
			AddParam(OutputStreamType, "Output stream type", 0);
			AddParam(InitialTimeMS, "Initial time (ms)", 0L);
		}

		public override bool AcceptInput(StandInPin input, AMMediaType type)
		{
			return type.majorType == MediaType.Video && type.subType == MediaSubType.Mpeg2Video;
		}

		public override AMMediaType GetOutputType(StandInPin output)
		{
			return _in.MediaType == null ? null : new AMMediaType
			{
				majorType = MediaType.Stream, subType = MediaSubType.Mpeg2Program, formatType = FormatType.None
			};
		}

		public override int Receive(StandInPin input, StandInSample sample)
		{
			// 90 kHz clock: sample times are 100 ns units
			long pts = sample.Start * 9 / 1000 + Convert.ToInt64(Param(InitialTimeMS)) * 90;
			byte[] es = sample.ToArray();
			var ps = new MemoryStream(es.Length + es.Length / MaxPayload * 20 + 64);
			WritePackHeader(ps, pts);
			for (int pos = 0; pos < es.Length || pos == 0; pos += MaxPayload)
			{
				int n = Math.Min(MaxPayload, es.Length - pos);
				bool first = pos == 0;
				int headerData = first ? 5 : 0;
				int length = 3 + headerData + n;
				ps.Write(new byte[] { 0, 0, 1, 0xE0, (byte)(length >> 8), (byte)length, 0x80, (byte)(first ? 0x80 : 0x00), (byte)headerData }, 0, 9);
				if (first)
				{
					WriteTimeStamp(ps, 0x21, pts);
				}

				ps.Write(es, pos, n);
				if (n <= 0)
				{
					break;
				}
			}

			var output = StandInSample.FromBytes(ps.GetBuffer(), (int)ps.Length, sample.Start, sample.Stop);
			try
			{
				return _out.Deliver(output);
			}
			finally
			{
				output.Free();
			}
		}

		public override void EndOfStream(StandInPin input)
		{
			var end = StandInSample.FromBytes(new byte[] { 0, 0, 1, 0xB9 }, 4, 0, 0);
			try
			{
				_out.Deliver(end);
			}
			finally
			{
				end.Free();
			}

			base.EndOfStream(input);
		}

		private static void WritePackHeader(Stream s, long scr)
		{
			// MPEG-2 pack header: SCR (base only), mux rate, no stuffing
			const int muxRate = 25200;
			s.Write(new byte[]
			{
				0, 0, 1, 0xBA,
				(byte)(0x44 | ((scr >> 27) & 0x38) | ((scr >> 28) & 0x03)),
				(byte)(scr >> 20),
				(byte)(((scr >> 12) & 0xF8) | 0x04 | ((scr >> 13) & 0x03)),
				(byte)(scr >> 5),
				(byte)(((scr << 3) & 0xF8) | 0x04),
				0x01,
				(byte)(muxRate >> 14), (byte)((muxRate >> 6) & 0xFF), (byte)(((muxRate << 2) & 0xFC) | 0x03),
				0xF8
			}, 0, 14);
		}

		private static void WriteTimeStamp(Stream s, int marker, long ts)
		{
			s.Write(new byte[]
			{
				(byte)((marker & 0xF0) | (int)((ts >> 29) & 0x0E) | 1),
				(byte)(ts >> 22),
				(byte)(((ts >> 14) & 0xFE) | 1),
				(byte)(ts >> 7),
				(byte)(((ts << 1) & 0xFE) | 1)
			}, 0, 5);
		}
	}

	[Guid("cf2521a7-4029-4cc1-8c6e-f82bd82bb343")]
	public class FileSink : StandInFilter, IFileSinkFilter
	{
		private static readonly Guid FileName = new Guid("4CA841F6-9677-4D23-B0BC-D033BB96D8A4");
		private static readonly Guid IndexFileExtension = new Guid("AA05A157-2850-4B89-8008-183A2CFE1D67");
		private static readonly Guid Output = new Guid("4CA841F8-9677-4D23-B0BC-D033BB96D8A4");
		private static readonly Guid StreamType = new Guid("3EEB22F8-3D86-47D3-850B-B3E0B80C7D54");
		private static readonly Guid StartTimeImsec = new Guid("C036EE4E-7F1E-4E3C-9904-A20E6BCFA4BB");
		private static readonly Guid FileBytes = new Guid("4CA841FB-9677-4D23-B0BC-D033BB96D8A4");
		private static readonly Guid FileTime = new Guid("4D5D7108-3390-4E3F-ADAE-2EBED8294691");

		private FileStream _stream;
		private long _bytes;
		private long _timeMs;

		public FileSink() : base("MainConcept Sink Filter")
		{
			AddPin(PinDirection.Input, "Input");
			AddParam(FileName, "File name", "");
			AddParam(IndexFileExtension, "Index file extension", "");
			AddParam(Output, "Output (0 none, 1 overwrite, 2 append)", 0);
			AddParam(StreamType, "Stream type", 0);
			AddParam(StartTimeImsec, "Start time (ms)", 0L);
			AddParam(FileBytes, "File bytes", 0L);
			AddParam(FileTime, "File time (ms)", 0L);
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

			if (param == FileTime)
			{
				return _timeMs;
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
				if (sample.Stop > 0)
				{
					_timeMs = sample.Stop / 10000;
				}
			}

			return HResult.S_OK;
		}
	}
}

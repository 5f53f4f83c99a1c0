// Stand-in for the DirectShow filter file pushsourceV2.dll ("CamMobile PushSource"), which is not in the
// repo. Written from 006 FilterCamMobilePushSource: a live source that pushes one RGB32 frame of the set
// size per frame period while running; frame numbers give the sample times. Deployed (by 031's project)
// as DirectShowFilter/x64|x86/pushsourceV2.dll and loaded by path like the original filter file.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using DirectShowLib;
using DirectShowLib.StandIn;

namespace DirectShowFilter
{
	/// <summary>Holder only: gives the nested filter access to the control interface 006 declares.</summary>
	public abstract class CamMobilePushSourceHolder : DSFilter.FilterCamMobilePushSource
	{
		[Guid("9A80E195-3BBA-4821-B18B-21BB496F80F8")]
		public class PushSource : StandInFilter, ICamMobilePushSource
		{
			private readonly StandInPin _out;
			private int _width = 720;
			private int _height = 576;
			private int _frameRate = 25;
			private long _frameNr;
			private IntPtr _buffer;
			private IntPtr _externalBuffer;
			private Thread _thread;
			private volatile bool _running;

			public PushSource() : base("CamMobile PushSource")
			{
				_out = AddPin(PinDirection.Output);
			}

			public int set_FrameNr(int frame)
			{
				Interlocked.Exchange(ref _frameNr, frame);
				return HResult.S_OK;
			}

			public int set_VideoSize(int breite, int höhe, int frameRate)
			{
				if (_out.ConnectedTo != null)
				{
					return HResult.VFW_E_ALREADY_CONNECTED;
				}

				_width = breite;
				_height = höhe;
				_frameRate = frameRate;
				return HResult.S_OK;
			}

			public int get_BufferPointer(out IntPtr buffer)
			{
				buffer = _externalBuffer != IntPtr.Zero ? _externalBuffer : FrameBuffer();
				return HResult.S_OK;
			}

			public int set_BufferPointer(IntPtr buffer)
			{
				_externalBuffer = buffer;
				return HResult.S_OK;
			}

			private IntPtr FrameBuffer()
			{
				if (_buffer == IntPtr.Zero)
				{
					_buffer = Marshal.AllocHGlobal(_width * _height * 4);
				}

				return _buffer;
			}

			public override AMMediaType GetOutputType(StandInPin output)
			{
				return VideoType(MediaSubType.RGB32, _width, _height, 32, 10000000L / _frameRate);
			}

			protected override void OnStateChanging(FilterState from, FilterState to)
			{
				if (to != FilterState.Running)
				{
					// live source: nothing is pushed while paused or stopped
					_running = false;
				}

				// a stop requested on the streaming thread itself (from a sample callback) ends the loop after
				// the current sample; any later state change from another thread waits for that sample to be through
				var thread = _thread;
				if (thread != null && thread != Thread.CurrentThread && (!_running || !thread.IsAlive))
				{
					// the streaming thread may itself ask for a state change meanwhile: wait without the state lock
					Monitor.Exit(StateLock);
					try
					{
						thread.Join();
					}
					finally
					{
						Monitor.Enter(StateLock);
					}

					_thread = null;
				}

				if (to == FilterState.Running && _thread == null)
				{
					_running = true;
					_thread = new Thread(Push) { IsBackground = true, Name = "CamMobile PushSource" };
					_thread.Start();
				}
			}

			private void Push()
			{
				int size = _width * _height * 4;
				IntPtr sampleBuffer = Marshal.AllocHGlobal(size);
				try
				{
					long period = 10000000L / _frameRate;
					var clock = Stopwatch.StartNew();
					long sent = 0;
					while (_running)
					{
						long due = sent * period / 10000;
						long wait = due - clock.ElapsedMilliseconds;
						if (wait > 0)
						{
							Thread.Sleep((int)wait);
							continue;
						}

						if (_externalBuffer != IntPtr.Zero)
						{
							var tmp = new byte[size];
							Marshal.Copy(_externalBuffer, tmp, 0, size);
							Marshal.Copy(tmp, 0, sampleBuffer, size);
						}

						long frameNr = Interlocked.Increment(ref _frameNr) - 1;
						var sample = new StandInSample
						{
							Buffer = sampleBuffer,
							Length = size,
							Start = frameNr * period
						};
						_out.Deliver(sample);
						sent++;
					}
				}
				finally
				{
					Marshal.FreeHGlobal(sampleBuffer);
				}
			}
		}
	}
}

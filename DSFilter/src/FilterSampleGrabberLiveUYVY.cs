/*
 * Grabs video buffers from a SampleGrabber and sends the newest frame over UDP to a fixed port on
 * destIP. BufferCB copies each buffer into _data under _dataLock and flags it as new. A worker
 * thread, started during setup, copies the frame under the same lock and splits it into packets
 * that each carry a 4-byte offset header. Frames that arrive during a send overwrite _data, so
 * only the latest one goes out. Dispose clears _runThread, which ends the worker loop, and the
 * worker then closes the UDP client.
 */
using DirectShowLib;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Media.Imaging;

namespace DSFilter
{
    /// <summary>
    /// SampleGrabber um UDPStream zu versenden
    /// </summary>
    public class FilterSampleGrabberLiveUYVY : FilterBase, ISampleGrabberCB
    {
        private readonly string _destIP;
        private UdpClient _client;
        private IPEndPoint _remoteEndPoint;

        private bool _newFrame = false;
        /// <summary>
        /// Payload bytes per packet; with the 4-byte header, a full packet is 63104 bytes.
        /// </summary>
        private const int PACKET_SIZE = 63100;

        private byte[] _data;
        private readonly object _dataLock = new object();
        private volatile bool _runThread = true;

        public FilterSampleGrabberLiveUYVY(string destIP) :
            base(true)
        {
            _destIP = destIP;
            try
            {
                var samp = new SampleGrabber();
                aBaseFilter = (IBaseFilter)samp;
                ConfigureSampleGrabber((ISampleGrabber)samp);
            }
            catch { }

            try { aPinIn = DsFindPin.ByDirection(aBaseFilter, PinDirection.Input, 0); } catch { }
            try { aPinOut = DsFindPin.ByDirection(aBaseFilter, PinDirection.Output, 0); } catch { }
        }

        private void ConfigureSampleGrabber(ISampleGrabber sampGrabber)
        {
            // Mode 1 routes frames to BufferCB, and the worker thread starts at once.
            sampGrabber.SetCallback(this, 1);

            var thread = new Thread(WorkThreadFunction);
            thread.Start();
        }

        public void WorkThreadFunction()
        {
            _client = new UdpClient();
            try
            {
                // If parsing fails, a message box is shown and _remoteEndPoint stays null, so the
                // loop below never takes a frame.
                _remoteEndPoint = new IPEndPoint(IPAddress.Parse(_destIP), 10002);
            }
            catch (Exception e)
            {
                Utilities.RenvenoMessageBox.Show("Error Video send! " + e.Message, (System.Windows.Window)null);
            }

            while (_runThread)
            {
                byte[] frame = null;
                lock (_dataLock)
                {
                    if (_newFrame && _remoteEndPoint != null)
                    {
                        _newFrame = false;
                        // The clone lets BufferCB refill _data while this copy is being sent.
                        frame = (byte[])_data.Clone();
                    }
                }
                if (frame != null)
                {

                    Int32 position = 0;
                    byte[] paket = new byte[63104];
                    int? tempRest = null;
                    // This counter holds each packet's payload byte offset (0, 63100, 126200 and
                    // so on), written in machine byte order by BitConverter.
                    Int32 currentFrameNr = 0;
                    for (; position < frame.Length; position += PACKET_SIZE)
                    {
                        byte[] currentFrameNrByte = BitConverter.GetBytes(currentFrameNr);
                        paket[0] = currentFrameNrByte[0];
                        paket[1] = currentFrameNrByte[1];
                        paket[2] = currentFrameNrByte[2];
                        paket[3] = currentFrameNrByte[3];
                        currentFrameNr += PACKET_SIZE;
                        for (int i = 4; i < 63104; i++)
                        {
                            // Example: a 829440-byte frame gives 13 full packets covering 820300
                            // bytes; on the 14th packet the copy stops after 9140 bytes, which
                            // sets tempRest.
                            if (position + i - 4 >= frame.Length)
                            {
                                tempRest = frame.Length - position;
                                break;
                            }
                            paket[i] = frame[position + i - 4];
                        }

                        if (tempRest != null)
                        {
                            // The last partial packet goes out as 9140 + 4 = 9144 bytes; a frame
                            // length that is a multiple of 63100 sends only full packets.
                            _client.Send(paket, tempRest.Value + 4, _remoteEndPoint);
                        }
                        else
                        {
                            _client.Send(paket, paket.Length, _remoteEndPoint);
                        }
                    }
                }
            }
            _client.Close();
        }

        public override void Dispose()
        {
            base.Dispose();
            // volatile makes the cleared flag visible to the worker thread, which ends its loop at
            // the next check and then closes the client.
            _runThread = false;

            if (aBaseFilter != null)
            {
                Marshal.ReleaseComObject(aBaseFilter);
                aBaseFilter = null;
            }
            if (aPinIn != null)
            {
                Marshal.ReleaseComObject(aPinIn);
                aPinIn = null;
            }
            if (aPinOut != null)
            {
                Marshal.ReleaseComObject(aPinOut);
                aPinOut = null;
            }
            if (elFilter != null)
                elFilter.Dispose();
            if (aModuleConfig != null)
                aModuleConfig.Dispose();
        }


        int ISampleGrabberCB.BufferCB(double sampleTime, IntPtr pBuffer, int bufferLen)
        {
            lock (_dataLock)
            {
                // The array is reallocated only when the length changes, so frames of equal size
                // reuse it.
                if (_data == null || _data.Length != bufferLen)
                    _data = new byte[bufferLen];
                Marshal.Copy(pBuffer, _data, 0, bufferLen);
                _newFrame = true;
            }
            return 0;
        }

        public int SampleCB(double sampleTime, IMediaSample pSample)
        {
            return 0;
        }


        /// <summary>
        /// Reads the input in 4-byte groups ordered U, Y0, V, Y1 and writes two 3-byte pixels per
        /// group in B, G, R order, so the output is 1.5 times the input length.
        /// </summary>
        public BitmapSource Byte2BitmapSource(byte[] imagebytes)
        {
            var array = new byte[imagebytes.Length * 3 / 2];
            var index = 0;
            for (var i = 0; i < imagebytes.Length; i = i + 4)
            {
                byte u0 = imagebytes[i];
                byte y0 = imagebytes[i + 1];
                byte v0 = imagebytes[i + 2];
                byte y1 = imagebytes[i + 3];

                byte r0 = (byte)(y0 + (u0 / 0.493));
                byte g0 = (byte)(y0 + (v0 / 0.877));
                byte b0 = (byte)(y0 - 0.39466 * u0 - 0.5806 * v0);

                byte r1 = (byte)(y1 + (u0 / 0.493));
                byte g1 = (byte)(y1 + (v0 / 0.877));
                byte b1 = (byte)(y1 - 0.39466 * u0 - 0.5806 * v0);

                array[index] = b0;
                index++;
                array[index] = g0;
                index++;
                array[index] = r0;
                index++;

                array[index] = b1;
                index++;
                array[index] = g1;
                index++;
                array[index] = r1;
                index++;
            }

            var intPtr = Marshal.AllocHGlobal(array.Length);
            Marshal.Copy(array, 0, intPtr, array.Length);

            // The bitmap has a fixed size of 720 by 576 and a 2160-byte stride, so it needs
            // 1244160 output bytes, which come from 829440 input bytes.
            using (var image = new Bitmap(720, 576, 720 * 3, PixelFormat.Format24bppRgb, intPtr))
            {
                image.Save("C:\\Temp\\RemoteBild.jpg");
            }
            // The unmanaged copy is freed only after the bitmap that uses it has been disposed.
            Marshal.FreeHGlobal(intPtr);
            return (null);
        }
    }
}

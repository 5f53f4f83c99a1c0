/*
 * Splits an update file into numbered 1024-byte packets for the device and tracks how far sending
 * has got. The constructor reads the whole file into memory and counts packets, rounding up.
 * UpdateBeginnen resets the counter, and GetInitPackage builds the opening message. Each
 * GetNextPackage or GetFFPackage call then advances AktPaket, builds that packet with a fresh
 * checksum and refreshes the bound progress values, so calls must follow packet order.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace PeripherieBus.Contract.HardwareUpdate
{
    public class UpdateFileProgress : INotifyPropertyChanged
    {
        private const int ANZAHL_BYTES_PRO_PAKET = 1024;

        /// <summary>
        /// Modulus of the two running checksum sums, applied after every byte so neither sum can
        /// exceed it.
        /// </summary>
        private const int MOD_ADLER = 65521;
        private int _aktPaket;
        private byte[] _byteArray;

        /// <summary>
        /// Starts negative until UpdateBeginnen or a packet step overwrites it.
        /// </summary>
        private int _fortschrittPakete = -100;

        private int _paketeGesamtAnzeige = 1;

        private int _paketeGesamtGerundet;

        private uint _prüfSumme_S1;

        private uint _prüfSumme_S2;
        private int _teilerAnzeige = 10;

        private UpdateFile _updateFile;

        private int _fortschrittProzent;


        public UpdateFileProgress()
        {
            // Fixed sample values, set through the setters so change notifications fire.
            PaketeGesamtAnzeige = 111;
            FortschrittPakete = 3;
            FortschrittProzent = 11;
        }

        public UpdateFileProgress(UpdateFile updateFile)
        {
            _updateFile = updateFile;

            _byteArray = File.ReadAllBytes(updateFile.FullName);

            var paketeGesamt = _byteArray.Length / (double) ANZAHL_BYTES_PRO_PAKET;

            // Rounds up so a partial tail still gets a packet: 2500 bytes gives 2.44, so 3
            // packets.
            PaketeGesamtGerundet = (int) Math.Ceiling(paketeGesamt);

            // Integer division counts whole tens of packets, so 250 packets shows as 25 and
            // anything under 10 shows as 0.
            PaketeGesamtAnzeige = PaketeGesamtGerundet / _teilerAnzeige;
        }

        public int AktPaket
        {
            get { return _aktPaket; }
            private set
            {
                if (_aktPaket != value)
                {
                    _aktPaket = value;

                    // Runs only when the value really changes, which keeps the percent and packet
                    // display in step with the counter.
                    UpdateProgressView();
                }
            }
        }

        public int PaketeGesamtGerundet
        {
            get { return _paketeGesamtGerundet; }
            private set { _paketeGesamtGerundet = value; }
        }

        public int PaketeGesamtAnzeige
        {
            get { return _paketeGesamtAnzeige; }
            private set
            {
                if (value != _paketeGesamtAnzeige)
                {
                    _paketeGesamtAnzeige = value;

                    OnPropertyChanged(nameof(PaketeGesamtAnzeige));
                }
            }
        }

        public int FortschrittPakete
        {
            get { return _fortschrittPakete; }
            private set
            {
                if (value != _fortschrittPakete)
                {
                    _fortschrittPakete = value;

                    OnPropertyChanged(nameof(FortschrittPakete));
                }
            }
        }

        public int FortschrittProzent
        {
            get { return _fortschrittProzent; }
            private set
            {
                if (value != _fortschrittProzent)
                {
                    _fortschrittProzent = value;

                    OnPropertyChanged(nameof(FortschrittProzent));
                }
            }
        }

        public uint PrüfSumme_S1
        {
            get { return _prüfSumme_S1; }
            private set { _prüfSumme_S1 = value; }
        }

        public uint PrüfSumme_S2
        {
            get { return _prüfSumme_S2; }
            private set { _prüfSumme_S2 = value; }
        }

        /// <summary>
        /// The packet being sent is 1-based, but the flash offset sent to the device is 0-based.
        /// </summary>
        public int FlashOffset => AktPaket - 1;

        public bool IsLastPaket
        {
            get
            {
                if (_aktPaket == PaketeGesamtGerundet)
                    return true;

                return false;
            }
        }

        public bool IsFertig
        {
            get
            {
                if (_aktPaket > PaketeGesamtGerundet)
                    return true;

                return false;
            }
        }

        public UpdateFile UpdateFile => _updateFile;

        private void UpdateProgressView()
        {
            // Divides before multiplying and truncates: with 3 packets, packet 2 gives 100.0 / 3 *
            // 2 = 66.67, shown as 66.
            FortschrittProzent = (int) (100.0 / _paketeGesamtGerundet * _aktPaket);
            FortschrittPakete = _aktPaket / _teilerAnzeige;
        }

        public void UpdateBeginnen()
        {
            // Writes the field directly, skipping the setter, so no progress recalculation runs
            // before the two values below are set.
            _aktPaket = 0;

            FortschrittProzent = 0;
            FortschrittPakete = -1;
        }

        private CANMsg GetCurrentPackage()
        {
            // 1026 bytes hold the 2-byte offset parameter followed by the 1024 data bytes, which
            // start at DATA[2].
            var package = new CANMsg(1026)
            {
                ID = 7,
                UseUdpMax = true,
                IP_ADDRESS = (uint) _updateFile.IpAdresse
            };

            // Resets the sums for every packet, so each checksum covers one packet only, padding
            // included.
            PrüfSumme_S1 = 1;
            PrüfSumme_S2 = 0;

            var offset = FlashOffset;
            package.SetParameter(0, (short) offset);

            for (var i = 0; i < ANZAHL_BYTES_PRO_PAKET; i++)
            {
                // Packet 1 covers file bytes 0 to 1023, packet 2 covers 1024 to 2047, and so on.
                var index = i + (AktPaket - 1) * ANZAHL_BYTES_PRO_PAKET;

                // Bytes past the end of the file are sent as 0xFF.
                byte data = 0xFF;
                if (index < _byteArray.Length)
                     data = _byteArray[index];


                package.DATA[i+2] = data;

                PrüfSumme_S1 = (PrüfSumme_S1 + data) % MOD_ADLER;
                // S2 adds the updated S1 after each byte: a first byte of 0xFF gives S1 = 256 and
                // S2 = 256.
                PrüfSumme_S2 = (PrüfSumme_S2 + PrüfSumme_S1) % MOD_ADLER;

            }

            return package;
        }

        public CANMsg GetInitPackage()
        {
            var package = new CANMsg(0x08)
            {
                ID = 0,
                P0 = 0,
                P1 = (short) _updateFile.SoftwareID,
                IP_ADDRESS = (uint) _updateFile.IpAdresse,
                UseUdpMax = true
            };

            return package;
        }

        public CANMsg GetNextPackage()
        {
            // Incrementing before the build means the first call after UpdateBeginnen sends packet
            // 1, and IsFertig turns true once the counter passes the total.
            AktPaket++;
            return GetCurrentPackage();
        }

        public CANMsg GetFFPackage()
        {
            AktPaket++;
            return GetCurrentPackage();
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local means the null check and the call use the same
            // delegate.
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}

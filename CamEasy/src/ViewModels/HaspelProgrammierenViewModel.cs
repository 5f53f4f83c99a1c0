/*
 * Loads list files from the folder given by Global.Paths.GetHaspelFolder and sends their values as
 * CAN messages over the hardware manager's peripheral bus, reporting outcomes through overlay
 * messages. The public actions only choose a file: the K28HD ones search the folder by a number in
 * the file name, the K50HD ones use fixed file names, and the size/length ones look for a matching
 * HD_ name. LadeDatei then sends one short message per line with timed gaps, while SendeListeHD
 * packs the whole file into a single 128-byte message. Both send paths set IsHaspelProgrammieren
 * and raise HaspelProgrammieren with true before their background work and with false after it.
 * The info and error messages they show are cleared again by MeldungViewModel_ResultChanged once
 * the message reports a result.
 */
using pelriRel;
using CamEasy.Hardware;
using CamEasy.UserControls;
using Caliburn.Micro;
using Action = System.Action;
using PeripherieBus.Contract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CamEasy.ViewModels
{
    public class HaspelProgrammierenViewModel : ScreenWithOverlay
    {
        /// <summary>
        /// Supplies the bus used for sending and the IsEasyHd flag; assigned once in the
        /// constructor and never replaced.
        /// </summary>
        private readonly HardwareManager _hardwareManager;
        /// <summary>
        /// Backing field for the overlay message currently shown; null when none is shown.
        /// </summary>
        private MeldungViewModel _meldungViewModel;
        private string _pfad;
        /// <summary>
        /// Backing field for the busy flag; true from the start of a send until its background task
        /// has finished.
        /// </summary>
        private bool _isHaspelProgrammieren = false;
        /// <summary>
        /// Read straight from the hardware manager on every get, so it raises no change
        /// notification of its own.
        /// </summary>
        public bool IsEasyHd { get { return _hardwareManager.IsEasyHd; } }
        /// <summary>
        /// Raised by Ok; the invocation is skipped when no handler is attached.
        /// </summary>
        public event Action HaspelProgrammierenFertig;
        /// <summary>
        /// Raised with true when a send starts and with false when it ends, alongside the
        /// IsHaspelProgrammieren change.
        /// </summary>
        public event Action<bool> HaspelProgrammieren;
        /// <summary>
        /// Time of the last CAN message sent by LadeDatei. DateTime.MinValue means no send is
        /// pending, so the next file starts without a delay. As a field, it carries over between
        /// calls.
        /// </summary>
        private DateTime _lastDateTimeSend = DateTime.MinValue;

        public HaspelProgrammierenViewModel(HardwareManager hardwareManager)
        {
            _hardwareManager = hardwareManager;
        }

        /// <summary>
        /// Replacing this property shows a new message in place of the old one; PropertyChanged
        /// fires only when the reference actually changes.
        /// </summary>
        public MeldungViewModel MeldungViewModel
        {
            get => _meldungViewModel;
            set
            {
                if (_meldungViewModel != value)
                {
                    _meldungViewModel = value;
                    NotifyOfPropertyChange(nameof(MeldungViewModel));
                }
            }
        }

        /// <summary>
        /// Fires PropertyChanged only on a real change, so setting the same value twice notifies
        /// once.
        /// </summary>
        public bool IsHaspelProgrammieren
        {
            get => _isHaspelProgrammieren;
            set
            {
                if (_isHaspelProgrammieren != value)
                {
                    _isHaspelProgrammieren = value;
                    NotifyOfPropertyChange(nameof(IsHaspelProgrammieren));
                }
            }
        }

        /// <summary>
        /// Set by LadeDatei to the full path of the file being sent.
        /// </summary>
        public string Pfad
        {
            get => _pfad;
            set
            {
                if (_pfad != value)
                {
                    _pfad = value;
                    NotifyOfPropertyChange(nameof(Pfad));
                }
            }
        }

        /// <summary>
        /// Confirms the screen by raising HaspelProgrammierenFertig; it does not wait for a send
        /// that may still be running.
        /// </summary>
        public void Ok()
        {
            if (HaspelProgrammierenFertig != null)
                HaspelProgrammierenFertig();
        }

        /// <summary>
        /// Picks the K28HD file with the smallest number in its name and sends it with message
        /// length 2. If the folder is missing, or no name yields a number, nothing is sent and no
        /// message is shown.
        /// </summary>
        public void K28HDGekürzt()
        {
            string haspelFolder = string.Empty;

            haspelFolder = Global.Paths.GetHaspelFolder();

            int? indexHaspelLen = null;
            int? haspelLen = null;
            if (Directory.Exists(haspelFolder))
            {
                // GetFiles returns full paths, so the name split below works on the whole path
                // string.
                string[] files = Directory.GetFiles(haspelFolder, "*K28HD*");
                if (files != null)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        string file = files[i];

                        if (file.Length > 4)
                        {
                            // Drops the last four characters, which are expected to be an
                            // extension such as ".txt".
                            file = file.Remove(file.Length - 4, 4);

                            // Example: a path ending in EASY_K28HD_40.txt, in a folder without
                            // underscores, becomes "...EASY", "K28HD", "40", and the third part
                            // parses to 40.
                            string[] splitFile = file.Split('_');
                            if (splitFile.Length > 2)
                            {
                                if (int.TryParse(splitFile[2], out var laenge))
                                {
                                    // The comparison is strict, so on equal numbers the first file
                                    // in GetFiles order is kept.
                                    if (!haspelLen.HasValue || laenge < haspelLen)
                                    {
                                        haspelLen = laenge;
                                        indexHaspelLen = i;
                                    }
                                }
                            }
                        }
                    }

                    string liste = "";
                    if (indexHaspelLen.HasValue)
                    {
                        liste = files[indexHaspelLen.Value];
                        LadeDatei(liste, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the fixed file EASY_K50HD_55.txt with message length 4. If it is missing, shows an
        /// error overlay naming the full path.
        /// </summary>
        public async void K50HD55()
        {
            string defaultFileHD = Path.Combine(Global.Paths.GetHaspelFolder(), "EASY_K50HD_55.txt");
            if (File.Exists(defaultFileHD))
            {
                LadeDatei(defaultFileHD, 4);
            }
            else
            {
                MeldungViewModel = new MeldungViewModel
                {
                    Message = defaultFileHD + " not found",
                    ShowWindow = true,
                    MeldungTyp = MELDUNG_TYP.ERROR
                };
                await ShowOverlayWithoutBorder(MeldungViewModel);
            }
        }

        /// <summary>
        /// Same as K50HD55 but for EASY_K50HD_60.txt.
        /// </summary>
        public async void K50HD60()
        {
            string defaultFileHD = Path.Combine(Global.Paths.GetHaspelFolder(), "EASY_K50HD_60.txt");
            if (File.Exists(defaultFileHD))
            {
                LadeDatei(defaultFileHD, 4);
            }
            else
            {
                MeldungViewModel = new MeldungViewModel
                {
                    Message = defaultFileHD + " not found",
                    ShowWindow = true,
                    MeldungTyp = MELDUNG_TYP.ERROR
                };
                await ShowOverlayWithoutBorder(MeldungViewModel);
            }
        }

        /// <summary>
        /// Same as K50HD55 but for EASY_K50HD_45.txt.
        /// </summary>
        public async void K50HDGekürzt()
        {
            string defaultFileHD = Path.Combine(Global.Paths.GetHaspelFolder(), "EASY_K50HD_45.txt");
            if (File.Exists(defaultFileHD))
            {
                LadeDatei(defaultFileHD, 4);
            }
            else
            {
                MeldungViewModel = new MeldungViewModel
                {
                    Message = defaultFileHD + " not found",
                    ShowWindow = true,
                    MeldungTyp = MELDUNG_TYP.ERROR
                };
                await ShowOverlayWithoutBorder(MeldungViewModel);
            }
        }

        /// <summary>
        /// Mirror of K28HDGekürzt that picks the K28HD file with the largest number in its name.
        /// Files whose third name part is not a number are ignored.
        /// </summary>
        public void K28HDUngekürzt()
        {
            string haspelFolder = string.Empty;
            haspelFolder = Global.Paths.GetHaspelFolder();

            int? indexHaspelLen = null;
            int? haspelLen = null;
            if (Directory.Exists(haspelFolder))
            {
                string[] files = Directory.GetFiles(haspelFolder, "*K28HD*");
                if (files != null)
                {
                    for (int i = 0; i < files.Length; i++)
                    {
                        string file = files[i];

                        if (file.Length > 4)
                        {
                            file = file.Remove(file.Length - 4, 4);

                            string[] splitFile = file.Split('_');
                            if (splitFile.Length > 2)
                            {
                                if (int.TryParse(splitFile[2], out var laenge))
                                {
                                    // The comparison is strict, so on equal numbers the first file
                                    // found is kept.
                                    if (!haspelLen.HasValue || laenge > haspelLen)
                                    {
                                        haspelLen = laenge;
                                        indexHaspelLen = i;
                                    }
                                }
                            }
                        }
                    }

                    string liste = "";
                    if (indexHaspelLen.HasValue)
                    {
                        liste = files[indexHaspelLen.Value];
                        LadeDatei(liste, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Same as K50HD55 but for EASY_K50HD_50.txt.
        /// </summary>
        public async void K50HDUngekürzt()
        {
            string defaultFileHD = Path.Combine(Global.Paths.GetHaspelFolder(), "EASY_K50HD_50.txt");
            if (File.Exists(defaultFileHD))
            {
                LadeDatei(defaultFileHD, 4);
            }
            else
            {
                MeldungViewModel = new MeldungViewModel
                {
                    Message = defaultFileHD + " not found",
                    ShowWindow = true,
                    MeldungTyp = MELDUNG_TYP.ERROR
                };
                await ShowOverlayWithoutBorder(MeldungViewModel);
            }
        }

        /// <summary>
        /// Each of these actions passes a size group and a length text, including the " i" suffix,
        /// which must match the file name exactly.
        /// </summary>
        public void l60i()
        {
            SendeListe("L", "60 i");
        }

        public void l55i()
        {
            SendeListe("L", "55 i");
        }

        public void m45i()
        {
            SendeListe("M", "45 i");
        }

        public void m50i()
        {
            SendeListe("M", "50 i");
        }

        public void xl75i()
        {
            SendeListe("XL", "75 i");
        }

        public void xl71i()
        {
            SendeListe("XL", "71 i");
        }

        public void xl96i()
        {
            SendeListe("XL", "96 i");
        }
        public void xl100i()
        {
            SendeListe("XL", "100 i");
        }

        /// <summary>
        /// Finds the first file in the folder named HD_&lt;size&gt;_&lt;length&gt; plus a
        /// four-character extension and hands it to SendeListeHD. Example: ("L", "60 i") matches
        /// "HD_L_60 i.txt".
        /// </summary>
        public async void SendeListe(string aktGroesse, string aktLaenge)
        {
            string[] files = Directory.GetFiles(Global.Paths.GetHaspelFolder());
            FileInfo aktHaspelListe = null;
            foreach (var file in files)
            {
                FileInfo fileInfo = new FileInfo(file);
                // Uses only the file name, not the path, so underscores in the folder name do not
                // shift the parts.
                string[] splitFile = fileInfo.Name.Remove(fileInfo.Name.Length - 4, 4).Split('_');
                // The comparison is ordinal and case-sensitive; extra parts after the third are
                // allowed, and the first match ends the search.
                if (splitFile.Length > 2 && splitFile[0] == "HD" && splitFile[1] == aktGroesse && splitFile[2] == aktLaenge)
                {
                    aktHaspelListe = fileInfo;
                    break;
                }
            }

            if (aktHaspelListe == null)
            {
                // The message shows the expected path without an extension. Nothing is sent, and
                // the busy flag stays unchanged.
                MeldungViewModel = new MeldungViewModel
                {
                    Message = Path.Combine(Global.Paths.GetHaspelFolder(), "HD_" + aktGroesse + "_" + aktLaenge) + " not found",
                    ShowWindow = true,
                    MeldungTyp = MELDUNG_TYP.ERROR
                };
                await ShowOverlayWithoutBorder(MeldungViewModel);
                return;
            }

            SendeListeHD(aktHaspelListe);
        }

        /// <summary>
        /// Sends a whole list as one 128-byte message with ID 0x801. Any exception inside the task,
        /// such as a bad number, a failed cast or an unreadable file, is caught and shown as an
        /// error overlay. The busy flag is cleared only after that overlay call returns.
        /// </summary>
        private async void SendeListeHD(FileInfo aktHaspelListe)
        {
            IsHaspelProgrammieren = true;
            HaspelProgrammieren?.Invoke(true);
            await Task.Run(async () =>
            {
                try
                {
                    // Stays 0 unless the bus's Stationierung is a StationierungRenvenoDigital, in
                    // which case its IPAdresse is used.
                    uint IPAdresse = 0;
                    if (((CCanBus)_hardwareManager.PeripherieBus).Stationierung is StationierungRenvenoDigital digi)
                        IPAdresse = (uint)digi.IPAdresse;

                    // Unfilled slots stay 0. A file with more than 128 usable lines makes the
                    // index go out of range, which lands in the catch.
                    byte[] liste = new byte[128];

                    using (StreamReader sr = File.OpenText(aktHaspelListe.FullName))
                    {
                        string line = "";
                        int i = 0;
                        while ((line = sr.ReadLine()) != null)
                        {
                            string[] split = line.Split(';');
                            if (split.Length > 1)
                            {
                                // Only the second ';' field of each line is used, in file order;
                                // lines without ';' are skipped and take no slot. byte.Parse
                                // throws on values outside 0 to 255.
                                liste[i] = byte.Parse(split[1]);
                                i++;
                            }
                        }
                    }
                    // Both flags are set before the message is sent, so the bus and the video
                    // provider treat the following disturbance as expected.
                    if (_hardwareManager?.PeripherieBus != null)
                    {
                        ((CCanBus)_hardwareManager.PeripherieBus).IgnoreMeterzählungTimeOut = true;
                        if (Global.State.LiveVideoProviderManager != null)
                            ((LiveVideoProviderManager.LiveVideoProviderManager)Global.State.LiveVideoProviderManager).IgnoreNextBildWeg(true, false);
                    }

                    CANMsg msg = new CANMsg(128)
                    {
                        ID = 0x801,
                        UseUdpMax = true,
                        IP_ADDRESS = IPAdresse,
                        DATA = liste
                    };
                    _hardwareManager?.PeripherieBus?.SendToCan(msg);
                    MeldungViewModel = new MeldungViewModel
                    {
                        Message = pelriRel.App.GetResourceString("s2306"),
                        ShowWindow = true,
                        MeldungTyp = MELDUNG_TYP.INFO
                    };
                    // Subscribed so the info message clears itself once it reports a result.
                    MeldungViewModel.ResultChanged += MeldungViewModel_ResultChanged;
                    await ShowOverlayWithoutBorder(MeldungViewModel);
                }
                catch (Exception ex)
                {
                    MeldungViewModel = new MeldungViewModel
                    {
                        Message = string.Format("Fehler beim Setzen der Liste" + Environment.NewLine + ex.Message),
                        ShowWindow = true,
                        MeldungTyp = MELDUNG_TYP.ERROR
                    };
                    MeldungViewModel.ResultChanged += MeldungViewModel_ResultChanged;
                    await ShowOverlayWithoutBorder(MeldungViewModel);
                }
            });
            // Runs after the task completes, whether it succeeded or failed.
            IsHaspelProgrammieren = false;
            HaspelProgrammieren?.Invoke(false);
        }

        /// <summary>
        /// Sends the file at pfad line by line as 8-byte messages with ID 0x600. len becomes the
        /// message's LEN, 2 for K28HD and 4 for K50HD, while only DATA[0] and DATA[1] are filled.
        /// Errors end the loop early and are shown as an error overlay.
        /// </summary>
        private async void LadeDatei(string pfad, ushort len)
        {
            Pfad = pfad;
            IsHaspelProgrammieren = true;
            HaspelProgrammieren?.Invoke(true);
            await Task.Run(async () =>
            {
                try
                {
                    using (StreamReader sr = File.OpenText(pfad))
                    {
                        string line = "";
                        while ((line = sr.ReadLine()) != null)
                        {
                            int i;
                            int max;

                            string[] split = line.Split(';');
                            // Only lines containing ';' are sent; other lines are skipped without
                            // any delay.
                            if (split.Length > 1)
                            {
                                // Spins until at least 50 ms have passed since the previous
                                // message. This blocks the worker thread rather than the UI and is
                                // skipped while the timestamp is DateTime.MinValue.
                                if (_lastDateTimeSend != DateTime.MinValue)
                                {
                                    do
                                    {
                                        var d = DateTime.UtcNow;
                                        var z = d.Subtract(_lastDateTimeSend);
                                    } while (DateTime.UtcNow.Subtract(_lastDateTimeSend).TotalMilliseconds < 50);
                                }
                                i = 0;
                                max = 0;
                                // TryParse leaves 0 on failure, so a line whose first field is not
                                // a number is treated like index 0 and triggers the 5-second wait.
                                int.TryParse(split[0], out i);
                                int.TryParse(split[1], out max);

                                // Index 0 is sent first and followed by a 5-second pause before
                                // the next line.
                                if (i == 0)
                                {
                                    CANMsg canMsg = new CANMsg(8)
                                    {
                                        ID = 0x600,
                                        IP_ADDRESS = 0x0A0A01C8,
                                        LEN = len
                                    };
                                    // The casts keep only the low byte; for example, a value of
                                    // 300 is sent as 44.
                                    canMsg.DATA[0] = (byte)i;
                                    canMsg.DATA[1] = (byte)max;
                                    ((CCanBus)_hardwareManager.PeripherieBus).SendToCan(canMsg);
                                    
                                    // The timestamp is taken after SendToCan returns, so both
                                    // waits count from the end of that call.
                                    _lastDateTimeSend = DateTime.UtcNow;


                                    if (_lastDateTimeSend != DateTime.MinValue)
                                    {
                                        do
                                        {
                                            var d = DateTime.UtcNow;
                                            var z = d.Subtract(_lastDateTimeSend);
                                        } while (DateTime.UtcNow.Subtract(_lastDateTimeSend).TotalSeconds < 5);
                                    }
                                }

                                else if (i == 127)
                                {
                                    CANMsg canMsg = new CANMsg(8)
                                    {
                                        ID = 0x600,
                                        IP_ADDRESS = 0x0A0A01C8,
                                        LEN = len
                                    };
                                    canMsg.DATA[0] = (byte)i;
                                    canMsg.DATA[1] = (byte)max;
                                    ((CCanBus)_hardwareManager.PeripherieBus).SendToCan(canMsg);
                                    // Resetting here means the next call to LadeDatei starts
                                    // without a delay. A file without a 127 line leaves the
                                    // timestamp set instead.
                                    _lastDateTimeSend = DateTime.MinValue;
                                    MeldungViewModel = new MeldungViewModel
                                    {
                                        Message = pelriRel.App.GetResourceString("s2306"),
                                        ShowWindow = true,
                                        MeldungTyp = MELDUNG_TYP.INFO
                                    };
                                    MeldungViewModel.ResultChanged += MeldungViewModel_ResultChanged;
                                    await ShowOverlayWithoutBorder(MeldungViewModel);
                                }
                                else
                                {
                                    CANMsg canMsg = new CANMsg(8)
                                    {
                                        ID = 0x600,
                                        IP_ADDRESS = 0x0A0A01C8,
                                        LEN = len
                                    };
                                    canMsg.DATA[0] = (byte)i;
                                    canMsg.DATA[1] = (byte)max;
                                    ((CCanBus)_hardwareManager.PeripherieBus).SendToCan(canMsg);
                                    _lastDateTimeSend = DateTime.UtcNow;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MeldungViewModel = new MeldungViewModel
                    {
                        Message = string.Format("Fehler beim Setzen der Liste" + Environment.NewLine + ex.Message),
                        ShowWindow = true,
                        MeldungTyp = MELDUNG_TYP.ERROR
                    };
                    MeldungViewModel.ResultChanged += MeldungViewModel_ResultChanged;
                    await ShowOverlayWithoutBorder(MeldungViewModel);
                }
            });
            // Cleared only after the whole file and any overlay call inside the task have
            // finished.
            IsHaspelProgrammieren = false;
            HaspelProgrammieren?.Invoke(false);
        }

        /// <summary>
        /// Detaches itself from the current MeldungViewModel and clears the property, so each
        /// message handles only one result and then drops off the screen model.
        /// </summary>
        private void MeldungViewModel_ResultChanged(bool obj)
        {
            this.MeldungViewModel.ResultChanged -= MeldungViewModel_ResultChanged;
            MeldungViewModel = null;
        }
    }
}

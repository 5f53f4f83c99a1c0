/*
 * Owns the USB joysticks of the program. Open creates one driver object per known joystick model
 * (each looks for its own vendor/product id through HidLibrary) and keeps those whose device is
 * present; each is joined to the bus (IPeripherie, IMakro) so that its input commands reach the
 * camera and the crawler. The mapping, calibration and power calls are handed on to every open
 * joystick that supports them. The bus event ChangeStrom48V switches the 48 V flag of the joystick
 * boards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Joystick.Contract;
using Joystick.USB;
using PeripherieBus.Contract;

namespace Joystick.Manager
{
    public class JoystickManager
    {
        private readonly IPeripherie _peripherie;
        private readonly List<JoystickBase> _joysticks = new List<JoystickBase>();
        private IInputCommandReceiver _inputCommandReceiver;

        public JoystickManager(IPeripherie peripherie)
        {
            _peripherie = peripherie;
            if (_peripherie != null)
            {
                _peripherie.ChangeStrom48V += Peripherie_ChangeStrom48V;
            }
        }

        #region Eigenschaften

        /// <summary>
        /// Die geöffneten Joysticks (Gerät vorhanden).
        /// </summary>
        public IList<JoystickBase> Joysticks
        {
            get
            {
                lock (_joysticks)
                {
                    return _joysticks.ToList();
                }
            }
        }

        public JoystickEasyTab JoystickEasyTab => Joysticks.OfType<JoystickEasyTab>().FirstOrDefault();

        public JoystickEasyHD_2023 JoystickEasyHD_2023 => Joysticks.OfType<JoystickEasyHD_2023>().FirstOrDefault();

        public JoystickCompactHD JoystickCompactHD => Joysticks.OfType<JoystickCompactHD>().FirstOrDefault();

        public bool IsJoystickCompactHdConnected => JoystickCompactHD?.DeviceFound == true;

        public bool IsJoystickEasyHD_2023Connected => JoystickEasyHD_2023?.DeviceFound == true;

        /// <summary>
        /// Empfänger der Commands, die nicht an die Peripherie gehen (ZalvoDor, Lasermessung);
        /// wird an alle Joysticks weitergegeben.
        /// </summary>
        public IInputCommandReceiver InputCommandReceiver
        {
            get { return _inputCommandReceiver; }
            set
            {
                _inputCommandReceiver = value;
                foreach (var joystick in Joysticks)
                {
                    joystick.InputCommandReceiver = value;
                }
            }
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Öffnet alle angeschlossenen Joysticks und setzt ihre Peripherie-Belegung
        /// (autoTempomat wie bei SetJoystickMappingPeripherie).
        /// </summary>
        public void Open(bool autoTempomat)
        {
            IMakro makro = _peripherie as IMakro;

            foreach (var joystick in CreateJoysticks(makro, _peripherie))
            {
                joystick.Peripherie = _peripherie;
                joystick.InputCommandReceiver = _inputCommandReceiver;

                if (joystick.Open())
                {
                    joystick.DeviceRemoved += Joystick_DeviceRemoved;
                    lock (_joysticks)
                    {
                        _joysticks.Add(joystick);
                    }
                    (joystick as IJoystickMapped)?.SetJoystickMappingPeripherie(autoTempomat);
                }
                else
                {
                    joystick.Dispose();
                }
            }
        }

        /// <summary>
        /// Ein Objekt je Joystick-Modell (Produkt-ID); Studio-Bedienpult und Studio-Dual links
        /// melden sich mit derselben ID 0483:FFF7, geöffnet wird das Bedienpult.
        /// </summary>
        private static IEnumerable<JoystickBase> CreateJoysticks(IMakro makro, IPeripherie peripherie)
        {
            yield return new JoystickProfi4(makro);
            yield return new JoystickProfi4_2023(makro);
            yield return new JoystickEasyTab(makro);
            yield return new JoystickEasyHD_2023(makro, peripherie);
            yield return new JoystickCompactHD(makro);
            yield return new JoystickCompactPlus();
            yield return new JoystickProfi3(makro);
            yield return new JoystickStudio(makro);
            yield return new JoystickStudio2016(makro);
            yield return new JoystickStudioBedienpult(makro);
            yield return new JoystickStudioDualRechts(makro);
            yield return new JoystickStudioEinhand(makro);
            yield return new Joystick3DConnexionSpaceNavigator(makro);
        }

        public void Close()
        {
            List<JoystickBase> joysticks;
            lock (_joysticks)
            {
                joysticks = _joysticks.ToList();
                _joysticks.Clear();
            }

            foreach (var joystick in joysticks)
            {
                joystick.DeviceRemoved -= Joystick_DeviceRemoved;
                joystick.Dispose();
            }
        }

        public void SetJoystickMappingPeripherie(bool autoTempomat = false)
        {
            foreach (var joystick in Joysticks.OfType<IJoystickMapped>())
            {
                joystick.SetJoystickMappingPeripherie(autoTempomat);
            }
        }

        public void SetJoystickMappingZalvoDor()
        {
            foreach (var joystick in Joysticks.OfType<IJoystickMapped>())
            {
                var mapping = joystick.GetDefaultMappingZalvoDor();
                if (mapping != null)
                {
                    joystick.SetMapping(mapping);
                }
            }
        }

        /// <summary>
        /// Der erste Profi4-Joystick (Profi4 oder Profi4 2023), sonst null.
        /// </summary>
        public IJoystickProTab GetJoystickProfi4()
        {
            return Joysticks.OfType<IJoystickProTab>().FirstOrDefault();
        }

        public void KalibriereJoystick(bool kalibrieren)
        {
            foreach (var joystick in Joysticks)
            {
                if (joystick is IJoystickProTab proTab)
                    proTab.KalibriereJoystick(kalibrieren);
                else if (joystick is JoystickEasyTab easyTab)
                    easyTab.KalibriereJoystick(kalibrieren);
            }
        }

        /// <summary>
        /// Schaltet die Spannung für Kamera und Haspel über die Joystick-Platine ein.
        /// </summary>
        public void SendStromAn()
        {
            SetStrom48V(true);
        }

        /// <summary>
        /// Schaltet die 36/48 V der Joystick-Platine ein (true) oder aus (false).
        /// </summary>
        public void Send36Und48VAusProfi4(bool an)
        {
            SetStrom48V(an);
        }

        private void SetStrom48V(bool an)
        {
            foreach (var joystick in Joysticks)
            {
                if (joystick is IJoystickProTab proTab)
                {
                    proTab.Strom48V = an;
                    proTab.WriteUSBReport();
                }
                else if (joystick is JoystickEasyTab easyTab)
                {
                    easyTab.Strom48V = an;
                    easyTab.WriteUSBReport();
                }
                else if (joystick is JoystickEasyHD_2023 easyHD)
                {
                    easyHD.Strom48V = an;
                    easyHD.WriteUSBReport();
                }
                else if (joystick is JoystickCompactHD compactHD)
                {
                    compactHD.Strom48V = an;
                    compactHD.WriteUSBReport();
                }
            }
        }

        private void Peripherie_ChangeStrom48V(bool an)
        {
            SetStrom48V(an);
        }

        private void Joystick_DeviceRemoved(JoystickBase joystick)
        {
            joystick.DeviceRemoved -= Joystick_DeviceRemoved;
            lock (_joysticks)
            {
                _joysticks.Remove(joystick);
            }
        }

        #endregion
    }
}

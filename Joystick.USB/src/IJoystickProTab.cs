/*
 * Contract for a joystick device that exposes switchable power and charging flags, a nullable
 * magnet-sensor reading, power and control serial numbers, laser presence and on/off toggles, and
 * raw stick values. It also lets callers write IDs, calibrate, send USB reports and subscribe to
 * edit, measurement and removal events.
 */
using System; 
using System.Collections.Generic; 
using System.Numerics; 

namespace Joystick.USB 
{ 
    public interface IJoystickProTab 
    { 
        bool Strom48V { get; set; } 
        bool TabletLaden { get; set; } 

        int? GradMagnetSensor { get; } 

        Vector3 LastRichtungsVector { get; } 
        uint SeriennummerPower { get; } 
        uint SeriennummerSteuer { get; } 
        bool LaserVorhanden { get; } 
        bool LaserMessung { get; set; } 
        bool LaserModulAn { get; set; } 

        short JoystickX { get; }
        short JoystickY { get; }
        short JoystickZ { get; }
        int JoystickObenLinks { get; }
        bool LedZusatzbeleuchtung { get; set; }


        int GetRevisionID(); 
        int GetProduktId(); 
        void WriteIds(short steuerId, short steuerRev); 
        void KalibriereJoystick(bool kalibrieren); 
        /// <summary>
        /// The parameterless overload sends a report built by the implementation, while the
        /// byte-array overload sends exactly the given bytes.
        /// </summary>
        void WriteUSBReport(); 

        IList<int> AxisValues { get; } 

        event Action<UInt32> SeriennummerPowerChanged; 
        event Action<int> BearbeitenDrehenY; 
        event Action<int> BearbeitenAusrichten; 
        event Action<int> BearbeitenZoom; 
        event Action<int, int, int> BearbeitenBewegen2D; 
        event Action<int> BearbeitenMultiScaleImageOpacity; 
        /// <summary>
        /// The handler receives the removed device as a JoystickBase.
        /// </summary>
        event Action<JoystickBase> DeviceRemoved; 
        event Action<Vector3, Vector3> DistanceMeasurementRichtungsVectorChanged; 
        event Action<float> DistanceMeasurement; 
        event Action<string> DistanceMeasurementError; 

        void WriteUSBReport(byte[] bytesToSend); 
        /// <summary>
        /// Dispose is declared here directly rather than inherited from IDisposable, so a using
        /// statement on an IJoystickProTab reference will not compile.
        /// </summary>
        void Dispose(); 
    } 
} 

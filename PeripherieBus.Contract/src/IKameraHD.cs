/*
 * Extends IKameraHDFokusKalibriert with HD camera state: the ZurückAufSchieben mode, read-only
 * decimal geometry, zoom and image offset, a Vector3D look direction, slope and the Vermessen
 * mode. Only some members have setters. Geometry, StandardZoom, IsZoomErlaubt and
 * CurrentLookDirection can only be read.
 */
using System;
using System.Windows.Media.Media3D;

namespace PeripherieBus.Contract
{
    /// <summary>
    /// Several names share one number. POSITION_HALTEN and ZURÜCK_AUF_SCHIEBEN_KURZ_WARTEN both
    /// equal 3, and AUSRICHTENPOSITION_SPEICHERN and NICHT_ZURÜCK_AUF_SCHIEBEN both equal 2.
    /// Comparisons cannot tell these apart, ToString on 3 may return any of its names, and the
    /// default value 0 matches no member.
    /// </summary>
    public enum ZURÜCK_AUF_SCHIEBEN_MODUS { ALTE_POSITION = 1, AUSRICHTEN = 2, AKTUELLPOSITION_BEHALTEN = 3, KEIN_AUSRICHTEN = 4,
        // Names 007 uses for the setting KameraPositionHalten (true: hold, false: align)
        POSITION_HALTEN = AKTUELLPOSITION_BEHALTEN, ZURÜCK_AUF_SCHIEBEN_KURZ_WARTEN = AKTUELLPOSITION_BEHALTEN,
        AUSRICHTENPOSITION_SPEICHERN = AUSRICHTEN, NICHT_ZURÜCK_AUF_SCHIEBEN = AUSRICHTEN }

    public interface IKameraHD: IKameraHDFokusKalibriert
    {
        ZURÜCK_AUF_SCHIEBEN_MODUS ZurückAufSchiebenModus { get; set; }

        bool IsInFallRohr { get; }

        event Action<bool> IsKameraNachObenOderUntenChanged;

        IP_Devices IPAdresse { get; }

        decimal Kameralänge { get; }
        decimal StationierungOffsetVideoBild { get; }
        decimal KameraDurchmesser { get; }
        decimal OptikAbstandVomBoden { get; }

        bool IsZoomErlaubt { get; }

        float StandardZoom { get; }
        float Zoom { get; set; }
        float OffsetX { get; set; }
        float OffsetY { get; set; }

        bool FreezeLookDirection { get; set; }
        Vector3D CurrentLookDirection { get; }
        bool IsKameraNachObenOderUnten { get; }

        double SteigungInGrad { get; set; }
        bool IsVermessenModusAktiv { get; set; }
        bool CanVermessen { get; }

        void PublishZoomChanged();
        
    }
}

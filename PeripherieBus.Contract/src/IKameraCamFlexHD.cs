/*
 * IKameraHD already extends IKameraHDFokusKalibriert, so listing both adds no extra members. On
 * top of those, this interface adds the read-only CamFlexHD mode and three settable flags.
 */
namespace PeripherieBus.Contract
{
    public interface IKameraCamFlexHD: IKameraMove, IAbbiegbar, IKameraHD, IKameraHDFokusKalibriert
    {
        CamFlexHDModus AktCamFlexHDModus { get; }
        bool IsEntlasten { get; set; }
        bool IsHaltebetrieb { get; set; }
        bool IsSchwenkbetrieb { get; set; }
    }
}

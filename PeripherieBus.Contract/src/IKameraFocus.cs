/*
 * Combines a settable Focus, a read-only FocusAnzeige and two events of different delegate types.
 * It also declares a relative and an absolute setter, each of which takes a flag for showing the
 * change.
 */
using System;

namespace PeripherieBus.Contract
{
    public interface IKameraFocus
    {
        double Focus { get; set; }
        double FocusAnzeige { get; }
        event EventSetFocus SetCamFocus;
        event Action<double> FocusChanged;
        void SetFocus(double relativ, bool showFokusÄnderung);
        void SetFocusPosition(double absolut, bool showFokusÄnderung);
    }
}

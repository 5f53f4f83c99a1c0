using Caliburn.Micro;
using CamEasy.UserControls;
using Xunit;

// The global overlay that dialogs open keyboards, questions and sub-dialogs on (CE-25 settings, CE-17
// calibration, CE-32 board menu): the dialog underneath comes back when the one over it closes.
public class OverlayTests
{
    [Fact]
    public void OverlayOverADialogReturnsToItAndACoveredDialogCanBeClosed()
    {
        var overlay = new ScreenWithOverlay();
        ((IActivate)overlay).Activate();
        Screen einstellungen = new Screen(), tastatur = new Screen(), frage = new Screen();

        var dialog = overlay.ShowOverlay(einstellungen);
        var eingabe = overlay.ShowOverlayWithoutBorder(tastatur);
        Assert.Same(tastatur, overlay.ActiveItem);
        overlay.CloseItem(tastatur); // what TryClose does in the program (its conductor closes it)
        Assert.True(eingabe.Wait(2000));
        Assert.False(dialog.IsCompleted);
        Assert.Same(einstellungen, overlay.ActiveItem);
        Assert.True(einstellungen.IsActive);

        overlay.ShowOverlay(frage);
        overlay.CloseItem(einstellungen); // closed while covered
        Assert.True(dialog.Wait(2000));
        overlay.CloseItem(frage);
        Assert.Null(overlay.ActiveItem);
    }
}

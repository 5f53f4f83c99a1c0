/*
 * Checks the number keyboard view model: Minus pressed twice on empty input leaves empty text, and
 * the decimal key follows the current culture.
 */
using System.Globalization;
using System.Threading;
using CamEasy.ViewModels;
using Xunit;

// The on-screen number keyboard that the dialogs open for values (stationing, lengths).
public class TastaturTests
{
    [Fact]
    public void NumberKeyboardTogglesTheSignBackAndTakesTheSeparatorOfTheCulture()
    {
        var zahl = new NumTastaturViewModel("Stationierung", 2);
        zahl.Minus();
        zahl.Minus();
        Assert.Equal("", zahl.Text);

        var kultur = Thread.CurrentThread.CurrentCulture;
        // The culture is switched to en-US and restored in finally so it does not leak into other
        // tests on this thread.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        try
        {
            var laenge = new NumTastaturViewModel("Länge", 2);
            laenge.Komma();
            // Komma on empty input puts a leading 0 before the separator and sets the caret after
            // it at index 2.
            Assert.Equal("0.", laenge.Text);
            Assert.Equal(2, laenge.CaretIndex);
            Assert.True(laenge.CanOk);
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = kultur;
        }
    }
}

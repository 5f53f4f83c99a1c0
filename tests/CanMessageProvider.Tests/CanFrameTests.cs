/*
 * Checks that the CAN message providers build the expected CAN-over-UDP datagrams. Each test calls
 * a provider method and compares its RawDataUDP2 bytes with a frame that Frame builds byte by
 * byte.
 */
using CanMessageProvider;
using PeripherieBus.Contract;
using Xunit;

public class CanFrameTests
{
    // CAN-over-UDP datagram: ID (2 bytes LE), LEN (2 bytes LE), 8 data bytes with P0..P3 LE.
    private static byte[] Frame(params int[] bytes)
    {
        // Each int is cast to a byte unchecked, so only its low eight bits are kept. The callers
        // pass values already in 0..255.
        var raw = new byte[bytes.Length];
        for (int i = 0; i < bytes.Length; i++)
            raw[i] = (byte)bytes[i];
        return raw;
    }

    [Fact]
    public void HW04_MoveAndHDZoomFrames()
    {
        // Worked example for the move frame: id 0x050A and length 6 give 0x0A 0x05 6 0. Then P0 =
        // 1 and P1 = 30 follow, and P2 = -20 appears as its 16-bit two's complement 0xFFEC in
        // little-endian order, 0xEC 0xFF.
        var provider = new CanMessageProvider.CanMessageProvider();
        var providerHD = new CanMessageProviderHD();

        // move: P0 = 1, P1 = x, P2 = y
        Assert.Equal(Frame(0x0A, 0x05, 6, 0, 1, 0, 30, 0, 0xEC, 0xFF, 0, 0),
            provider.GetJoystickPostitionChanged(30, -20).RawDataUDP2);
        // HD zoom/histogram window: x, y, zoom factor, camera mode
        // (light/focus 0x50B and HD 0x513 are checked through the cameras in PeripherieBus.Contract.Tests)
        Assert.Equal(Frame(0x1A, 0x05, 8, 0, 100, 0, 0xC8, 0, 0x96, 0, 1, 0),
            providerHD.SendHelligkeitsHistrogrammInfos(100, 200, 150, 1).RawDataUDP2);
    }

    [Fact]
    public void HW06_PowerAndShutdownFramesOnId800()
    {
        var provider = new CanMessageProvider.CanMessageProvider();

        Assert.Equal(Frame(0x20, 0x03, 4, 0, 4, 0, 1, 0, 0, 0, 0, 0), provider.Get96VStromMessage(true).RawDataUDP2);
        Assert.Equal(Frame(0x20, 0x03, 4, 0, 2, 0, 0, 0, 0, 0, 0, 0), provider.GetStromGrundgerätMessage(false).RawDataUDP2);
        Assert.Equal(Frame(0x20, 0x03, 4, 0, 1, 0, 0, 0, 0, 0, 0, 0), provider.GetShutdownMessage().RawDataUDP2);
        // The overload with an argument raises the length from 4 to 6 and puts 50 into P2, after
        // P0 = 1 and P1 = 0.
        Assert.Equal(Frame(0x20, 0x03, 6, 0, 1, 0, 0, 0, 50, 0, 0, 0), provider.GetShutdownMessage(50).RawDataUDP2);
        Assert.Equal(Frame(0x03, 0x06, 2, 0, 1, 0, 0, 0, 0, 0, 0, 0),
            new CanMessageProviderHD().GetDigitalHaspelStromMessage(true).RawDataUDP2);
    }

    [Fact]
    public void CamFlexPositionIsCappedAt110AndInaktivSendsFourZeroBytes()
    {
        var provider = new CanMessageProvider.CanMessageProvider();

        // 150.0 is above the cap, so P2 carries 110 (0x6E) and the length is 6.
        var position = provider.GetCamFlexModusMessage(CamFlexModus.PositionAnfahren, 150.0);
        Assert.Equal(Frame(0x10, 0x05, 6, 0, 7, 0, 0, 0, 110, 0, 0, 0), position.RawDataUDP2);

        var inaktiv = provider.GetCamFlexModusMessage(CamFlexModus.Inaktiv, 0);
        // Inaktiv gives length 4, with zeros in P0 and P1.
        Assert.Equal(Frame(0x10, 0x05, 4, 0, 0, 0, 0, 0, 0, 0, 0, 0), inaktiv.RawDataUDP2);
    }
}

using System.Collections.Generic;
using CanMessageProvider;
using PeripherieBus.Contract;

/// <summary>
/// The transport side of CCanBus as PeripherieBusIPConnect (024) fills it: the 001 builders, a
/// camera rebuild on every KameraChanged, and the sent frames taken at SendToCan.
/// </summary>
public class TestBus : CCanBus
{
    public readonly List<CANMsg> Sent = new List<CANMsg>();

    public TestBus() : base(new CanMessageProvider.CanMessageProvider(), new CanMessageProviderHD())
    {
    }

    public override bool SupportsPowermanagement => true;

    public override string Version => "test";

    public override void CreateStationierung()
    {
    }

    public override void SendToCan(CANMsg canMsg)
    {
        Sent.Add(canMsg);
    }

    protected override void OnKameraChanged()
    {
        UpdateKamera();
        base.OnKameraChanged();
    }

    /// <summary>
    /// A received frame as UDPListener builds it: P0..P3 little-endian in the 8 data bytes.
    /// </summary>
    public static CANMsg Frame(ushort id, ushort len, short p0 = 0, short p1 = 0, short p2 = 0, short p3 = 0)
    {
        return new CANMsg(0, id, len, (byte)p0, (byte)(p0 >> 8), (byte)p1, (byte)(p1 >> 8),
            (byte)p2, (byte)(p2 >> 8), (byte)p3, (byte)(p3 >> 8));
    }
}

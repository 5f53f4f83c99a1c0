using System;

namespace Allatra.Devices
{
	/// <summary>
	/// Константы для определения формата.
	/// </summary>
	[Flags()]
	public enum tFrameRates
	{
		FormatSMPTE_30Drop = 4503,
		FormatSMPTE_30 = 4502,
		FormatSMPTE_25 = 4504,
		FormatSMPTE_24 = 4505
	}

	/// <summary>
	/// Константы для разбора таймкода.
	/// </summary>
	[Flags()]
	public enum tTimecodeFlags
	{
		RtcRead = 5050,
		AtnRead = 5047,
		TimecodeRead = 4121
	}
}

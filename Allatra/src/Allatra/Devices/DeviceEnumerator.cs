using System;
using System.Runtime.InteropServices;

namespace Allatra.Devices
{
	/// <summary>
	/// Класс для работы с устройствами.
	/// </summary>
	public class DeviceEnumerator
	{
		private unsafe ICreateDevEnum* m_pSysDevEnum;

		private Guid m_DeviceCategory;
	}
}

// Stand-in for the LEADTOOLS Multimedia SDK (Leadtools.Multimedia.Common.MultimediaSupport), which is
// commercial and not served here. Only the members 010 LeadToolsMultimediax calls. The licence check
// stays in force: this stand-in knows no key and refuses every unlock; locking is always accepted.
using System;

namespace Leadtools.Multimedia.Common
{
	/// <summary>Module group an unlock key is for (010 passes the caller's int through).</summary>
	public enum LockType
	{
		None = 0,
		Player = 1,
		Multimedia = 2
	}

	public static class MultimediaSupport
	{
		public static void UnlockModule(string unlockKey, LockType type, string appId)
		{
			throw new InvalidOperationException("LEADTOOLS stand-in: the unlock key for " + type + " is not valid; modules stay locked.");
		}

		public static void LockModules(LockType type, string appId)
		{
		}
	}
}

/*
 * Implements ILeadToolsMultimedia by passing module lock and unlock calls to Leadtools
 * MultimediaSupport, casting the integer type to LockType.
 */
namespace LeadToolsMultimediax
{
    public class LeadToolsMultimediax : ILeadToolsMultimedia.ILeadToolsMultimedia
    {
        public void LockModules(int type, string appId)
        {
            // The enum cast does no range check, so an undefined integer reaches LockType
            // unchanged.
            Leadtools.Multimedia.Common.MultimediaSupport.LockModules((Leadtools.Multimedia.Common.LockType)type, appId);
        }

        public void UnlockModule(string unlockKey, int type, string appId)
        {
            Leadtools.Multimedia.Common.MultimediaSupport.UnlockModule(unlockKey, (Leadtools.Multimedia.Common.LockType)type, appId);
        }
    }
}

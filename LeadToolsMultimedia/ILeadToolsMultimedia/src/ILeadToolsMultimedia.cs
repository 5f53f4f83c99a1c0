namespace ILeadToolsMultimedia
{
    /// <summary>
    /// Contract between LeadToolsMultimedia (019) and the LEADTOOLS wrapper LeadToolsMultimediax (010),
    /// which 019 loads by reflection from LeadToolsMultimediaWrapper\x64|x86\.
    /// </summary>
    public interface ILeadToolsMultimedia
    {
        void UnlockModule(string unlockKey, int type, string appId);

        void LockModules(int type, string appId);
    }
}

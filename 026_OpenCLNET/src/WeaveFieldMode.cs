namespace OpenCLNET
{
    public enum WeaveFieldMode
    {
        DontWeaveFields = 0,
        WeaveTopFieldFirst,
        WeaveBottomFieldFirst
    }
}

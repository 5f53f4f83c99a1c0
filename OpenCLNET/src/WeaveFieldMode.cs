/*
 * Field weaving choices; None and NONE alias DontWeaveFields and WAVE_FIELD_MODE_CORRECT aliases
 * WeaveTopFieldFirst, so each alias compares equal to its target.
 */
namespace OpenCLNET
{
    public enum WeaveFieldMode
    {
        DontWeaveFields = 0,
        WeaveTopFieldFirst,
        WeaveBottomFieldFirst,
        // names used by ClooExecutorChained and LiveVideoProvider
        None = DontWeaveFields,
        NONE = DontWeaveFields,
        WAVE_FIELD_MODE_CORRECT = WeaveTopFieldFirst
    }
}

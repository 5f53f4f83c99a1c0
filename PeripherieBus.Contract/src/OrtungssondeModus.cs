/*
 * Declares three modes numbered 0, 1 and 2, so an unset value is AN.
 */
namespace PeripherieBus.Contract
{
    public enum OrtungssondeModus { AN, AUS, PULSEN }
}

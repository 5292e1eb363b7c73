/*
 * Outcome with none provided, success or fail, valued 0, 1, 2.
 */
namespace Plugin.App.Enums
{
    public enum AccessStatus
    {
        NoneProvided,
        Success,
        Fail
    }
}

/*
 * Two cheque states, full or partial; Full is 0, the default.
 */
namespace Plugin.App.Enums
{
    public enum FiscalChequeStatus
    {
        Full,
        Partial
    }
}

/*
 * Names the six states a block can take; New, listed first, is the enum's default zero value.
 */
namespace FENRAVO.TranslationAPI.Controls.Helpers
{
    public enum BlockState
    {
        New,
        Dirty,
        InProgress,
        Cancel,
        Error,
        Success
    }
}

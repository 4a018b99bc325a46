/*
 * Lists the possible responses when settings change, from ignoring the change to reloading.
 */
namespace FENRAVO.Common.Apps
{
    public enum ReactionOnSettingsChange
    {
        DoNothing = 0,
        AutomaticallyReload,
        AskUserToRestart,
        AskUserToManuallyReload,
    }
}

/*
 * Marks a language side as Source or Target; Source is the enum's default zero value.
 */
namespace FENRAVO.TranslationAPI.Controls
{
    public enum LanguageOrientation
    {
        Source,
        Target
    }
}

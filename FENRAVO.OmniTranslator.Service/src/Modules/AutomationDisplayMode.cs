/*
 * Five modes naming UI Automation, OCR, both, OCR fallback, or neither.
 */
namespace FENRAVO.OmniTranslator.Service.Modules
{
    public enum AutomationDisplayMode
    {
        OCRIfUiAutomationIsEmpty,
        UiAutomationAndOCR,
        UiAutomation,
        OCR,
        None
    }
}

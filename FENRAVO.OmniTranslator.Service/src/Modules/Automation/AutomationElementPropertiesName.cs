/*
 * Key strings for the property dictionaries built from UI Automation elements. ExtractDatas uses
 * Id, Name, Value, Description and HelpText as exact, case-sensitive keys.
 */
namespace FENRAVO.OmniTranslator.Service.Modules.Automation
{
    public static class AutomationElementPropertiesName
    {
        public const string Id = "Id";
        public const string Name = "Name";
        public const string HelpText = "HelpText";
        public const string Description = "Description";
        public const string Value = "Value";
        public const string ProviderDescription = "ProviderDescription";
        public const string OcrText = "OcrText";
        public const string ControlType = "ControlType";
    }
}

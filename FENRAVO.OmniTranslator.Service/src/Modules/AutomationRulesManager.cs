/*
 * Chooses an AutomationDisplayMode for a UI Automation element from rules loaded as JSON. Init
 * replaces Rules with the deserialized list. GetAutomationDisplayMode keeps the rule groups whose
 * ProcessName pattern matches the element's process, then walks their rules in order, reads the
 * element property each rule names, and returns the Mode of the first rule whose pattern matches.
 * OCRIfUiAutomationIsEmpty is returned for a null element, an empty rule list, a group without
 * rules, errors or no match.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using FENRAVO.OmniTranslator.Service.Modules.Automation;
using FENRAVO.SerilogAbstraction;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using UIAutomationClient;

namespace FENRAVO.OmniTranslator.Service.Modules
{
    public class AutomationRulesManager
    {
        public static AutomationRulesManager Instance { get; } = new AutomationRulesManager();

        public List<AutomationRules> Rules { get; private set; } = new List<AutomationRules>();

        /// <summary>
        /// On invalid JSON the exception is logged and the previous Rules stay. The JSON literal
        /// null sets Rules to null, after which GetAutomationDisplayMode throws inside its try and
        /// returns the fallback mode.
        /// </summary>
        public void Init(string json)
        {
            try
            {
                Rules = JsonConvert.DeserializeObject<List<AutomationRules>>(json);

                Logger.Debug("Init AutomationRuleManager : {@mRules}", Rules);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "AutomationRulesManager.Init : Automation Rules file not valid");
            }
        }

        public AutomationDisplayMode GetAutomationDisplayMode(IUIAutomationElement element)
        {
            if (element is null)
            {
                Logger.Error($"GetAutomationDisplayMode, element in parameter is null");
                return AutomationDisplayMode.OCRIfUiAutomationIsEmpty;
            }

            try
            {
                if (!Rules.Any())
                {
                    return AutomationDisplayMode.OCRIfUiAutomationIsEmpty;
                }

                // If the process has exited, GetProcessById throws and the outer catch returns the
                // fallback mode.
                string? processName = Process.GetProcessById(element.CurrentProcessId).ProcessName;

                // A null ProcessName makes a group apply to every process; otherwise the pattern
                // is unanchored, so "note" matches "notepad". Groups keep their order from the
                // JSON.
                List<AutomationRules> appliedRules =
                    Rules.Where(e => e.ProcessName is null || Regex.IsMatch(processName, e.ProcessName)).ToList();

                Logger.Debug("GetAutomationDisplayMode processName: {processName}", processName);

                foreach (AutomationRules autoRules in appliedRules)
                {
                    // A null group or a null rule array ends the whole search with the fallback,
                    // even if later groups could match.
                    if (autoRules is null || autoRules.InternalRules is null)
                    {
                        return AutomationDisplayMode.OCRIfUiAutomationIsEmpty;
                    }

                    foreach (AutomationRule rule in autoRules.InternalRules)
                    {
                        try
                        {
                            string fieldValue;
                            switch (rule.FieldName)
                            {
                                // An empty field name returns this rule's mode without testing
                                // anything, so it acts as a catch-all at its position; a null
                                // field name falls to default instead.
                                case "": return rule.Mode;
                                case "ControlType": fieldValue = element.CurrentControlType.ToString(); break;
                                case "HelpText": fieldValue = element.CurrentHelpText; break;
                                case "Description": fieldValue = element.CurrentDescription(); break; //can launch exception
                                case "Value": fieldValue = element.CurrentValue(); break;//can launch exception
                                case "Name": fieldValue = element.CurrentName; break;
                                case "ProviderDescription": fieldValue = element.CurrentProviderDescription; break;
                                // continue skips to the next rule of the same group.
                                default: Logger.Warning("rule FielName not valkid {FieldName}", rule.FieldName); continue;
                            }
                            // A null or invalid pattern throws here, and the inner catch skips
                            // only this rule.
                            Regex regex = new Regex(rule.Regex);
                            // A null property value skips the rule without a match.
                            if (fieldValue is not null)
                            {
                                Logger.Debug("GetAutomationDisplayMode : text for regex is {text}", fieldValue);
                                if (regex.IsMatch(fieldValue))
                                {
                                    return rule.Mode;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Warning(ex, "GetAutomationDisplayMode : rule not valid, move to next");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "GetAutomationDisplayMode : error processing rules");
            }
            return AutomationDisplayMode.OCRIfUiAutomationIsEmpty;
        }
    }
    public struct OcrInformations
    {
        public AutomationDisplayMode Mode { get; set; }
        public System.Drawing.Rectangle Rectangle { get; set; }
    }

    public class AutomationRule
    {
        /// <summary>
        /// Mode is preset so that a rule whose JSON omits ApplyMode gets the fallback mode.
        /// </summary>
        public AutomationRule()
        {
            this.Mode = AutomationDisplayMode.OCRIfUiAutomationIsEmpty;
        }
        /// <summary>
        /// ApplyMode is read and written as the enum member's name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("ApplyMode")]
        public AutomationDisplayMode Mode { get; set; }

        [JsonProperty("IfRegexMatch")]
        public string Regex { get; set; }
        [JsonProperty("MapFieldName")]
        public string FieldName { get; set; }
    }

    public class AutomationRules
    {
        public string? ProcessName { get; set; }
        public AutomationRule[]? InternalRules { get; set; }
    }
}

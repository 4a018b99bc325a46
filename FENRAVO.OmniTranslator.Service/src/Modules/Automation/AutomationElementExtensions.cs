/*
 * Extension methods that read text and an identity from a COM UI Automation element, logging
 * failures instead of throwing them. The description and value reads each ask the element for a
 * control pattern and keep an empty string when the pattern is missing or the call fails. The
 * desktop id prefers the element's runtime id. When that is unavailable, it builds a string from
 * the process, control type and bounding rectangle.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Automation;
using UIAutomationClient;
using FENRAVO.SerilogAbstraction;

namespace FENRAVO.OmniTranslator.Service.Modules.Automation
{
    public static class AutomationElementExtensions
    {
        public static string CurrentDescription(this IUIAutomationElement element)
        {
            string desc = "";

            try
            {
                // Pattern id 10018 is requested and cast to the legacy IAccessible pattern
                // interface. A failing cast ends in the catch like any other error.
                var pattern =
                    (IUIAutomationLegacyIAccessiblePattern) element.GetCurrentPattern(10018);
                if (pattern != null) desc = pattern.CurrentDescription;
            }
            catch (Exception e)
            {
                Logger.Debug(e,
                    "TryToExtractData GetCurrentPattern(10018) UIA_LegacyIAccessiblePatternId");
            }

            return desc;
        }


        public static string CurrentValue(this IUIAutomationElement element)
        {
            string value = "";

            try
            {
                var pattern =
                    (IUIAutomationValuePattern) element.GetCurrentPattern(ValuePattern.Pattern.Id);
                if (pattern != null) value = pattern.CurrentValue;
            }
            catch (Exception e)
            {
                Logger.Debug(e,
                    "TryToExtractData valuePattern {ValuePattern.Pattern.Id}", ValuePattern.Pattern.Id);
            }

            return value;
        }

        public static string GetUniqueDesktopId(this IUIAutomationElement element)
        {
            //sometimes the ID of elements in MSAA is empty - therefore the element could not be correctly tracked in the finding part
            //used rct id as the alternative for MSAA
            var id = String.Empty;
            // A null element yields String.Empty without logging.
            if (element != null)
            {
                int[] runtimeID = null;
                try
                {
                    runtimeID = element.GetRuntimeId();
                }
                catch (COMException ecom)
                {
                    Logger.Debug(ecom, "GetUniqueDesktopId");
                }
                catch (Exception e)
                {
                    Logger.Debug(e, "GetUniqueDesktopId");
                }

                // A null or zero-length runtime id falls through to the property-based key. For
                // example, runtime id {42, 7, 1000} gives "42.7.1000".
                if (runtimeID != null && runtimeID.Any())
                {
                    // Parts are joined with a separator, so runtime ids {1, 23} and {12, 3} stay
                    // distinct.
                    id = string.Join(".", runtimeID);
                }
                else
                {
                    try
                    {
                        // Values are appended with no separator. Process 1234, control type 50000,
                        // bottom 200, left 10, right 110 and top 180 give
                        // "MSAA_12345000020010110180". Two elements with the same process, type
                        // and rectangle get the same id.
                        StringBuilder sb = new StringBuilder();
                        sb.Append("MSAA_");
                        sb.Append(element.CurrentProcessId);
                        sb.Append(element.CurrentControlType);
                        sb.Append(element.CurrentBoundingRectangle.bottom);
                        sb.Append(element.CurrentBoundingRectangle.left);
                        sb.Append(element.CurrentBoundingRectangle.right);
                        sb.Append(element.CurrentBoundingRectangle.top);
                        id = sb.ToString();


                    }
                    catch (Exception e)
                    {
                        // If any property read throws, id stays empty and the caller receives an
                        // empty string.
                        Logger.Warning(e, "GetUniqueDesktopId");
                    }
                }


                return id;
            }

            return id;

        }
    }
}

/*
 * Finds the UI Automation element under a screen point and turns it into a dictionary of its text
 * properties, keyed by the AutomationElementPropertiesName constants. GetElementFromPoint asks a
 * new CUIAutomation instance for the element at the point and returns null on failure.
 * ExtractDatas then collects id, name, help text, description and value through TryToExtractData
 * and the extension methods, and can draw a red outline on screen. Most COM reads are wrapped
 * separately, so one failing property leaves only its own entry empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Automation;
using UIAutomationClient;
using System.Diagnostics;
using FENRAVO.SerilogAbstraction;
using System.Drawing;

namespace FENRAVO.OmniTranslator.Service.Modules.Automation
{
   //https://docs.microsoft.com/en-us/windows/desktop/WinAuto/walking-the-uiautomation-tree
   //https://docs.microsoft.com/en-us/windows/desktop/WinAuto/uiauto-treeoverview
    //https://www.codeproject.com/Tips/357264/Finding-Elements-from-Other-Applications-using-Win
    //https://docs.microsoft.com/en-us/windows/desktop/WinAuto/uiauto-howto-walktree
    //https://docs.microsoft.com/en-us/windows/desktop/WinAuto/uiauto-controlpatternoverview

    //Inspect.exe under C:\Program Files (x86)\Windows Kits\10\bin\<architecture>, or search Inspect.exe in your windows search.

    //https://docs.microsoft.com/en-us/dotnet/framework/ui-automation/retrieve-a-unique-stable-identifier-for-a-user-interface-element
    public class AutomationElementHelpers
    {


        /// <summary>
        /// Returns the direct children that match the condition. On a failure the list keeps
        /// whatever was added before the error, possibly nothing.
        /// </summary>
        private static List<IUIAutomationElement> GetChildrenFirstLevel(IUIAutomationElement root, IUIAutomationCondition condition)
        {
            var children = new List<IUIAutomationElement>();
            try
            {
                var elements = root.FindAll(UIAutomationClient.TreeScope.TreeScope_Children, condition);
                for (int i = 0; i < elements.Length; i++)
                {
                    children.Add(elements.GetElement(i));
                }
            }
            catch (Exception e)
            {
                Logger.Warning(e, "GetChildrenFirstLevel");
            }

            return children;
        }

        /// <summary>
        /// Picks the first element whose bounding rectangle contains the point, edges included, so
        /// a point on a shared border goes to the earlier sibling. A null list or no match gives
        /// null.
        /// </summary>
        private static IUIAutomationElement GetElementsFromPoint(List<IUIAutomationElement> elements, Point point)
        {
            if (elements == null)
                return null;

            return elements.FirstOrDefault(e => e.CurrentBoundingRectangle.left <= point.X && e.CurrentBoundingRectangle.right >= point.X && e.CurrentBoundingRectangle.top <= point.Y && e.CurrentBoundingRectangle.bottom >= point.Y);

        }

        /// <summary>
        /// With activeRecursive set, the method goes down one level at a time from the hit element,
        /// taking the first child that contains the point, until no child does. With it unset, the
        /// result is what ElementFromPoint returned.
        /// </summary>
        private static IUIAutomationElement ElementFromPointRecursive(Point point, bool activeRecursive)
        {
            IUIAutomation uiAutomation = new CUIAutomationClass();
            var element = uiAutomation.ElementFromPoint(ConvertDrawingPointToTagPoint(point));
            if (activeRecursive)
            {
                IUIAutomationElement childElement;
                do
                {
                    childElement = GetElementsFromPoint(GetChildrenFirstLevel(element, uiAutomation.CreateTrueCondition()), point);

                    if (childElement != null)
                    {
                        element = childElement;
                    }
                } while (childElement != null);
            }

            if (element == null)
            {
                Logger.Debug("ElementFromPointRecursive, uiAutomation can not detect the element, element is null");
                return element;
            }

            return element;
        }

        public static IUIAutomationElement GetElementFromPoint(Point point)
        {
            IUIAutomationElement element = null;
            try
            {
                // Passing false skips the descent through children. Any exception gives null.
                element = ElementFromPointRecursive(point, false);
            }
            catch (Exception e)
            {
                Logger.Information(e,"GetElementFromPoint");
            }
            return element;
        }

        public static System.Drawing.Rectangle GetBoundingRectangle(IUIAutomationElement element)
        {
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle();
            try
            {
                var tRect = element.CurrentBoundingRectangle;
                // Converts edges to origin and size: left 10, top 20, right 110, bottom 70 gives x
                // 10, y 20, width 100, height 50.
                rect = new System.Drawing.Rectangle(tRect.left, tRect.top, tRect.right - tRect.left, tRect.bottom - tRect.top);

            }
            catch (Exception e)
            {
                Logger.Warning(e,"GetBoundingRectangle unable to get bounding rect from UIAutomation element {@element}", element);

            }

            // On failure the default Rectangle, with zero position and size, is returned.
            return rect;
        }
        private static IUIAutomationElement GetUiAutomationElementFocus()
        {
            IUIAutomationElement element = null;
            try
            {
                IUIAutomation uIAutomation = new CUIAutomationClass();
                element = uIAutomation.GetFocusedElement();
            }
            catch (Exception e)
            {
                Logger.Debug(e, "GetUiAutomationElementFocus");
            }
            return element;
        }

        

        /// <summary>
        /// Copies the integer coordinates into the COM point struct that ElementFromPoint takes.
        /// </summary>
        private static tagPOINT ConvertDrawingPointToTagPoint(Point pt)
        {
            return new tagPOINT()
            {
                x = pt.X,
                y = pt.Y
            };
        }

        /// <summary>
        /// Each key is added once per element, so Add never meets a duplicate key here.
        /// </summary>
        private static Dictionary<string, string> TryToExtractData(IUIAutomationElement element, bool drawVisualCue)
        {
            // This runs before the null check, and GetUniqueDesktopId returns an empty string for
            // null.
            var desktopId = element.GetUniqueDesktopId();
            string name = string.Empty;
            string desc = string.Empty;
            string helpText = string.Empty;
            string value = string.Empty;

            Dictionary<string, string> propertiesDictionary = new Dictionary<string, string>();

            if(element ==null)
                return propertiesDictionary;

            //add Id
            propertiesDictionary.Add(AutomationElementPropertiesName.Id, desktopId);

            try
            {
                name = element.CurrentName;
            }
            catch (Exception e)
            {
                Logger.Debug(e, "TryToExtractData name");
            }

            //https://docs.microsoft.com/en-us/dotnet/desktop/winforms/advanced/how-to-draw-on-the-screen
            if (drawVisualCue)
            {
                // Graphics.FromHwnd(IntPtr.Zero) draws on the whole screen, so the outline appears
                // over all windows at the element's position. Nothing here erases it.
                using (Graphics gfx = Graphics.FromHwnd(IntPtr.Zero))
                {
                    var r = element.CurrentBoundingRectangle;
                    // Math.Abs keeps width and height non-negative even if the edges come back
                    // swapped.
                    gfx.DrawRectangle(Pens.Red, r.left, r.top, Math.Abs(r.left-r.right), Math.Abs(r.top-r.bottom));
                }
               
            }


            try
            {
                helpText = element.CurrentHelpText;
            }
            catch (Exception e)
            {
                Logger.Debug(e, "TryToExtractData helptext");
            }

            desc = element.CurrentDescription();

            value = element.CurrentValue();

            // For elements whose provider is explorerframe.dll, a non-blank value replaces the
            // name and the value is dropped, so that text appears only under Name.
            if (IsFileSystem(element) && !string.IsNullOrWhiteSpace(value))
            {
                name = value;
                value = null;
            }

            propertiesDictionary.Add(AutomationElementPropertiesName.Name, name);
            propertiesDictionary.Add(AutomationElementPropertiesName.Value, value);
            propertiesDictionary.Add(AutomationElementPropertiesName.Description, desc);
            propertiesDictionary.Add(AutomationElementPropertiesName.HelpText, helpText);

            //clear empty value
            propertiesDictionary = propertiesDictionary.Where(val => !String.IsNullOrWhiteSpace(val.Value)).ToDictionary(e => e.Key, e => e.Value);

            // After the filter above, only keys with non-whitespace text remain. Even Id is
            // dropped when GetUniqueDesktopId returned an empty string.
            return propertiesDictionary;
        }

        private static bool IsFileSystem(IUIAutomationElement element)
        {
            
            try
            {
                var provider = element.CurrentProviderDescription;
                // ToLower makes the match case-insensitive. A null provider description throws,
                // and like any other error it gives false.
                return provider.ToLower().Contains("unmanaged:explorerframe.dll");
            }     
            catch (Exception e)
            {
                Logger.Debug(e, "IsFileSystem");
            }
            return false;
            
        }

        public static Dictionary<string, string> ExtractDatas(IUIAutomationElement automationElement, bool drawVisualCue)
        {
            Dictionary<string, string> dataFromUiAutomation = new Dictionary<string, string>();
            // A null element gives an empty dictionary rather than null.
            if (automationElement != null)
            {
                dataFromUiAutomation = TryToExtractData(automationElement, drawVisualCue);
            }

            return dataFromUiAutomation;
        }

        
    }
}

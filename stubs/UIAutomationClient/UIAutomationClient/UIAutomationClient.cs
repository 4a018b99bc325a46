// Stand-in for the COM interop assembly of Windows UI Automation (the type library is not
// available here), with the members the service calls. CUIAutomationClass stands in for the
// operating system: there is no desktop here, so it finds no element under a point and no
// focused element.
namespace UIAutomationClient
{
    public enum TreeScope
    {
        TreeScope_Element = 1,
        TreeScope_Children = 2,
        TreeScope_Descendants = 4,
        TreeScope_Subtree = 7,
        TreeScope_Parent = 8,
        TreeScope_Ancestors = 16
    }

    public struct tagPOINT
    {
        public int x;
        public int y;
    }

    public struct tagRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    public interface IUIAutomationCondition
    {
    }

    public interface IUIAutomationElementArray
    {
        int Length { get; }

        IUIAutomationElement GetElement(int index);
    }

    public interface IUIAutomationElement
    {
        object GetCurrentPattern(int patternId);

        int[] GetRuntimeId();

        int CurrentProcessId { get; }

        int CurrentControlType { get; }

        tagRECT CurrentBoundingRectangle { get; }

        string CurrentName { get; }

        string CurrentHelpText { get; }

        string CurrentProviderDescription { get; }

        IUIAutomationElementArray FindAll(TreeScope scope, IUIAutomationCondition condition);
    }

    public interface IUIAutomationLegacyIAccessiblePattern
    {
        string CurrentDescription { get; }
    }

    public interface IUIAutomationValuePattern
    {
        string CurrentValue { get; }
    }

    public interface IUIAutomation
    {
        IUIAutomationElement ElementFromPoint(tagPOINT pt);

        IUIAutomationCondition CreateTrueCondition();

        IUIAutomationElement GetFocusedElement();
    }

    public class CUIAutomationClass : IUIAutomation
    {
        private class TrueCondition : IUIAutomationCondition
        {
        }

        public IUIAutomationElement ElementFromPoint(tagPOINT pt)
        {
            return null;
        }

        public IUIAutomationCondition CreateTrueCondition()
        {
            return new TrueCondition();
        }

        public IUIAutomationElement GetFocusedElement()
        {
            return null;
        }
    }
}

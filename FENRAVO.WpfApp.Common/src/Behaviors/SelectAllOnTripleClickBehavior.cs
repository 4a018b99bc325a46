/*
 * Selects all the text in a text box when the user triple-clicks it, by listening to the tunneling
 * PreviewMouseDown event, which reaches the behavior before the text box handles the click.
 */
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace FENRAVO.WpfApp.Common.Behaviors
{
    public class SelectAllOnTripleClickBehavior : Behavior<TextBoxBase>
    {
        protected override void OnAttached()
        {
            AssociatedObject.PreviewMouseDown += AssociatedObject_PreviewMouseDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseDown -= AssociatedObject_PreviewMouseDown;
        }

        void AssociatedObject_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount counts quick successive presses, so only the third press selects all; a
            // fourth press does not.
            if (e.ClickCount == 3)
                AssociatedObject.SelectAll();
        }
    }
}

/*
 * View-model base that adds IsInDesignMode on top of property-change notification.
 */
using FENRAVO.Common;

namespace FENRAVO.WpfApp.Common
{
    public class ViewModelBase : NotifyPropertyChangedBase
    {
        protected bool IsInDesignMode => Designer.IsInDesignMode;
    }
}

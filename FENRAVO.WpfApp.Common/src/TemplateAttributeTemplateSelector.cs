/*
 * Picks a DataTemplate for an item from the resource key named by a TemplateAttribute declared
 * directly on the item's runtime type, looking the key up through the application resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FENRAVO.WpfApp.Common
{
    public class TemplateAttribute : Attribute
    {
        public readonly string TemplateName;

        public TemplateAttribute(string templateName)
        {
            TemplateName = templateName;
        }
    }

    public class TemplateAttributeTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            Application app = Application.Current;

            if (app != null && item != null)
            {
                TemplateAttribute tattr = item.GetTypeCustomAttribute<TemplateAttribute>(false);
                if (tattr != null)
                {
                    string templateName = tattr.TemplateName;
                    if (!string.IsNullOrWhiteSpace(templateName))
                    {
                        // FindResource throws if the key is missing; a resource that exists but is
                        // not a DataTemplate yields null.
                        return app.FindResource(templateName) as DataTemplate;
                    }
                }
            }

            // Reached when there is no application, the item is null, or the type has no attribute
            // with a non-blank name.
            throw new ArgumentOutOfRangeException();
        }
    }
}

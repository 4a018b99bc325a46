/*
 * Declares the routed UI commands for the translation controls. Each is a static read-only
 * RoutedUICommand whose text and name are the same string and whose owner type is Commands. XAML
 * and command bindings refer to these fields, so renaming a field changes every reference to it.
 */
using System.Windows.Input;

namespace FENRAVO.TranslationAPI.Controls
{
   public static class Commands
   {
      public static readonly RoutedUICommand Translate = new RoutedUICommand("Translate", "Translate", typeof(Commands));
      public static readonly RoutedUICommand AbortTranslation = new RoutedUICommand("AbortTranslation", "AbortTranslation", typeof(Commands));
      public static readonly RoutedUICommand ExportToClipboard = new RoutedUICommand("ExportToClipboard", "ExportToClipboard", typeof(Commands));
      public static readonly RoutedUICommand ExchangeLanguages = new RoutedUICommand("ExchangeLanguages", "ExchangeLanguages", typeof(Commands));
      public static readonly RoutedUICommand Clear = new RoutedUICommand("Clear", "Clear", typeof(Commands));
      public static readonly RoutedUICommand CopyAllToClipboard = new RoutedUICommand("CopyAllToClipboard", "CopyAllToClipboard", typeof(Commands));
      public static readonly RoutedUICommand OpenTargetEdition = new RoutedUICommand("OpenTargetEdition", "OpenTargetEdition", typeof(Commands));
      public static readonly RoutedUICommand CloseTargetEdition = new RoutedUICommand("CloseTargetEdition", "CloseTargetEdition", typeof(Commands));
   }
}

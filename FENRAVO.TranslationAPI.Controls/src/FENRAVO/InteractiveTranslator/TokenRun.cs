using System.Windows;
using System.Windows.Documents;

namespace FENRAVO.InteractiveTranslator
{
   /// <summary>
   /// Ny subclass on the <see cref="Run"/> class that provides a custom serialization implementation
   /// that excludes the Tag property from being serialized (to XAML) by the <see cref="XamlDesignerSerializationManager"/>.
   /// </summary>
   public class TokenRun : Run
   {
      /// <summary>
      /// Keeps Tag out of XAML output. Every other dependency property follows the base Run rule.
      /// </summary>
      protected override bool ShouldSerializeProperty(DependencyProperty dp)
      {
         // Exclude the "Tag" property from serialization
         if (dp == TagProperty)
         {
            return false;
         }
         return base.ShouldSerializeProperty(dp);
      }

      /// <summary>
      /// Serializers that look for a ShouldSerialize{Name} method get the same answer for Tag:
      /// never serialize it.
      /// </summary>
      public bool ShouldSerializeTag()
      {
         return false;
      }

      /// <summary>
      /// Plain CLR property rather than a dependency property, so the Tag filter above never sees
      /// it.
      /// </summary>
      public string Id { get; set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="Run"/> class.
      /// </summary>
      public TokenRun()
      {
         
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="Run"/> class with the specified text.
      /// </summary>
      /// <param name="text">
      /// The string which will initialize the <see cref="Run.Text"/> property of the new <see cref="Run"/>.
      /// </param>
      public TokenRun(string text) : this (text, null)
      {
         
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="Run"/> class with the specified text at the specified position.
      /// </summary>
      /// <param name="text">
      /// The string which will initialize the <see cref="Run.Text"/> property of the new <see cref="Run"/>.
      /// </param>
      /// <param name="insertionPosition">
      /// The position to insert the newly created Run, specified as a TextPointer.
      /// </param>
      public TokenRun(string text, TextPointer insertionPosition) : base(text, insertionPosition)
      {
         
      }
   }
}

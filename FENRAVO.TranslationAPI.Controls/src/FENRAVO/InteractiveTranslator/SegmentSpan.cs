using System.Windows;
using System.Windows.Documents;

namespace FENRAVO.InteractiveTranslator
{
   /// <summary>
   /// Ny subclass on the <see cref="Span"/> class that provides a custom serialization implementation
   /// that excludes the Tag property from being serialized (to XAML) by the <see cref="XamlDesignerSerializationManager"/>.
   /// </summary>
   public class SegmentSpan : Span
   {
      /// <summary>
      /// Tag is never written to XAML. Every other dependency property follows the base Span rule.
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
      /// Plain CLR property rather than a dependency property, so the Tag filter above never sees
      /// it.
      /// </summary>
      public string Id { get; set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="Span"/> class.
      /// </summary>
      public SegmentSpan()
      {

      }

      /// <summary>
      /// Creates a new <see cref="Span"/> with the specified child.
      /// </summary>
      /// <param name="childInline">The content to be added to the child list of the new <see cref="Span"/>.</param>
      public SegmentSpan(Inline childInline) : base(childInline)
      {

      }

      /// <summary>
      /// Creates a new <see cref="Span"/> with the specified child and insert it into the tree.
      /// </summary>
      /// <param name="childInline">The content to be added to the child list of the new <see cref="Span"/>.</param>
      /// <param name="insertionPosition">
      /// The position to insert the newly created span, specified as of a <see cref="System.Windows.Documents.TextPointer"/>.
      /// </param>
      public SegmentSpan(Inline childInline, TextPointer insertionPosition) : base(childInline, insertionPosition)
      {

      }

      /// <summary>
      /// Creates a new <see cref="Span"/> with the specified start and end position.
      /// </summary>
      /// <param name="start">
      /// A position in a flow content tree where the newly created Span starts.
      /// </param>
      /// <param name="end">
      /// A position in a flow content tree where the newly created Span ends.
      /// </param>
      public SegmentSpan(TextPointer start, TextPointer end) : base(start, end)
      {
         
      }
   }
}

namespace FENRAVO.TranslationAPI.Controls.Events
{
	/// <summary>
	/// Carries the whole source text and its translation after a translation pass.
	/// </summary>
	public class TranslationEventArgs : System.EventArgs
	{
		public readonly string SourceText;
		public readonly string TargetText;

		public TranslationEventArgs(string sourceText, string targetText)
		{
			SourceText = sourceText;
			TargetText = targetText;
		}
	}
}

namespace FENRAVO.TranslationAPI.Controls.Events
{
	/// <summary>
	/// Carries the word to look up, the language it is written in and the language to look it up
	/// into.
	/// </summary>
	public class LookupRequestEventArgs : System.EventArgs
	{
		public readonly string Text;
		public readonly string SourceLanguage;
		public readonly string TargetLanguage;

		public LookupRequestEventArgs(string text, string sourceLanguage, string targetLanguage)
		{
			Text = text;
			SourceLanguage = sourceLanguage;
			TargetLanguage = targetLanguage;
		}
	}
}

/*
 * Event data holding a token and a caret language, both set once in the constructor as readonly
 * fields.
 */
using FENRAVO.TranslationAPI.Controls.AnnonatedText;

namespace FENRAVO.TranslationAPI.Controls.Events
{
	public class CaretUpdatedEventArgs : System.EventArgs
	{
		public readonly Token Token;
		public readonly string CaretLanguage;

		public CaretUpdatedEventArgs(Token token, string caretLanguage)
		{
			Token = token;
			CaretLanguage = caretLanguage;
		}
	}
}

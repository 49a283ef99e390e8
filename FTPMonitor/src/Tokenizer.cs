namespace Talsatia.FTPMonitor
{
	/// <summary>
	/// Splits a text into the runs of characters between delimiters, one at a time.
	/// </summary>
	public class Tokenizer
	{
		private string text;
		private string delimiters;
		private int position = 0;

		public Tokenizer( string text, string delimiters )
		{
			this.text = text;
			this.delimiters = delimiters;
		}

		/// <summary>
		/// Skips delimiters and returns the next run of other characters, or null at the end.
		/// </summary>
		public string NextToken()
		{
			while( position < text.Length && delimiters.IndexOf( text[position] ) != -1 )
				position++;
			if( position >= text.Length )
				return null;

			int start = position;
			while( position < text.Length && delimiters.IndexOf( text[position] ) == -1 )
				position++;
			return text.Substring( start, position - start );
		}

		/// <summary>
		/// Changes the delimiters, then returns the next token: NextToken("\n") gives the rest of
		/// the line.
		/// </summary>
		public string NextToken( string delimiters )
		{
			this.delimiters = delimiters;
			return NextToken();
		}
	}
}

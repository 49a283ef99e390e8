using System.Windows.Forms;

namespace Talsatia.Common
{
	/// <summary>
	/// Message boxes titled with Application.ProductName so all prompts share one caption.
	/// </summary>
	public class TalsatiaMsg
	{
		/// <summary>
		/// Common way to ask a yes or no question
		/// </summary>
		/// <param name="owner">
		/// Parent form so owner modality can be correctly set
		/// </param>
		/// <param name="question">
		/// Question to ask to the user
		/// </param>
		/// <returns>
		/// true if user clicks yes, else false
		/// </returns>
		static public bool AskQuestion( Form owner, string question )
		{
			// Button2, No, is the default, so pressing Enter does not confirm.
			if( DialogResult.Yes == MessageBox.Show( 
				owner, 
				question, 
				Application.ProductName, 
				MessageBoxButtons.YesNo, 
				MessageBoxIcon.Question, 
				MessageBoxDefaultButton.Button2 ) )
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Common way to ask a yes or no question
		/// </summary>
		/// <param name="owner">
		/// Parent form so owner modality can be correctly set
		/// </param>
		/// <param name="question">
		/// Question to ask to the user
		/// </param>
		/// <returns>
		///  DialogResult value
		/// </returns>
		static public DialogResult AskQuestionDR( Form owner, string question )
		{
			return MessageBox.Show( 
				owner, 
				question, 
				Application.ProductName, 
				MessageBoxButtons.YesNo, 
				MessageBoxIcon.Question, 
				MessageBoxDefaultButton.Button2 );
		}

		/// <summary>
		/// Common way to display an error message
		/// </summary>
		/// <param name="owner">
		/// Parent form so owner modality can be correctly set
		/// </param>
		/// <param name="msg">
		/// Message to pop up for user
		/// </param>
		static public void DisplayError( Form owner, string msg )
		{
			// Errors are shown with a warning icon rather than an error icon.
			MessageBox.Show( 
				owner, 
				msg, 
				Application.ProductName, 
				MessageBoxButtons.OK, 
				MessageBoxIcon.Warning );
		}

		/// <summary>
		/// Common way to display an information message
		/// </summary>
		/// <param name="owner">
		/// Parent form so owner modality can be correctly set
		/// </param>
		/// <param name="msg">
		/// Message to pop up for user
		/// </param>
		static public void DisplayInfo( Form owner, string msg )
		{
			MessageBox.Show( 
				owner, 
				msg, 
				Application.ProductName, 
				MessageBoxButtons.OK, 
				MessageBoxIcon.Information );
		}
	}
}

/*
 * Shows a fixed-size dialog with one text box for the sign-in code, which closes with OK or Cancel
 * and exposes the entry trimmed.
 */
using System.Windows.Forms;
using Net.Tortevik.Destination.Resources;

namespace Net.Tortevik.Destination.Utils
{
	/// <summary>
	/// Takes the code that the service's sign-in page shows.
	/// </summary>
	public class AuthCodeForm : Form
	{
		private readonly TextBox _codeTextBox;

		public AuthCodeForm()
		{
			Text = Strings.AuthCodeFormTitle;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new System.Drawing.Size(360, 100);
			var label = new Label {Text = Strings.AuthCodeFormPrompt, Location = new System.Drawing.Point(12, 12), AutoSize = true};
			// A width of 336 leaves a 12-pixel margin on both sides of the 360-pixel client area.
			_codeTextBox = new TextBox {Location = new System.Drawing.Point(12, 36), Width = 336};
			var okButton = new Button {Text = Strings.OkButton, DialogResult = DialogResult.OK, Location = new System.Drawing.Point(192, 66)};
			var cancelButton = new Button {Text = Strings.CancelButton, DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(273, 66)};
			Controls.AddRange(new Control[] {label, _codeTextBox, okButton, cancelButton});
			// Enter presses OK and Escape presses Cancel; because each button has a DialogResult,
			// clicking it closes a form shown with ShowDialog and returns that result.
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// The code the user pasted.
		/// </summary>
		public string AuthCode
		{
			get { return _codeTextBox.Text.Trim(); }
		}
	}
}

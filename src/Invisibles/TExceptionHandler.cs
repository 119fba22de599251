using System;
using System.Threading;
using System.Windows.Forms;

namespace Invisibles
{
	/// <summary>
	/// Reports in a message box each exception that escapes a handler on the UI thread.
	/// </summary>
	[Borland.Delphi.TUnitName("Invisibles")]
	public class TExceptionHandler : System.ComponentModel.Component
	{
		/// <summary>
		/// Shows the message alone; otherwise the exception's type and stack trace too.
		/// </summary>
		public bool SimpleMessageBox { get; set; }

		/// <summary>
		/// Ends the program once the exception is reported.
		/// </summary>
		public bool ExitOnError { get; set; }

		public TExceptionHandler() :
			base()
		{
			System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(this.Application_ThreadException);
		}

		protected override void Dispose(bool Disposing)
		{
			if (Disposing)
				System.Windows.Forms.Application.ThreadException -= new System.Threading.ThreadExceptionEventHandler(this.Application_ThreadException);

			base.Dispose(Disposing);
		}

		private void Application_ThreadException(object Sender, System.Threading.ThreadExceptionEventArgs e)
		{
			string Text = e.Exception.Message;

			if (!this.SimpleMessageBox)
				Text = e.Exception.GetType().FullName + ": " + Text + System.Environment.NewLine + System.Environment.NewLine + e.Exception.StackTrace;

			System.Windows.Forms.MessageBox.Show(Text, System.Windows.Forms.Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

			if (this.ExitOnError)
				System.Windows.Forms.Application.Exit();
		}
	}
}

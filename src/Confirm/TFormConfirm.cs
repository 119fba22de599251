/*
 * A fixed modal dialog whose OK and Cancel buttons set its DialogResult. Enter presses OK and
 * Escape presses Cancel, and the caller deletes the checked entries only on OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Confirm
{
	/// <summary>
	/// Asks before the checked entries are deleted: OK deletes them, Cancel keeps them.
	/// </summary>
	[Borland.Delphi.TUnitName("Confirm")]
	public class TFormConfirm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label LabelMessage;
		private System.Windows.Forms.Button ButtonOK;
		private System.Windows.Forms.Button ButtonCancel;
		private void  InitializeComponent()
		{
			this.LabelMessage = new System.Windows.Forms.Label();
			this.ButtonOK = new System.Windows.Forms.Button();
			this.ButtonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LabelMessage
			// 
			this.LabelMessage.Location = new System.Drawing.Point(12, 12);
			this.LabelMessage.Name = "LabelMessage";
			this.LabelMessage.Size = new System.Drawing.Size(268, 36);
			this.LabelMessage.TabIndex = 0;
			this.LabelMessage.Text = "Delete every checked file and folder? This cannot be undone.";
			// 
			// ButtonOK
			// 
			this.ButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ButtonOK.Location = new System.Drawing.Point(124, 56);
			this.ButtonOK.Name = "ButtonOK";
			this.ButtonOK.Size = new System.Drawing.Size(75, 23);
			this.ButtonOK.TabIndex = 1;
			this.ButtonOK.Text = "OK";
			// 
			// ButtonCancel
			// 
			this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.ButtonCancel.Location = new System.Drawing.Point(205, 56);
			this.ButtonCancel.Name = "ButtonCancel";
			this.ButtonCancel.Size = new System.Drawing.Size(75, 23);
			this.ButtonCancel.TabIndex = 2;
			this.ButtonCancel.Text = "Cancel";
			// 
			// TFormConfirm
			// 
			this.AcceptButton = this.ButtonOK;
			this.CancelButton = this.ButtonCancel;
			this.ClientSize = new System.Drawing.Size(292, 91);
			this.Controls.Add(this.LabelMessage);
			this.Controls.Add(this.ButtonOK);
			this.Controls.Add(this.ButtonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TFormConfirm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Clear";
			this.ResumeLayout(false);
		}

		public TFormConfirm() :
			base()
		{
			this.InitializeComponent();
		}
	}
}

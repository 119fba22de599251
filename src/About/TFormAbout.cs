using System;
using System.Drawing;
using System.Windows.Forms;

namespace About
{
	/// <summary>
	/// The about box: the product's name and version.
	/// </summary>
	[Borland.Delphi.TUnitName("About")]
	public class TFormAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label LabelProduct;
		private System.Windows.Forms.Button ButtonOK;
		private void  InitializeComponent()
		{
			this.LabelProduct = new System.Windows.Forms.Label();
			this.ButtonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LabelProduct
			// 
			this.LabelProduct.Location = new System.Drawing.Point(12, 12);
			this.LabelProduct.Name = "LabelProduct";
			this.LabelProduct.Size = new System.Drawing.Size(268, 36);
			this.LabelProduct.TabIndex = 0;
			// 
			// ButtonOK
			// 
			this.ButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ButtonOK.Location = new System.Drawing.Point(205, 56);
			this.ButtonOK.Name = "ButtonOK";
			this.ButtonOK.Size = new System.Drawing.Size(75, 23);
			this.ButtonOK.TabIndex = 1;
			this.ButtonOK.Text = "OK";
			// 
			// TFormAbout
			// 
			this.AcceptButton = this.ButtonOK;
			this.CancelButton = this.ButtonOK;
			this.ClientSize = new System.Drawing.Size(292, 91);
			this.Controls.Add(this.LabelProduct);
			this.Controls.Add(this.ButtonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TFormAbout";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		public TFormAbout() :
			base()
		{
			this.InitializeComponent();

			this.Text = "About " + System.Windows.Forms.Application.ProductName;
			this.LabelProduct.Text = System.Windows.Forms.Application.ProductName + System.Environment.NewLine + "Version " + System.Windows.Forms.Application.ProductVersion;
		}
	}
}

using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace Visibles
{
	/// <summary>
	/// Draws 3D borders around controls and shades their colours.
	/// </summary>
	[Borland.Delphi.TUnitName("Visibles")]
	public class TBorderExtender : System.ComponentModel.Component
	{
		private System.Collections.Hashtable Styles = new System.Collections.Hashtable();

		/// <summary>
		/// Draws a border of that style around the control, inside a padding as wide as a 3D
		/// border. Adjust draws none and leaves the control as it is.
		/// </summary>
		public void SetBorder3DStyle(System.Windows.Forms.Control Control, System.Windows.Forms.Border3DStyle Style)
		{
			if (Style == System.Windows.Forms.Border3DStyle.Adjust)
				return;

			if (!this.Styles.ContainsKey(Control))
				Control.Paint += new System.Windows.Forms.PaintEventHandler(this.Control_Paint);

			this.Styles[Control] = Style;
			Control.Padding = new System.Windows.Forms.Padding(System.Windows.Forms.SystemInformation.Border3DSize.Width);
			Control.Invalidate();
		}

		/// <summary>
		/// Lighter for a positive amount, darker for a negative one: the amount is added to each
		/// of red, green and blue, kept within 0 to 255.
		/// </summary>
		public System.Drawing.Color TweakColor(System.Drawing.Color Color, int Amount)
		{
			return System.Drawing.Color.FromArgb(Color.A, TBorderExtender.Tweak(Color.R, Amount), TBorderExtender.Tweak(Color.G, Amount), TBorderExtender.Tweak(Color.B, Amount));
		}

		private static int Tweak(int Value, int Amount)
		{
			return System.Math.Max(0, System.Math.Min(255, Value + Amount));
		}

		private void Control_Paint(object Sender, System.Windows.Forms.PaintEventArgs e)
		{
			System.Windows.Forms.Control Control = Sender as System.Windows.Forms.Control;

			System.Windows.Forms.ControlPaint.DrawBorder3D(e.Graphics, Control.ClientRectangle, (System.Windows.Forms.Border3DStyle) this.Styles[Control]);
		}
	}
}

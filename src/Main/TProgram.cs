/*
 * Runs the main form in the message loop until that form closes.
 */
using System;
using System.Windows.Forms;

namespace Main
{
	public class TProgram
	{
		[STAThread]
		public static void Main()
		{
			Application.Run(new TFormMain());
		}
	}
}

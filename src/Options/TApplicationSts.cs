using System;
using System.IO;
using System.Windows.Forms;

namespace Options
{
	/// <summary>
	/// The state of the program's windows, kept in ApplicationSts.xml in the user's local
	/// application data folder.
	/// </summary>
	[Borland.Delphi.TUnitName("Options")]
	public class TApplicationSts : Commons.TSettingsObject
	{
		public class MetaTApplicationSts : Commons.TSettingsObject.MetaTSettingsObject
		{
			public static readonly TApplicationSts.MetaTApplicationSts Instance = new TApplicationSts.MetaTApplicationSts();

			private MetaTApplicationSts() :
				base(typeof(TApplicationSts))
			{
			}
		}

		public System.Drawing.Size MainFormSize = new System.Drawing.Size(496, 360);

		public static TApplicationSts Load(TApplicationSts.MetaTApplicationSts ClassRef)
		{
			return Commons.TSettingsObject.LoadFrom(ClassRef, System.IO.Path.Combine(System.Windows.Forms.Application.LocalUserAppDataPath, "ApplicationSts.xml")) as TApplicationSts;
		}
	}
}

using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Options
{
	/// <summary>
	/// What the program lists, kept in Options.xml in the user's application data folder.
	/// </summary>
	[Borland.Delphi.TUnitName("Options")]
	public class TOptions : Commons.TSettingsObject
	{
		public class MetaTOptions : Commons.TSettingsObject.MetaTSettingsObject
		{
			public static readonly TOptions.MetaTOptions Instance = new TOptions.MetaTOptions();

			private MetaTOptions() :
				base(typeof(TOptions))
			{
			}
		}

		/// <summary>
		/// File name patterns of the build leftovers, separated by semicolons.
		/// </summary>
		public string Filters = "*.dcu;*.dcuil;*.dcpil;*.pdb;*.rsp;*.identcache;*.~*";

		/// <summary>
		/// Names of the folders that are listed whole and not walked, separated by semicolons.
		/// </summary>
		public string KnownDirectories = "__history;ModelSupport";

		/// <summary>
		/// Whether a project's per-user data folders are listed too.
		/// </summary>
		public bool AppDataClear = true;

		[System.Xml.Serialization.XmlIgnore]
		public string[] FilterArray
		{
			get { return TOptions.Split(this.Filters); }
		}

		[System.Xml.Serialization.XmlIgnore]
		public string[] KnownDirectoryArray
		{
			get { return TOptions.Split(this.KnownDirectories); }
		}

		public static TOptions Load(TOptions.MetaTOptions ClassRef)
		{
			return Commons.TSettingsObject.LoadFrom(ClassRef, System.IO.Path.Combine(System.Windows.Forms.Application.UserAppDataPath, "Options.xml")) as TOptions;
		}

		/// <summary>
		/// True when the folder's own name is one of the known directories, in any casing.
		/// </summary>
		public bool IsKnownDirectory(string Path)
		{
			string Name = System.IO.Path.GetFileName(Path);

			foreach (string Target in this.KnownDirectoryArray)
				if (System.String.Compare(Name, Target, true) == 0)
					return true;

			return false;
		}

		private static string[] Split(string List)
		{
			System.Collections.ArrayList Result = new System.Collections.ArrayList();

			if (List != null)
				foreach (string Item in List.Split(';'))
					if (Item.Trim().Length > 0)
						Result.Add(Item.Trim());

			return (string[]) Result.ToArray(typeof(string));
		}
	}
}

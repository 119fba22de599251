using System;
using System.IO;
using System.Xml.Serialization;

namespace Commons
{
	/// <summary>
	/// Settings kept in a plain XML file that the user may edit. LoadFrom reads the file into the
	/// class that a class reference names; a missing file gives that class's defaults.
	/// </summary>
	[Borland.Delphi.TUnitName("Commons")]
	public class TSettingsObject
	{
		/// <summary>
		/// Class reference: names the settings class that LoadFrom creates.
		/// </summary>
		public class MetaTSettingsObject
		{
			public readonly System.Type InstanceType;

			protected MetaTSettingsObject(System.Type InstanceType)
			{
				this.InstanceType = InstanceType;
			}
		}

		private string FileName;

		public static TSettingsObject LoadFrom(TSettingsObject.MetaTSettingsObject ClassRef, string FileName)
		{
			TSettingsObject Result;

			if (System.IO.File.Exists(FileName))
			{
				System.IO.FileStream Stream = new System.IO.FileStream(FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);

				try
				{
					Result = new System.Xml.Serialization.XmlSerializer(ClassRef.InstanceType).Deserialize(Stream) as TSettingsObject;
				}
				finally
				{
					Stream.Close();
				}
			}
			else
				Result = System.Activator.CreateInstance(ClassRef.InstanceType) as TSettingsObject;

			Result.FileName = FileName;
			return Result;
		}

		/// <summary>
		/// Writes the settings back to the file they were loaded from.
		/// </summary>
		public void Store()
		{
			System.IO.StreamWriter Writer = new System.IO.StreamWriter(this.FileName);

			try
			{
				new System.Xml.Serialization.XmlSerializer(this.GetType()).Serialize(Writer, this);
			}
			finally
			{
				Writer.Close();
			}
		}
	}
}

using System;
using System.Xml.Serialization;

namespace BorlandProjectSettings
{
	/// <summary>
	/// A BDS project file (.bdsproj), as far as this program reads it: the file list of its
	/// Delphi for .NET personality.
	/// </summary>
	[Borland.Delphi.TUnitName("BorlandProjectSettings")]
	[System.Xml.Serialization.XmlRoot("BorlandProject")]
	public class TBorlandProject : Commons.TSettingsObject
	{
		public class MetaTBorlandProject : Commons.TSettingsObject.MetaTSettingsObject
		{
			public static readonly TBorlandProject.MetaTBorlandProject Instance = new TBorlandProject.MetaTBorlandProject();

			private MetaTBorlandProject() :
				base(typeof(TBorlandProject))
			{
			}
		}

		[System.Xml.Serialization.XmlElement("DelphiDotNet.Personality")]
		public TDelphiDotNetPersonality DelphiDotNet = new TDelphiDotNetPersonality();
	}

	public class TDelphiDotNetPersonality
	{
		[System.Xml.Serialization.XmlArray("FileList"), System.Xml.Serialization.XmlArrayItem("File")]
		public TFileInfo[] FileList;
	}

	/// <summary>
	/// A File entry of the file list. Units and other sources have an empty ContainerId; assembly
	/// references name their container, such as DelphiDotNetAssemblyCompiler.
	/// </summary>
	public class TFileInfo
	{
		[System.Xml.Serialization.XmlAttribute]
		public string FileName = "";

		[System.Xml.Serialization.XmlAttribute]
		public string ContainerId = "";
	}
}

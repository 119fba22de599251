/*
 * Checks the rules under the jobs: empty filters and known folder casing through a drop, the
 * private GetProjectFiles and the static GetAppDataPath called by reflection, and a clear whose
 * folder delete fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BdsCleaner.Tests
{
	/// <summary>
	/// The rules that the jobs rest on: filters and known folders, the .bdsproj reading, the
	/// per-user data folder search and the failed delete.
	/// </summary>
	public class TRulesTests
	{
		[Fact]
		public void EmptyFilterListsEveryEntryAndKnownNamesMatchInAnyCasing()
		{
			string Folder = TFormHarness.MakeTree("a.pas", "sub/b.dcu", "MODELSUPPORT/c.xml", "__history2/d.dcu");

			using (TFormHarness Harness = new TFormHarness("<TOptions><Filters> ; </Filters><KnownDirectories>__history;ModelSupport</KnownDirectories></TOptions>"))
			{
				Harness.Drop(Folder);

				Assert.Equal(new[] { "+MODELSUPPORT", "+MODELSUPPORT/*.*", "+__history2", "+__history2/d.dcu", "+a.pas", "+sub", "+sub/b.dcu" }, Harness.Entries(Folder));
			}
		}

		[Fact]
		public void ProjectFilesAreUnitsOfTheDelphiPersonalityOnly()
		{
			string Folder = TFormMainTests.MakeProject("Gamma");
			string Other = Path.Combine(Folder, "proj", "Other.bdsproj");

			File.WriteAllText(Other, "<BorlandProject><CSharp.Personality><FileList><File FileName=\"x.cs\" ContainerId=\"\"/></FileList></CSharp.Personality></BorlandProject>");
			using (TFormHarness Harness = new TFormHarness())
			{
				// Invoke writes the out argument back into Args[1].
				object[] Args = { Path.Combine(Folder, "proj", "Gamma.bdsproj"), null };
				TFormHarness.Call(Harness.Form, "GetProjectFiles", Args);
				// Paths are joined to the project folder as written, with "../" kept, and the
				// assembly entry is left out.
				Assert.Equal(new[] { Path.Combine(Folder, "proj", "Main.pas"), Path.Combine(Folder, "proj", "../lib/u.pas") }, (string[]) Args[1]);

				Args = new object[] { Other, null };
				TFormHarness.Call(Harness.Form, "GetProjectFiles", Args);
				Assert.Empty((string[]) Args[1]);
			}
		}

		[Fact]
		public void AppDataFolderIsFoundByPrefixThenWithoutSpaces()
		{
			string Root = TFormHarness.MakeTree("Maker/Delta Tool/1.0/x", "Some Tool Maker/My Epsilon/x", "Other/Zeta/x");

			// "Delta" matches "Delta Tool" by its start, and "MyEpsilon" matches "My Epsilon" once
			// the spaces are dropped. "Eta" matches nothing, not even "Zeta", and gives an empty
			// string.
			Assert.Equal(Path.Combine(Root, "Maker", "Delta Tool"), TFormHarness.Call(typeof(Main.TFormMain), "GetAppDataPath", Root, "Delta"));
			Assert.Equal(Path.Combine(Root, "Some Tool Maker", "My Epsilon"), TFormHarness.Call(typeof(Main.TFormMain), "GetAppDataPath", Root, "MyEpsilon"));
			Assert.Equal("", TFormHarness.Call(typeof(Main.TFormMain), "GetAppDataPath", Root, "Eta"));
		}

		/// <summary>
		/// With no filters a subfolder is listed as a plain path: it goes with its entries, and
		/// stays checked while an unchecked entry keeps it from being deleted.
		/// </summary>
		[Fact]
		public void EntryWhoseDeleteFailsStaysChecked()
		{
			string Folder = TFormHarness.MakeTree("a.pas", "sub/b.dcu", "keep/c.dcu");

			using (TFormHarness Harness = new TFormHarness("<TOptions><Filters></Filters></TOptions>"))
			{
				Harness.Drop(Folder);
				Harness.ListFile.Items.Cast<ListViewItem>().First(Item => Item.Text.EndsWith("c.dcu")).Checked = false;
				TFormHarness.OnDialog("TFormConfirm", Dialog => Dialog.DialogResult = DialogResult.OK);
				Harness.Click("ItemClear");

				// keep/c.dcu stays, so the keep folder cannot be deleted, and it stays listed and
				// checked.
				Assert.Equal(new[] { "+keep", "keep/c.dcu" }, Harness.Entries(Folder));
				Assert.Equal(new[] { Path.Combine(Folder, "keep") }, Directory.GetFileSystemEntries(Folder));
			}
		}
	}
}

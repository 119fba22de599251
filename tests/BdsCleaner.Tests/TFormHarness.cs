using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Main;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BdsCleaner.Tests
{
	/// <summary>
	/// Starts TFormMain as the README's start command does (Mono's rescaling off), on per-user data
	/// folders under a temporary folder, and reaches its parts by their field names.
	/// </summary>
	public sealed class TFormHarness : IDisposable
	{
		public static readonly string Root = TFormHarness.NewFolder();
		public readonly TFormMain Form;

		static TFormHarness()
		{
			Environment.SetEnvironmentVariable("MONO_MWF_SCALING", "disable");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(TFormHarness.Root, "config"));
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(TFormHarness.Root, "data"));
		}

		public static string OptionsFile
		{
			get { return Path.Combine(Application.UserAppDataPath, "Options.xml"); }
		}

		public static string StsFile
		{
			get { return Path.Combine(Application.LocalUserAppDataPath, "ApplicationSts.xml"); }
		}

		/// <summary>
		/// Starts the form on the options given, or on the defaults where they are null.
		/// </summary>
		public TFormHarness(string Options = null, string Sts = null)
		{
			TFormHarness.Write(TFormHarness.OptionsFile, Options);
			TFormHarness.Write(TFormHarness.StsFile, Sts);
			this.Form = new TFormMain();
			this.Form.Show();
		}

		/// <summary>
		/// Starts the form on what the last one stored.
		/// </summary>
		public TFormHarness(TFormMain Form)
		{
			this.Form = Form;
			this.Form.Show();
		}

		public static string NewFolder()
		{
			string Result = Path.Combine(Path.GetTempPath(), "bdscleaner-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Result);
			return Result;
		}

		/// <summary>
		/// Makes the files, given relative to the folder, with the folders they need.
		/// </summary>
		public static string MakeTree(params string[] Files)
		{
			string Result = TFormHarness.NewFolder();

			foreach (string Name in Files)
			{
				string Target = Path.Combine(Result, Name);
				Directory.CreateDirectory(Path.GetDirectoryName(Target));
				File.WriteAllText(Target, Name);
			}
			return Result;
		}

		public T Get<T>(string Name)
		{
			return (T) typeof(TFormMain).GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this.Form);
		}

		public ListView ListFile
		{
			get { return this.Get<ListView>("ListFile"); }
		}

		public void Click(string ItemName)
		{
			this.Get<ToolStripMenuItem>(ItemName).PerformClick();
		}

		/// <summary>
		/// Drops the path on the file list, as from a file manager.
		/// </summary>
		public void Drop(string Path)
		{
			DataObject Data = new DataObject(DataFormats.FileDrop, new string[] { Path });
			TFormHarness.Call(this.ListFile, "OnDragDrop", new DragEventArgs(Data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
		}

		/// <summary>
		/// The list's entries with the folder cut off and Root as "~", "+" before a checked one and "@" after a
		/// marked one, sorted.
		/// </summary>
		public string[] Entries(string Folder)
		{
			string[] Result = new string[this.ListFile.Items.Count];

			for (int i = 0; i < Result.Length; i++)
			{
				ListViewItem Item = this.ListFile.Items[i];
				string Text = Item.Text.Replace(Folder + Path.DirectorySeparatorChar, "").Replace(TFormHarness.Root, "~");
				Result[i] = (Item.Checked ? "+" : "") + Text + (Item.Tag != null ? "@" : "");
			}
			Array.Sort(Result, StringComparer.Ordinal);
			return Result;
		}

		/// <summary>
		/// Once the modal loop shows a form of that type, hands it to Answer; Answer closes it.
		/// Returns the type's name as seen, or null while it has not shown.
		/// </summary>
		public static Func<string> OnDialog(string TypeName, Action<Form> Answer)
		{
			string Seen = null;
			Timer Timer = new Timer();

			Timer.Interval = 50;
			Timer.Tick += delegate
			{
				foreach (Form Target in Application.OpenForms)
					if (Target.GetType().Name == TypeName)
					{
						Timer.Stop();
						Seen = Target.GetType().Name;
						Answer(Target);
						return;
					}
			};
			Timer.Start();
			return delegate { return Seen; };
		}

		public static object Call(object Target, string Method, params object[] Args)
		{
			Type Owner = Target as Type ?? Target.GetType();

			for (; Owner != null; Owner = Owner.BaseType)
			{
				MethodInfo Info = Owner.GetMethod(Method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
				if (Info != null)
					return Info.Invoke(Target is Type ? null : Target, Args);
			}
			throw new MissingMethodException(Method);
		}

		private static void Write(string FileName, string Text)
		{
			if (Text == null)
				File.Delete(FileName);
			else
				File.WriteAllText(FileName, Text);
		}

		/// <summary>
		/// Closes the form and drops its exception handler, which the program leaves to the end
		/// of the process, so that the next form's handler reports alone.
		/// </summary>
		public void Dispose()
		{
			if (!this.Form.IsDisposed)
				this.Form.Close();
			this.Get<System.ComponentModel.Component>("ExceptionHandler").Dispose();
		}
	}
}

// Stand-in for Borland.Delphi, the runtime library of Delphi for .NET, which no package registry
// serves: only the members that this project's code calls.
using System;

namespace Borland.Delphi
{
	/// <summary>
	/// Names the Delphi unit that a class was compiled from.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TUnitNameAttribute : System.Attribute
	{
		public readonly string UnitName;

		public TUnitNameAttribute(string UnitName)
		{
			this.UnitName = UnitName;
		}
	}

	/// <summary>
	/// Delphi's TObject.Free for .NET objects: releases what a disposable object holds.
	/// </summary>
	public sealed class TObjectHelper
	{
		public static void Free(object Self)
		{
			System.IDisposable Disposable = Self as System.IDisposable;

			if (Disposable != null)
				Disposable.Dispose();
		}
	}
}

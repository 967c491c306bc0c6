using System;

namespace InstantReality.NET.Tests
{
	/// <summary>
	/// The scene files under tests/data, copied beside the tests.
	/// </summary>
	public static class TestData
	{
		public static string Path(string name)
		{
			return System.IO.Path.Combine(AppContext.BaseDirectory, "data", name);
		}
	}
}

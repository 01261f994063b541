using System;

namespace Agilent.TMFramework.ResultsManagement
{
	/// <summary>
	/// Helpers for results paths.
	/// </summary>
	public static class ResultsHelper
	{
		/// <summary> Returns path + "." + field, or field when the path is empty. </summary>
		public static string AppendFieldPath(string path, string field)
		{
			if (String.IsNullOrEmpty(path))
				return field;
			return path + "." + field;
		}
	}
}

using System;

namespace Agilent.TMFramework.ComponentModel.Exceptions
{
	/// <summary>
	/// Thrown where a run is aborted.
	/// </summary>
	public class AbortedException : Exception
	{
		/// <summary> Initializes a new instance of the <see cref="AbortedException"/> class. </summary>
		public AbortedException() : base("The run was aborted.") {}
	}
}

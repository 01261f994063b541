using System;

namespace Agilent.TMFramework.ComponentModel.Exceptions
{
	/// <summary>
	/// Thrown where a run is stopped.
	/// </summary>
	public class StoppedException : Exception
	{
		/// <summary> Initializes a new instance of the <see cref="StoppedException"/> class. </summary>
		public StoppedException() : base("The run was stopped.") {}
	}
}

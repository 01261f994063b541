using System;

namespace Agilent.TMFramework.ComponentModel.Exceptions
{
	/// <summary>
	/// Thrown when an object is used after it was disposed.
	/// </summary>
	public class ObjectDisposedException : Exception
	{
		/// <summary> Initializes a new instance with the given message. </summary>
		public ObjectDisposedException(string message) : base(message) {}
	}
}

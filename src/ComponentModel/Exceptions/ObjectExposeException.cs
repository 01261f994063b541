using System;

namespace Agilent.TMFramework.ComponentModel.Exceptions
{
	/// <summary>
	/// Thrown when an object is used after it was disposed.
	/// </summary>
	public class ObjectExposeException : Exception
	{
		/// <summary> Initializes a new instance with the given message. </summary>
		public ObjectExposeException(string message) : base(message) {}
	}
}

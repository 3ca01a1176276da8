using System;

namespace Symbol.Diagnostics.PersonalShopper
{
	/// <summary>
	/// Thrown by every public accessor once the Diagnostics object has been disposed.
	/// </summary>
	public class InvalidUsageException : Exception
	{
		public InvalidUsageException(string message) : base(message)
		{
		}
	}
}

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

	/// <summary>
	/// The library's messages.
	/// </summary>
	internal static class Resources
	{
		internal const string DISPOSED_OBJECT_ACCESS = "The Diagnostics object has been disposed and can no longer be used.";
	}
}

namespace Symbol.Diagnostics.PersonalShopper
{
	/// <summary>
	/// The library's messages.
	/// </summary>
	internal static class Resources
	{
		internal const string DISPOSED_OBJECT_ACCESS = "The Diagnostics object has been disposed and can no longer be used.";
	}
}

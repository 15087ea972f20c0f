namespace AcroPdfEventBridge
{
	/// <summary>
	/// Texts this build does not hold: each id stands as its marker "[id]".
	/// </summary>
	internal static class StringResources
	{
		internal static string Get(int id)
		{
			return "[" + id + "]";
		}
	}
}

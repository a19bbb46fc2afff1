// Stand-in for the game's Java Parse class. The Parse server is not rebuilt: the keys are kept.
namespace com.belsafen.tech.parse
{
	public static class Parse
	{
		public static string applicationId, clientKey;

		public static void initialize(string applicationId, string clientKey)
		{
			Parse.applicationId = applicationId;
			Parse.clientKey = clientKey;
		}
	}
}

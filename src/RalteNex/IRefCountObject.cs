namespace RalteNex
{
	/// <summary>
	/// An object that counts its users; AutoReleaseManager drops one use for it in its next Update.
	/// </summary>
	public interface IRefCountObject
	{
		void Release ();
	}
}

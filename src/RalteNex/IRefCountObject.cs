namespace RalteNex
{
	/// <summary>
	/// An object that counts its users; AutoReleaseManager drops one use for it a frame later.
	/// </summary>
	public interface IRefCountObject
	{
		void Release ();
	}
}

/// <summary>
/// A part whose opacity a PPOpacityController multiplies.
/// </summary>
public interface IPPOpacityControllable
{
	void ControllerOpacityChanged (float value);
}

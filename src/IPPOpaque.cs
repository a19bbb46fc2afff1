/// <summary>
/// A part with its own opacity, in the 0-1 range.
/// </summary>
public interface IPPOpaque
{
	float opacity { get; set; }
}

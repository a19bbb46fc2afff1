using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pushes its opacity to every registered part, at Register and on each change.
/// </summary>
[AddComponentMenu("PP Graphics/Opacity Controller")]
public class PPOpacityController : MonoBehaviour
{
	readonly List<IPPOpacityControllable> _parts = new List<IPPOpacityControllable>();
	float _opacity = 1f;

	/// Value must be in <c>0-1</c> range.
	public float opacity
	{
		get
		{
			return _opacity;
		}
		set
		{
			value = Mathf.Clamp01(value);
			if (_opacity == value)
				return;
			_opacity = value;
			for (int i = _parts.Count - 1; i >= 0; --i)
				_parts[i].ControllerOpacityChanged(value);
		}
	}

	public void Register (IPPOpacityControllable part)
	{
		if (!_parts.Contains(part))
			_parts.Add(part);
		part.ControllerOpacityChanged(_opacity);
	}

	public void Unregister (IPPOpacityControllable part)
	{
		_parts.Remove(part);
	}
}

using UnityEngine;

/// <summary>
/// Marks a field that names a sound under the streaming assets.
/// </summary>
public class PPSoundAliasAttribute : PropertyAttribute
{
}

/*
 * Recycles quads through one static stack: Acquire pops a released quad or makes a new one, then
 * resets its colours and geometry so a reused quad matches a fresh one.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out adjusted quads, reusing released ones.
/// </summary>
public static class PPQuadMeshFactory
{
	static readonly Stack<PPQuadMesh> _pool = new Stack<PPQuadMesh>();

	public static PPQuadMesh Acquire (Rect spriteArea, Vector2 scale, Vector2 offset, Rect uvArea, Object owner)
	{
		var quad = _pool.Count > 0 ? _pool.Pop() : new PPQuadMesh();
		quad.Mesh.name = owner.name;
		for (int i = quad.Colors.Length - 1; i >= 0; --i)
			quad.Colors[i] = PPQuadMesh.white;
		// Adjust sets no colours, so without this a reused quad would keep the colours a previous
		// owner gave its mesh.
		quad.Mesh.colors32 = quad.Colors;
		quad.Adjust(spriteArea, scale, offset, uvArea);
		return quad;
	}

	/// <summary>
	/// Null is ignored.
	/// </summary>
	public static void Release (PPQuadMesh quad)
	{
		if (quad != null)
			_pool.Push(quad);
	}
}

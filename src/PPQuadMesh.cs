using UnityEngine;

/// <summary>
/// A quad mesh with its UVs and colours kept for in-place edits. Vertices are top-left,
/// bottom-left, bottom-right, top-right.
/// </summary>
public class PPQuadMesh
{
	static readonly int[] triangles = { 1, 3, 2, 3, 1, 0 };
	internal static readonly Color32 white = new Color32(255, 255, 255, 255);

	public readonly Mesh Mesh = new Mesh();
	public readonly Vector2[] UVs = new Vector2[4];
	public readonly Color32[] Colors = { white, white, white, white };

	readonly Vector3[] _vertices = new Vector3[4];

	/// <summary>
	/// Each point is scaled, then offset; the UVs take the same order with yMax on top.
	/// </summary>
	public void Adjust (Rect spriteArea, Vector2 scale, Vector2 offset, Rect uvArea)
	{
		float left = spriteArea.xMin * scale.x + offset.x;
		float right = spriteArea.xMax * scale.x + offset.x;
		float bottom = spriteArea.yMin * scale.y + offset.y;
		float top = spriteArea.yMax * scale.y + offset.y;
		_vertices[0].Set(left, top, 0f);
		_vertices[1].Set(left, bottom, 0f);
		_vertices[2].Set(right, bottom, 0f);
		_vertices[3].Set(right, top, 0f);
		UVs[0].Set(uvArea.xMin, uvArea.yMax);
		UVs[1].Set(uvArea.xMin, uvArea.yMin);
		UVs[2].Set(uvArea.xMax, uvArea.yMin);
		UVs[3].Set(uvArea.xMax, uvArea.yMax);
		Mesh.vertices = _vertices;
		Mesh.uv = UVs;
		Mesh.triangles = triangles;
		Mesh.RecalculateBounds();
	}
}

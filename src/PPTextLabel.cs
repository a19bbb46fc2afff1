/*
 * Draws a string as a mesh of textured quads, one for each visible glyph of a bitmap font, on the
 * object's MeshFilter and MeshRenderer, and adds those components if they are missing. Text,
 * color, opacity, scale and offset read from the public start fields until they are first set.
 * Start copies the start values into the private fields. From then on, each setter rebuilds the
 * mesh, except opacity, which only rewrites vertex alpha. The opacity shown on screen combines the
 * label's own opacity with the value pushed by a registered opacity controller. The mesh has one
 * submesh for each font texture page in use, and each is drawn with that page's material.
 */
using System;
using Cyotek.Drawing.BitmapFont;
using UnityEngine;

[AddComponentMenu("PP Graphics/Bitmap Text Label")]
[ExecuteInEditMode]
public class PPTextLabel : MonoBehaviour, IPPOpacityControllable, IPPOpaque
{
  public PPBitmapFont font;
  public TextAlignment alignment = TextAlignment.Center;
  public string startText;
  public Color startColor = Color.white;
  public float startOpacity = 1f;
  public Vector2 startScale = Vector2.one;
  public Vector2 startOffset = Vector2.zero;
  public PPOpacityController opacityController;
  public bool isLocalized;
  /// <summary>
  /// An empty array assigned to sharedMaterials to drop all materials without allocating a new
  /// array each time.
  /// </summary>
  private static readonly Material[] zeroMaterial = new Material[0];
  private string _text;
  private Color _color;
  private float _opacity;
  private Vector2 _scale;
  private Vector2 _offset;
  /// <summary>
  /// Each *Changed flag says the matching private field holds the live value; while a flag is
  /// false, the getter falls back to the start field. Start sets all of them.
  /// </summary>
  private bool _textChanged;
  private bool _colorChanged;
  private bool _opacityChanged;
  private bool _scaleChanged;
  private bool _offsetChanged;
  /// <summary>
  /// The last opacity received from the controller. It defaults to 1, so a label with no controller
  /// shows only its own opacity.
  /// </summary>
  private float _parentOpacity = 1f;
  /// <summary>
  /// The combined opacity, cached because RebuildText bakes it into vertex alpha.
  /// </summary>
  private float _effectiveOpacity = 1f;
  private bool _started;
  private MeshFilter _filter;
  private MeshRenderer _renderer;
  /// <summary>
  /// A mesh created by this component. It is destroyed here when the text becomes empty or the
  /// component is destroyed.
  /// </summary>
  private Mesh _mesh;

  void IPPOpacityControllable.ControllerOpacityChanged(float value)
  {
    // The value is stored even before Start, so the first RecalculateOpacity in Start uses it. The
    // call itself is skipped until then because _renderer has not been fetched yet.
    this._parentOpacity = value;
    if (!this._started)
      return;
    this.RecalculateOpacity();
  }

  public string text
  {
    get
    {
      string str;
      if (this._textChanged)
      {
        str = this._text;
      }
      else
      {
        // Until the text is set, a localized label looks up startText as a message key on every
        // read; a null result reads as empty.
        str = this.isLocalized ? RalteNex.Localization.GetMessage(this.startText) : this.startText;
        if (str == null)
          str = string.Empty;
      }
      return str;
    }
    set
    {
      // Null is stored as empty, so the comparison below and RebuildText see a single empty value.
      if (value == null)
        value = string.Empty;
      // This compares against the stored field, not the getter, so before the first set even a
      // value equal to startText marks the text as changed.
      if (this._text == value)
        return;
      this._textChanged = true;
      this._text = value;
      if (!this._started)
        return;
      this.RebuildText();
    }
  }

  public Color color
  {
    get
    {
      return this._colorChanged ? this._color : this.startColor;
    }
    set
    {
      // This compares through the getter, so assigning a value equal to startColor before any set
      // does nothing and leaves the start field in charge.
      if (this.color == value)
        return;
      this._colorChanged = true;
      this._color = value;
      if (!this._started)
        return;
      this.RebuildText();
    }
  }

  public float opacity
  {
    get
    {
      return this._opacityChanged ? this._opacity : this.startOpacity;
    }
    set
    {
      // No clamping happens here; the byte alpha is clamped when it is computed from the opacity.
      if (this.opacity == value)
        return;
      this._opacityChanged = true;
      this._opacity = value;
      if (!this._started)
        return;
      // Opacity only changes alpha, so the quads are not rebuilt.
      this.RecalculateOpacity();
    }
  }

  public Vector2 scale
  {
    get
    {
      return this._scaleChanged ? this._scale : this.startScale;
    }
    set
    {
      if (this.scale == value)
        return;
      this._scaleChanged = true;
      this._scale = value;
      if (!this._started)
        return;
      this.RebuildText();
    }
  }

  public Vector2 offset
  {
    get
    {
      return this._offsetChanged ? this._offset : this.startOffset;
    }
    set
    {
      if (this.offset == value)
        return;
      this._offsetChanged = true;
      this._offset = value;
      if (!this._started)
        return;
      this.RebuildText();
    }
  }

  private void Start()
  {
    // This guard makes controller registration and component setup happen only once.
    if (this._started)
      return;
    if (!this._textChanged)
    {
      this._textChanged = true;
      // The localized string is fixed at this point. After Start the getter returns _text, so a
      // later locale change only shows if text is set again.
      this._text = this.isLocalized ? RalteNex.Localization.GetMessage(this.startText) : this.startText;
    }
    if (!this._colorChanged)
    {
      this._colorChanged = true;
      this._color = this.startColor;
    }
    if (!this._opacityChanged)
    {
      this._opacityChanged = true;
      this._opacity = this.startOpacity;
    }
    if (this.opacityController != null)
      this.opacityController.Register(this);
    if (!this._scaleChanged)
    {
      this._scaleChanged = true;
      this._scale = this.startScale;
    }
    if (!this._offsetChanged)
    {
      this._offsetChanged = true;
      this._offset = this.startOffset;
    }
    // Existing mesh components are reused, or new ones are added, so the label works on a bare
    // GameObject.
    this._filter = this.GetComponent<MeshFilter>();
    if (!this._filter)
      this._filter = this.gameObject.AddComponent<MeshFilter>();
    this._renderer = this.GetComponent<MeshRenderer>();
    if (!this._renderer)
      this._renderer = this.gameObject.AddComponent<MeshRenderer>();
    this._renderer.castShadows = false;
    this._renderer.receiveShadows = false;
    // Opacity is computed first because RebuildText bakes _effectiveOpacity into the vertex
    // colors. On the first Start _mesh is still null, so this call only toggles the renderer.
    this.RecalculateOpacity();
    this.RebuildText();
    // This is set only after the first build. Until then, setters store values without touching
    // the renderer.
    this._started = true;
  }

  private void OnDestroy()
  {
    if (this.opacityController != null)
      this.opacityController.Unregister(this);
    if (!this._mesh)
      return;
    // The mesh is flagged HideAndDontSave, so it must be destroyed by hand. DestroyImmediate also
    // works in edit mode, where this component runs too.
    UnityEngine.Object.DestroyImmediate(this._mesh);
    this._mesh = null;
  }

  private void RecalculateOpacity()
  {
    // At zero effective opacity the renderer is switched off and the vertex colors are left as
    // they were.
    this._effectiveOpacity = PPUtilities.Mul01(this._parentOpacity, this._opacity);
    if (this._effectiveOpacity == 0f)
    {
      this._renderer.enabled = false;
    }
    else
    {
      this._renderer.enabled = true;
      if (this._mesh == null)
        return;
      Color32[] colors32 = this._mesh.colors32;
      // Alpha is floor(256 × opacity) clamped to 0–255. For example, 1.0 gives 256, which clamps
      // to 255; 0.5 gives 128; and 0.25 gives 64. The color channels keep their values.
      for (int index = colors32.Length - 1; index >= 0; --index)
        colors32[index].a = (byte) Mathf.Clamp(Mathf.FloorToInt(256f * this._effectiveOpacity), 0, byte.MaxValue);
      this._mesh.colors32 = colors32;
    }
  }

  /// <summary>
  /// Rebuilds the mesh in two passes over the text. The first pass counts quads per texture page to
  /// size the arrays. The second lays out quads left to right from x = 0 and fills a triangle list
  /// for each page. The quads are then shifted for alignment, and the mesh, vertex colors and
  /// materials are assigned. Start must have fetched _filter and _renderer first.
  /// </summary>
  private void RebuildText()
  {
    string text = this.text;
    // With no font or no text, the mesh and materials are removed and the owned mesh is destroyed.
    if (!this.font || string.IsNullOrEmpty(text))
    {
      this._filter.sharedMesh = null;
      this._renderer.sharedMaterials = PPTextLabel.zeroMaterial;
      this._renderer.sharedMaterial = null;
      if (this._mesh)
        UnityEngine.Object.DestroyImmediate(this._mesh);
      this._mesh = null;
    }
    else
    {
      BitmapFont fontData = this.font.GetFontData();
      int[] pageCounts = new int[fontData.Pages.Length];
      Vector2 offset = this.offset;
      for (int index = 0; index < text.Length; ++index)
      {
        char key = text[index];
        Character character;
        // Only characters the font contains that are not whitespace get a quad. This test must
        // match the one in the layout loop, or the arrays are sized wrong.
        if (fontData.Characters.TryGetValue(key, out character) && !char.IsWhiteSpace(key))
          ++pageCounts[character.TexturePage];
      }
      int glyphCount = 0;
      for (int index = 0; index < pageCounts.Length; ++index)
        glyphCount += pageCounts[index];
      // This case covers text made only of whitespace or of characters the font does not contain.
      if (glyphCount == 0)
      {
        if (this._mesh != null)
        {
          this._filter.sharedMesh = null;
          this._renderer.sharedMaterial = null;
          this._renderer.sharedMaterials = PPTextLabel.zeroMaterial;
          UnityEngine.Object.DestroyImmediate(this._mesh);
          this._mesh = null;
        }
      }
      else
      {
        // Each glyph needs four vertices and six triangle indices. For example, "Hi!" on one page
        // gives 12 vertices and 18 indices.
        Vector3[] vertices = new Vector3[4 * glyphCount];
        Vector2[] uvs = new Vector2[4 * glyphCount];
        // The array is indexed by page. Entries stay null for pages with no glyph, which is how
        // the later loops skip them.
        int[][] triangles = new int[fontData.Pages.Length][];
        int pageCount = 0;
        for (int index = 0; index < fontData.Pages.Length; ++index)
        {
          if (pageCounts[index] != 0)
          {
            triangles[index] = new int[6 * pageCounts[index]];
            // From here on, pageCounts is reused as the write cursor into each page's triangle
            // list.
            pageCounts[index] = 0;
            ++pageCount;
          }
        }
        float x = 0.0f;
        float y = 0.0f;
        int vi = 0;
        // These are passed to AppendSprite in swapped order, so xMin ends up holding the largest
        // quad x and xMax the smallest.
        float xMin = float.MinValue;
        float xMax = float.MaxValue;
        for (int charIndex = 0; charIndex < text.Length; ++charIndex)
        {
          char key = text[charIndex];
          Character c;
          // A character the font does not contain adds neither a quad nor any advance.
          if (fontData.Characters.TryGetValue(key, out c))
          {
            if (charIndex > 0)
              x += fontData.GetKerning(text[charIndex - 1], key) * this._scale.x;
            if (!char.IsWhiteSpace(key))
            {
              int[] pageTriangles = triangles[c.TexturePage];
              int ti = pageCounts[c.TexturePage];
              // Quad positions include the offset; the cursor x itself does not.
              this.AppendSprite(x + offset.x, y + offset.y, c, fontData, vertices, uvs, pageTriangles, ref vi, ref ti, ref xMax, ref xMin);
              pageCounts[c.TexturePage] = ti;
            }
            // Whitespace still advances the cursor, so spaces take up width.
            x += c.XAdvance * this._scale.x;
          }
        }
        // The limits keep their starting value when no quad was added. Otherwise every vertex is
        // shifted only along x, by the amount the alignment picks. The limits already hold
        // offset.x, so it is put back after the shift and moves the aligned text.
        if (xMin != float.MinValue)
        {
          float shift = 0.0f;
          switch (this.alignment)
          {
            // Because of the swap noted above, Left moves the leftmost quad edge to offset.x,
            // Right moves the rightmost edge there, and Center moves the midpoint there. For
            // example, with offset.x = 0 and quads spanning 2 to 30, Left gives 0 to 28, Right
            // gives −28 to 0, and Center gives −14 to 14.
            case TextAlignment.Left:
              shift = xMax;
              break;
            case TextAlignment.Right:
              shift = xMin;
              break;
            case TextAlignment.Center:
              shift = 0.5f * (xMin + xMax);
              break;
          }
          for (int index = 0; index < vi; ++index)
            vertices[index].x -= shift - offset.x;
        }
        if (this._mesh == null)
        {
          this._mesh = new Mesh();
          this._mesh.hideFlags = HideFlags.HideAndDontSave;
        }
        else
          this._mesh.Clear();
        this._mesh.vertices = vertices;
        this._mesh.uv = uvs;
        Color32[] colors = new Color32[vertices.Length];
        Vector3[] normals = new Vector3[vertices.Length];
        // Every vertex gets the same color, with alpha baked from the current effective opacity by
        // the same formula RecalculateOpacity uses.
        Color32 color32 = this._color;
        color32.a = (byte) Mathf.Clamp(Mathf.FloorToInt(256f * this._effectiveOpacity), 0, byte.MaxValue);
        for (int index = vertices.Length - 1; index >= 0; --index)
        {
          colors[index] = color32;
          normals[index] = Vector3.forward;
        }
        this._mesh.colors32 = colors;
        this._mesh.normals = normals;
        // Submeshes are numbered without gaps in page order, skipping unused pages.
        this._mesh.subMeshCount = pageCount;
        int submesh = 0;
        for (int index = 0; index < triangles.Length; ++index)
        {
          if (triangles[index] != null)
          {
            this._mesh.SetTriangles(triangles[index], submesh);
            ++submesh;
          }
        }
        this._mesh.RecalculateBounds();
        this._filter.sharedMesh = this._mesh;
        // With a single page, the material array is emptied first and then that page's material is
        // set as sharedMaterial.
        if (pageCount == 1)
        {
          this._renderer.sharedMaterials = PPTextLabel.zeroMaterial;
          for (int index = 0; index < triangles.Length; ++index)
          {
            if (triangles[index] != null)
            {
              this._renderer.sharedMaterial = this.font.GetPageMaterial(index);
              break;
            }
          }
        }
        else
        {
          this._renderer.sharedMaterial = null;
          // Materials line up with the submeshes because they follow the same page order and skip
          // the same null triangle lists.
          Material[] materialArray = new Material[pageCount];
          submesh = 0;
          for (int index = 0; index < triangles.Length; ++index)
          {
            if (triangles[index] != null)
            {
              materialArray[submesh] = this.font.GetPageMaterial(index);
              ++submesh;
            }
          }
          this._renderer.sharedMaterials = materialArray;
        }
      }
    }
  }

  /// <summary>
  /// Writes one glyph quad at vertex index vi and triangle index ti, then advances the two cursors
  /// by 4 and 6. x is the pen position and y is the top of the line.
  /// </summary>
  private void AppendSprite(
    float x,
    float y,
    Character c,
    BitmapFont f,
    Vector3[] vertices,
    Vector2[] uvs,
    int[] triangles,
    ref int vi,
    ref int ti,
    ref float xMin,
    ref float xMax)
  {
    x += c.Offset.X * this._scale.x;
    // Glyph Y offsets run downward from the line top, so the quad's bottom edge is at y −
    // (Offset.Y + Height), scaled. For example, with scale 1, Offset.Y 3 and Height 20, the bottom
    // is at y − 23 and the top at y − 3.
    y -= (c.Offset.Y + c.Height) * this._scale.y;
    vertices[vi].Set(x, y, 0.0f);
    vertices[vi + 1].Set(x + c.Width * this._scale.x, y, 0.0f);
    vertices[vi + 2].Set(x + c.Width * this._scale.x, y + c.Height * this._scale.y, 0.0f);
    vertices[vi + 3].Set(x, y + c.Height * this._scale.y, 0.0f);
    // Only the bottom two corners are checked, because the top corners share their x values.
    if (vertices[vi].x > xMax)
      xMax = vertices[vi].x;
    if (vertices[vi].x < xMin)
      xMin = vertices[vi].x;
    if (vertices[vi + 1].x > xMax)
      xMax = vertices[vi + 1].x;
    if (vertices[vi + 1].x < xMin)
      xMin = vertices[vi + 1].x;
    float u = (float) c.Bounds.X / f.TextureSize.Width;
    // Bitmap rows count from the top of the texture while UV v counts from the bottom, so v is
    // flipped. For example, a 256-pixel-high texture with Bounds.Y 10 and Height 20 gives v = 1 −
    // 30/256 at the bottom and 1 − 10/256 at the top.
    float v = 1f - (float) (c.Bounds.Y + c.Bounds.Height) / f.TextureSize.Height;
    float uWidth = (float) c.Bounds.Width / f.TextureSize.Width;
    float vHeight = (float) c.Bounds.Height / f.TextureSize.Height;
    uvs[vi].Set(u, v);
    uvs[vi + 1].Set(u + uWidth, v);
    uvs[vi + 2].Set(u + uWidth, v + vHeight);
    uvs[vi + 3].Set(u, v + vHeight);
    // The corners are bottom-left, bottom-right, top-right and top-left. The triangles (0,2,1) and
    // (2,0,3) wind clockwise when viewed looking along +z, which Unity draws as the front face.
    triangles[ti] = vi;
    triangles[ti + 1] = vi + 2;
    triangles[ti + 2] = vi + 1;
    triangles[ti + 3] = vi + 2;
    triangles[ti + 4] = vi;
    triangles[ti + 5] = vi + 3;
    vi += 4;
    ti += 6;
  }
}

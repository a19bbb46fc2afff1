/*
 * Fades a Unity TextMesh by writing opacity into its color alpha. Optionally it also writes
 * opacity into the alpha digits of every <color=#...> tag in rich text, so tagged runs fade too.
 * In play mode, Start chooses the font and material once. On retina displays it can switch to a
 * double-size font. For fonts whose names end in '+', it loads a size-specific font from
 * Resources. When baseMaterial is set, it swaps in a copy of that material carrying the font's
 * texture. Loaded fonts and material copies live in a static cache shared by all instances; each
 * copy is reference-counted and destroyed when its last user is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[RequireComponent(typeof(TextMesh), typeof(MeshRenderer))]
[AddComponentMenu("PP Graphics/Text Mesh")]
public class PPTextMesh : MonoBehaviour, IPPOpacityControllable, IPPOpaque
{
  public Font doubleSizeFont;
  public Material doubleSizeFontMaterial;
  public Material baseMaterial;
  public PPOpacityController opacityController;
  /// <summary>
  /// When set, text goes through AssignRichOpacityText, and opacity changes rewrite the tags' alpha
  /// digits.
  /// </summary>
  public bool richTextOpacity;
  public bool isLocalized;
  private TextMesh _textMesh;
  private bool _textMeshLoaded;
  private Renderer _renderer;
  public float startOpacity = 1f;
  /// <summary>
  /// The live opacity, clamped to 0–1. It is read through the property, which falls back to
  /// startOpacity before Start if it was never set.
  /// </summary>
  private float _opacity = 1f;
  private bool _started;
  private bool _opacityChanged;
  /// <summary>
  /// Shared by every instance. Keys are either a font name plus a size, for loaded variants, or a
  /// font's name, for material copies. Failed loads are cached too, so they are not retried.
  /// </summary>
  private static Dictionary<string, FontData> _fontCache = new Dictionary<string, FontData>();
  private float _parentOpacity = 1f;
  private float _effectiveOpacity = 1f;
  /// <summary>
  /// Holds the text with every recognized color tag widened to eight hex digits; its alpha digits
  /// are rewritten in place.
  /// </summary>
  private StringBuilder _alphaTextBuilder;
  /// <summary>
  /// The text as last passed in, before widening. In rich mode the text getter returns this.
  /// </summary>
  private string _alphaText;
  private List<AlphaPosition> _alphaPositions;
  /// <summary>
  /// The material copy this instance holds a reference on; the reference is released in OnDestroy.
  /// </summary>
  private MaterialData _specialMaterialData;

  void IPPOpacityControllable.ControllerOpacityChanged(float value)
  {
    this._parentOpacity = value;
    if (!this._started)
      return;
    // Passing false means the text is reassigned only if some tag's alpha digits change.
    this.RecalculateOpacity(false);
  }

  public float opacity
  {
    get
    {
      // Before Start, an opacity that was never set reports the clamped start value, because
      // _opacity still holds its default of 1 at that point.
      return !this._started && !this._opacityChanged ? Mathf.Clamp01(this.startOpacity) : this._opacity;
    }
    set
    {
      // The value is marked changed even when it is unchanged, so Start keeps it instead of
      // applying startOpacity.
      this._opacityChanged = true;
      value = Mathf.Clamp01(value);
      if (value == this._opacity)
        return;
      this._opacity = value;
      if (!this._started)
        return;
      this.RecalculateOpacity(false);
    }
  }

  public Color color
  {
    get
    {
      if (this.textMesh == null)
        return Color.clear;
      Color color = this.textMesh.color;
      // Alpha carries the opacity, so the color is reported as opaque and the setter keeps the
      // current alpha.
      color.a = 1f;
      return color;
    }
    set
    {
      if (this.textMesh == null)
        return;
      value.a = this.textMesh.color.a;
      this.textMesh.color = value;
    }
  }

  public string text
  {
    get
    {
      // In rich mode this returns the text as it was given, not the widened copy written to the
      // TextMesh.
      return this.textMesh != null ? (this.richTextOpacity ? this._alphaText : this.textMesh.text) : null;
    }
    set
    {
      if (this.textMesh == null)
        return;
      if (this.richTextOpacity)
      {
        // False means the text is unchanged, or has no color tags and was already written
        // directly. Otherwise a started label is forced to write the widened text.
        if (!this.AssignRichOpacityText(value) || !this._started)
          return;
        this.RecalculateOpacity(true);
      }
      else
        this.textMesh.text = value;
    }
  }

  public TextMesh textMesh
  {
    get
    {
      // The first access also localizes the TextMesh's own text, using it as the message key, and
      // parses it in rich mode. Later reads return the cached component.
      if (!this._textMeshLoaded)
      {
        this._textMeshLoaded = true;
        this._textMesh = this.GetComponent<TextMesh>();
        if (this._textMesh != null)
        {
          if (this.richTextOpacity)
            this.AssignRichOpacityText(this.isLocalized ? RalteNex.Localization.GetMessage(this._textMesh.text) : this._textMesh.text);
          else if (this.isLocalized)
            this._textMesh.text = RalteNex.Localization.GetMessage(this._textMesh.text);
        }
      }
      return this._textMesh;
    }
  }

  public void Initialize()
  {
    // Lets callers finish setup before Unity calls Start; the _started guard then makes Unity's
    // later call do nothing.
    this.Start();
  }

  private void Awake()
  {
    if (this.textMesh != null)
    {
      Color color = this.textMesh.color;
      // The text stays hidden until Start computes the real opacity, so it does not flash at full
      // alpha.
      color.a = 0.0f;
      this.textMesh.color = color;
    }
    else
      this._textMeshLoaded = false;
  }

  private void Start()
  {
    if (this._started || !Application.isPlaying)
      return;
    if (!this._opacityChanged)
      this._opacity = Mathf.Clamp01(this.startOpacity);
    if (this.opacityController != null)
      this.opacityController.Register(this);
    this._renderer = this.renderer;
    Font font = this.textMesh.font;
    int fontSize = this.textMesh.fontSize;
    Material material = this._renderer.sharedMaterial;
    if (AutoSingletonBehaviour<PPGraphicsCore>.current.isRetina)
    {
      if (this.doubleSizeFont != null)
      {
        font = this.doubleSizeFont;
        material = font.material;
      }
      // A size of zero means the font's own size, so only an explicit size is doubled. The
      // character size is halved so the text keeps the same size in the world.
      if (fontSize > 0)
        fontSize *= 2;
      this.textMesh.characterSize *= 0.5f;
      if (this.doubleSizeFontMaterial != null)
        material = this.doubleSizeFontMaterial;
    }
    if (fontSize > 0)
    {
      // The variant name comes from the TextMesh's current font, not from the double-size font
      // chosen above. For example, a font "Title+" at size 12 on retina is doubled to 24 and
      // looked up as "Fonts/Title+24".
      string name = this.textMesh.font.name;
      if (name.EndsWith("+"))
      {
        string key = name + fontSize.ToString();
        FontData fontData;
        if (!PPTextMesh._fontCache.TryGetValue(key, out fontData))
        {
          // The entry is cached even when the load fails, so a missing variant is loaded only once
          // but logs a warning on every Start.
          PPTextMesh._fontCache[key] = fontData = new FontData()
          {
            font = (Font) Resources.Load("Fonts/" + key)
          };
          if (fontData.font != null)
            AutoSingletonBehaviour<PPGraphicsCore>.current.CorrectMaterialTextureOffset(fontData.font.material, "_MainTex");
        }
        if (fontData.font != null)
        {
          // A fontSize of 0 makes the TextMesh use the loaded font's own size, and the style is
          // reset to Normal.
          fontSize = 0;
          font = fontData.font;
          material = fontData.font.material;
          this.textMesh.fontStyle = FontStyle.Normal;
        }
        else
          Debug.LogWarning(this.name + ": font " + key + " is missing!");
      }
    }
    // A copy of baseMaterial replaces the material only when the font's own material would be
    // drawn. An explicit material, such as doubleSizeFontMaterial, is left alone.
    if (this.baseMaterial && material == font.material)
    {
      FontData fontData;
      if (!PPTextMesh._fontCache.TryGetValue(font.name, out fontData))
        PPTextMesh._fontCache[font.name] = fontData = new FontData()
        {
          font = font,
          customMaterials = new Dictionary<int, MaterialData>(1)
        };
      int instanceId = this.baseMaterial.GetInstanceID();
      MaterialData materialData = null;
      // FontData is a struct, so an entry made by the variant loader without a dictionary is given
      // one here and written back into the cache; otherwise the new dictionary would be lost.
      if (fontData.customMaterials == null)
      {
        fontData.customMaterials = new Dictionary<int, MaterialData>(1);
        PPTextMesh._fontCache[font.name] = fontData;
      }
      if (!fontData.customMaterials.TryGetValue(instanceId, out materialData))
        fontData.customMaterials[instanceId] = materialData = new MaterialData();
      // This is also true after OnDestroy has destroyed the copy because its count fell to zero,
      // so the next user makes a fresh copy.
      if (materialData.material == null)
      {
        materialData.material = new Material(this.baseMaterial);
        materialData.material.mainTexture = fontData.font.material.mainTexture;
        materialData.material.mainTextureOffset = fontData.font.material.mainTextureOffset;
        materialData.material.mainTextureScale = fontData.font.material.mainTextureScale;
      }
      // MaterialData is a class, so this count is shared through the cache by every instance using
      // the same font and base material.
      ++materialData.refCount;
      this._specialMaterialData = materialData;
      material = materialData.material;
    }
    if (this.textMesh.fontSize != fontSize)
      this.textMesh.fontSize = fontSize;
    if (this._renderer.sharedMaterial != material)
      this._renderer.sharedMaterial = material;
    if (this.textMesh.font != font)
      this.textMesh.font = font;
    // Forced, so rich text built before Start reaches the mesh even where no alpha digit changes.
    this.RecalculateOpacity(true);
    this._started = true;
  }

  private void OnDestroy()
  {
    if (this._specialMaterialData != null)
    {
      --this._specialMaterialData.refCount;
      // The last user destroys the copy and clears the slot, while the entry stays in the cache
      // for reuse.
      if (this._specialMaterialData.refCount <= 0 && this._specialMaterialData.material)
      {
        UnityEngine.Object.DestroyImmediate(this._specialMaterialData.material);
        this._specialMaterialData.material = null;
      }
    }
    if (this.opacityController == null)
      return;
    this.opacityController.Unregister(this);
  }

  /// <summary>
  /// Parses rich text for opacity. It returns true only when the text has changed and contains at
  /// least one '&lt;color=#' tag. In that case the widened text sits in _alphaTextBuilder and
  /// _alphaPositions points at each tag's alpha digits, but nothing is written to the TextMesh yet.
  /// Text with no tag goes straight to the TextMesh.
  /// </summary>
  private bool AssignRichOpacityText(string value)
  {
    if (this._alphaText == value)
      return false;
    this._alphaText = value;
    int tagCount = 0;
    if (value != null)
    {
      // Counts every tag opening, including ones skipped below, only to size the buffers.
      for (int startIndex = value.IndexOf("<color=#", 0); startIndex >= 0; startIndex = value.IndexOf("<color=#", startIndex + "<color=#".Length))
        ++tagCount;
    }
    if (this._alphaTextBuilder != null)
      this._alphaTextBuilder.Length = 0;
    if (this._alphaPositions != null)
      this._alphaPositions.Clear();
    if (tagCount == 0)
    {
      this._textMesh.text = value;
      return false;
    }
    // Widening adds at most five characters per tag, since 'abc>' becomes 'aabbccff>'.
    int capacity = value.Length + tagCount * 5;
    if (this._alphaTextBuilder == null)
      this._alphaTextBuilder = new StringBuilder(capacity);
    else if (this._alphaTextBuilder.Capacity < capacity)
      this._alphaTextBuilder.Capacity = capacity;
    if (this._alphaPositions == null)
      this._alphaPositions = new List<AlphaPosition>(tagCount);
    else if (this._alphaPositions.Capacity < tagCount)
      this._alphaPositions.Capacity = tagCount;
    int position = 0;
    while (position < value.Length)
    {
      int tagStart = value.IndexOf("<color=#", position);
      // A missing or unclosed tag ends the scan, and the rest of the text is copied after the
      // loop.
      if (tagStart < 0)
        break;
      int start = tagStart + "<color=#".Length;
      int tagEnd = value.IndexOf('>', start);
      if (tagEnd < 0)
        break;
      int hexLength = tagEnd - start;
      // With three digits, each digit is doubled and an opaque alpha is added: '#f80' becomes
      // '#ff8800ff'.
      if (hexLength == 3)
      {
        this._alphaTextBuilder.Append(value, position, start - position);
        this._alphaTextBuilder.Append(value[start]);
        this._alphaTextBuilder.Append(value[start]);
        this._alphaTextBuilder.Append(value[start + 1]);
        this._alphaTextBuilder.Append(value[start + 1]);
        this._alphaTextBuilder.Append(value[start + 2]);
        this._alphaTextBuilder.Append(value[start + 2]);
        this._alphaTextBuilder.Append("ff>");
      }
      else if (hexLength == 4)
      {
        this._alphaTextBuilder.Append(value, position, start - position);
        this._alphaTextBuilder.Append(value[start]);
        this._alphaTextBuilder.Append(value[start]);
        this._alphaTextBuilder.Append(value[start + 1]);
        this._alphaTextBuilder.Append(value[start + 1]);
        this._alphaTextBuilder.Append(value[start + 2]);
        this._alphaTextBuilder.Append(value[start + 2]);
        this._alphaTextBuilder.Append(value[start + 3]);
        this._alphaTextBuilder.Append(value[start + 3]);
        this._alphaTextBuilder.Append('>');
      }
      else if (hexLength == 6)
      {
        this._alphaTextBuilder.Append(value, position, tagEnd - position);
        this._alphaTextBuilder.Append("ff>");
      }
      else if (hexLength == 8)
        this._alphaTextBuilder.Append(value, position, tagEnd + 1 - position);
      else
      {
        this._alphaTextBuilder.Append(value, position, tagEnd + 1 - position);
        position = tagEnd + 1;
        continue;
      }
      // After each widened tag the builder ends with two alpha digits and '>', so the first alpha
      // digit is three characters back. For example, alpha 'cc' reads as 12 × 16 + 12 = 204 and is
      // stored as 204/255 = 0.8.
      int alphaIndex = this._alphaTextBuilder.Length - 3;
      int alpha = PPTextMesh.CharToNum(this._alphaTextBuilder[alphaIndex]) * 16 + PPTextMesh.CharToNum(this._alphaTextBuilder[alphaIndex + 1]);
      this._alphaPositions.Add(new AlphaPosition()
      {
        index = alphaIndex,
        originalAlpha = alpha == 0 ? 0.0f : (alpha == byte.MaxValue ? 1f : (float) alpha / byte.MaxValue)
      });
      position = tagEnd + 1;
    }
    if (position < value.Length)
      this._alphaTextBuilder.Append(value, position, value.Length - position);
    return true;
  }

  /// <summary>
  /// Reads one hex digit of either case. Characters below '0' read as 0, and characters above 'f'
  /// read as 15.
  /// </summary>
  private static int CharToNum(char c)
  {
    if (c < '0')
      return 0;
    if (c <= '9')
      return c - '0';
    // Characters between '9' and 'a' other than 'A'–'F' read as 10.
    if (c < 'a')
      return c >= 'A' && c <= 'F' ? c - 'A' + 10 : 10;
    return c <= 'f' ? c - 'a' + 10 : 15;
  }

  /// <summary>
  /// Writes one lowercase hex digit; values below 0 give '0' and values above 15 give 'f'.
  /// </summary>
  private static char NumToChar(int num)
  {
    if (num < 0)
      return '0';
    if (num < 10)
      return (char) ('0' + num);
    return num < 16 ? (char) ('a' + num - 10) : 'f';
  }

  /// <summary>
  /// Sets the TextMesh color alpha to the effective opacity and turns the renderer off at zero. In
  /// rich mode it also rewrites each tracked tag's alpha digits from that opacity and the tag's
  /// original alpha.
  /// </summary>
  private void RecalculateOpacity(bool forceText)
  {
    this._effectiveOpacity = PPUtilities.Mul01(this._parentOpacity, this.opacity);
    // _renderer is assigned in Start, so before then only the color changes.
    if (this._renderer != null)
      this._renderer.enabled = this._effectiveOpacity != 0f;
    Color color = this.textMesh.color;
    color.a = this._effectiveOpacity;
    this.textMesh.color = color;
    if (!this.richTextOpacity || this._alphaPositions == null || this._alphaPositions.Count <= 0)
      return;
    bool changed = false;
    for (int positionIndex = 0; positionIndex < this._alphaPositions.Count; ++positionIndex)
    {
      AlphaPosition alphaPosition = this._alphaPositions[positionIndex];
      float t = PPUtilities.Mul01(this._effectiveOpacity, alphaPosition.originalAlpha);
      int alpha = PPUtilities.LerpIntStrict(0, byte.MaxValue, t);
      int highIndex = alphaPosition.index;
      // For example, an alpha of 200 gives high 12, which writes 'c', and low 8, which writes '8',
      // so the tag's alpha becomes 'c8'.
      int high = alpha / 16;
      char highChar = PPTextMesh.NumToChar(high);
      if (this._alphaTextBuilder[highIndex] != highChar)
      {
        this._alphaTextBuilder[highIndex] = highChar;
        changed = true;
      }
      int lowIndex = alphaPosition.index + 1;
      int low = alpha % 16;
      char lowChar = PPTextMesh.NumToChar(low);
      if (this._alphaTextBuilder[lowIndex] != lowChar)
      {
        this._alphaTextBuilder[lowIndex] = lowChar;
        changed = true;
      }
    }
    // The text is reassigned only when a digit changed, so an opacity change that alters no digit
    // builds no new string. forceText covers text that was rebuilt but not yet written.
    if (!changed && !forceText)
      return;
    this.textMesh.text = this._alphaTextBuilder.ToString();
  }

  /// <summary>
  /// index is the position of the first alpha digit in _alphaTextBuilder; originalAlpha is the
  /// tag's own alpha as a value from 0 to 1.
  /// </summary>
  private struct AlphaPosition
  {
    public float originalAlpha;
    public int index;
  }

  /// <summary>
  /// A struct, so changes to a looked-up copy must be stored back into _fontCache.
  /// </summary>
  private struct FontData
  {
    public Font font;
    public Dictionary<int, MaterialData> customMaterials;
  }

  /// <summary>
  /// Held by reference from the cache and from each user's _specialMaterialData.
  /// </summary>
  private class MaterialData
  {
    public Material material;
    public int refCount;
  }
}

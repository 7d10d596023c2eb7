/*
 * Builds a mesh with one textured quad per glyph from a Unity Font, splitting the string into
 * lines with optional word wrapping, right-to-left shaping, anchoring and per-line alignment.
 * Setting text calls RebuildMesh, which measures symbols into line_t lists and then writes
 * vertices, UVs, colors and triangles; the color setter later rewrites only that mesh's vertex
 * colors. Awake subscribes to Font.textureRebuilt so glyph UVs are rebuilt when the atlas changes,
 * and runs a one-time localization lookup that may replace the text. Layout works in font units
 * and is scaled by 0.01 into local space.
 */
using System.Collections.Generic;
using ArabicSupport;
using UnityEngine;

using Object = UnityEngine.Object;

[ExecuteInEditMode, RequireComponent(typeof(MeshFilter))][RequireComponent(typeof(MeshRenderer))]
public class GSUIText : MonoBehaviour
{
	/// <summary>
	/// The fraction of the text box that sits on the object's origin; (0.5, 0.5) centers it, and x
	/// is mirrored under right-to-left.
	/// </summary>
	[SerializeField] public Vector2 anchorPoint = new Vector2(0.5f, 0.5f);
	[SerializeField] public Font font_x2;
	[SerializeField] public Font fontPhone;
	/// <summary>
	/// Places lines shorter than the widest one: 0 is left, 0.5 is centered, 1 is right; mirrored
	/// under right-to-left.
	/// </summary>
	[SerializeField] public float horizontalAlign;
	/// <summary>
	/// Wrap width in local units, compared against font units after multiplying by 100; zero or
	/// less turns wrapping off.
	/// </summary>
	[SerializeField] public float limitWidth;
	[SerializeField] public string localizationKey;
	/// <summary>
	/// Extra gap between glyphs, added raw in font units, unlike spacingY, which is multiplied by
	/// 100.
	/// </summary>
	[SerializeField] public float spacing;
	[SerializeField] public float spacingY;
	[SerializeField] public bool shouldCapitalize;
	public Font dfont {
	
		// Phone layouts prefer fontPhone and fall back to font_x2; every other device type prefers
		// font_x2 and falls back to fontPhone.
		get {
			switch (GSUtils.deviceValueType()) {
				case GSLayoutV2.DeviceValueType.unknown:
					break;
				case GSLayoutV2.DeviceValueType.PhonePortrait:
				case GSLayoutV2.DeviceValueType.PhoneLandscape:
					return fontPhone ? fontPhone : font_x2;
				case GSLayoutV2.DeviceValueType.PadPortrait:
				case GSLayoutV2.DeviceValueType.PadLandscape:
				case GSLayoutV2.DeviceValueType.PadPro129Portrait:
				case GSLayoutV2.DeviceValueType.PadPro129Landscape:
				case GSLayoutV2.DeviceValueType.PadPro105Portrait:
				case GSLayoutV2.DeviceValueType.PadPro105Landscape:
					return font_x2 ? font_x2 : fontPhone;
			}
			return font_x2 ? font_x2 : fontPhone;
		}
	}
	
	[SerializeField] private Color _color = Color.black;
	
	public Color color {
	
		set {
			_color = value;
			
			// Without a built mesh there is no color array to replace.
			if(string.IsNullOrEmpty(text) || _mesh == null)
				return;
			
			// Four colors per character, matching the vertex count RebuildMesh allocated for the
			// same text.
			var colors = new Color[text.Length * 4];
			for(var i = 0; i < text.Length; i++) {
				for(uint j = 0; j < 4; j++)
					colors[4 * i + j] = color;
			}
			_mesh.colors = colors;
		}
	
		get {
			return _color;
		}
	}
	
	private const float EPSILON = 0.001f;
	[SerializeField] private string _text = string.Empty;
	private Mesh _mesh;
	private bool _initializeTextDone;
	
	public string text {
	
		set {
			if(_text == value)
				return;
			
			_text = value;
			RebuildMesh();
		}
	
		get {
			return _text;
		}
	}
	
	private Vector2 _textSize = Vector2.zero;
	
	public Vector2 textSize {
	
		private set {
			// Changes smaller than EPSILON on both axes are ignored, so TextSizeChanged is raised
			// only for visible size changes.
			if(Mathf.Abs(_textSize.x-value.x) < EPSILON && Mathf.Abs(_textSize.y-value.y) < EPSILON)
				return;

			_textSize = value;

			if(TextSizeChanged != null)
				TextSizeChanged(this, _textSize);
		}
	
		get {
			return _textSize;
		}
	}
	
	public Bounds bounds {
	
		get {
			// With anchor (0, 0) the text extends right and up from the origin, so the center is
			// (w/2, h/2); with (0.5, 0.5) it is (0, 0).
			return new Bounds(
				new Vector3(
					-_textSize.x*((GSUtils.rightToLeft ? (1.0f - this.anchorPoint.x) : this.anchorPoint.x)-0.5f),
					-_textSize.y*(this.anchorPoint.y-0.5f),
					0.0f),
				new Vector3(	
					_textSize.x,
					_textSize.y,
					0.0f)
			);
		}
	}
	
	public event System.Action<GSUIText, Vector2> TextSizeChanged;
	
	private class symbol_t
	{
		public CharacterInfo cinfo;
		public char c;
		public int pkerning;

		public bool isBreakable()
		{
			return c == ' ' || c == '\t';
		}
	}
	
	private class line_t
	{
		public float widthF;
		public readonly List<symbol_t> symbols = new List<symbol_t>();
	}

	private void OnFontTextureRebuilt(Font changedFont)
	{
		// Only a rebuild of the font currently in use moves this text's glyph UVs.
		if(changedFont != dfont)
			return;
		
		RebuildMesh();
	}

	public void RebuildMesh()
	{		
		if(dfont == null)
			return;

		// On the first call, a localized text is assigned through the text setter, which re-enters
		// here after the flag is set and builds the mesh; returning true stops this outer call
		// from building it a second time.
		if(_initializeText())
			return;
		
		string shownText = GSUtils.rightToLeft ? ArabicFixer.Fix(_text, false, false) : _text;
		
		dfont.RequestCharactersInTexture(shownText);
		if(_mesh == null) {
			_mesh = new Mesh();
			_mesh.hideFlags = HideFlags.HideAndDontSave;
			_mesh.name = "GSUIText mesh";

			GetComponent<MeshFilter>().mesh = _mesh;
		}		
		GetComponent<MeshRenderer>().material = dfont.material;
		
		var lines = new List<line_t>();
		line_t line = null;
		
		lines.Add(line = new line_t());

		bool emptyLine = true;
		
		// Right-to-left text is shaped first, then reversed so wrapping walks it in reading order;
		// the lines are put back in their order. Each line is reversed back once wrapping is done.
		if (GSUtils.rightToLeft)
		{
			string reversed = string.Empty;
			for (int idx = 0; idx < shownText.Length; idx++)
			{
				reversed += shownText[shownText.Length - 1 - idx];
			}

			// For "ab\ncd", the reversed string is "dc\nba"; reversing the split lines gives
			// "ba\ndc", so each line is reversed in place.
			string[] textLines = reversed.Split('\n');
			System.Array.Reverse(textLines);
			shownText = string.Join("\n", textLines);
		}
		
		for(var i = 0; i < shownText.Length; i++) {
			if(shownText[i] == '\n') {
				lines.Add(line = new line_t());
				emptyLine = true;
				continue;
			}
			
			CharacterInfo cinfo;
			dfont.GetCharacterInfo(shownText[i], out cinfo);
			
			float kerning = 0;
			// The first symbol of a line gets no kerning and no spacing.
			if (!emptyLine)
			    kerning = GSUITextUtils.kerning(shownText[i-1], shownText[i], cinfo.advance);
			
			var s = new symbol_t();
			
			s.cinfo = cinfo;
			s.c = shownText[i];
			s.pkerning = Mathf.RoundToInt(kerning);
			line.symbols.Add(s);
			line.widthF += s.pkerning + s.cinfo.advance + (emptyLine ? 0 : spacing);
			emptyLine = false;

			// Once the line is too wide, it walks back to the last space or tab. The symbols after
			// it move to a new line and the space itself is dropped. If the line has no break
			// point, it stays too wide.
			if (limitWidth > 0 && line.widthF > limitWidth * 100)
			{
				float widthF = line.widthF;
				for (int idx = line.symbols.Count - 1; idx != -1; idx--)
				{
					var symbol = line.symbols[idx];
					widthF -= symbol.pkerning + symbol.cinfo.advance + spacing;
					if (symbol.isBreakable())
					{
						line.widthF = widthF;
						line_t newLine = null;
						lines.Add(newLine = new line_t());
						for (int idx2 = idx + 1; idx2 < line.symbols.Count; idx2++)
						{
							var symbol2 = line.symbols[idx2];
							newLine.symbols.Add(symbol2);
							newLine.widthF += symbol2.pkerning + symbol2.cinfo.advance + spacing;
						}
						
						line.symbols.RemoveRange(idx, line.symbols.Count - idx);
						line = newLine;
						break;
					}
				}
			}
		}
		
		if (GSUtils.rightToLeft)
		{
			foreach (line_t l in lines)
				l.symbols.Reverse();
		}
			
		float width = 0;
		int height = 0;		
		bool first = true;
		// For 3 lines with lineHeight 40 and spacingY 0.1, the height is 3*40 + 2*10 = 140.
		foreach(line_t l in lines) {
			if(l.widthF > width)
				width = l.widthF;
			height += dfont.lineHeight;
			if(first)
				first = false;
			else
				height += (int)(spacingY * 100);
		}		
		
		// For width 300 and anchor x 0.5, lines start at -150, and offsety 70 lifts the block so
		// it is vertically centered.
		float lineOffsetx = -width * (GSUtils.rightToLeft ? (1.0f - this.anchorPoint.x) : this.anchorPoint.x);
		int offsety = Mathf.RoundToInt(height * (1.0f-this.anchorPoint.y));
		
		_textSize = new Vector2(width, height) * 0.01f;
			
		var vertices = new Vector3[text.Length * 4];
		var colors = new Color[text.Length * 4];
		var triangles = new int[text.Length * 6];
		var uv = new Vector2[text.Length * 4];
		
		var ii = 0;
		
		var offsetx = .0f;
		// Starts one line step above the first line, so the first subtraction puts the first
		// baseline at -ascent.
		var offsety2 = dfont.lineHeight + (int)(spacingY*100) - dfont.ascent;
		foreach(line_t l in lines) {
			offsetx = (width - l.widthF) * (GSUtils.rightToLeft ? (1.0f - horizontalAlign) : horizontalAlign);
			offsety2 -= dfont.lineHeight + (int)(spacingY*100);
			bool lineEmpty = true;
			foreach(symbol_t s in l.symbols) {
				if(!lineEmpty)
					offsetx += s.pkerning + spacing;

				var left = offsetx + s.cinfo.minX + lineOffsetx;
				var right = offsetx + s.cinfo.maxX + lineOffsetx;

				vertices[4 * ii] = new Vector3(left, offsety2 + s.cinfo.maxY + offsety, 0) * 0.01f;
				vertices[4 * ii + 1] = new Vector3(right, offsety2 + s.cinfo.maxY + offsety, 0) * 0.01f;
				vertices[4 * ii + 2] = new Vector3(right, offsety2 + s.cinfo.minY + offsety, 0) * 0.01f;
				vertices[4 * ii + 3] = new Vector3(left, offsety2 + s.cinfo.minY + offsety, 0) * 0.01f;

				offsetx += s.cinfo.advance;
				lineEmpty = false;

				for(var kk = 0; kk < 4; kk++)
					colors[4 * ii + kk] = color;

				uv[4 * ii] = s.cinfo.uvTopLeft;
				uv[4 * ii + 1] = s.cinfo.uvTopRight;
				uv[4 * ii + 2] = s.cinfo.uvBottomRight;
				uv[4 * ii + 3] = s.cinfo.uvBottomLeft;
				
				// Corners run top-left, top-right, bottom-right, bottom-left, split into triangles
				// (0,1,2) and (0,2,3). Slots left over for newlines and dropped spaces stay zero
				// and form degenerate triangles.
				triangles[6 * ii] = 4 * ii;
				triangles[6 * ii + 1] = 4 * ii + 1;
				triangles[6 * ii + 2] = 4 * ii + 2;
				triangles[6 * ii + 3] = 4 * ii;
				triangles[6 * ii + 4] = 4 * ii + 2;
				triangles[6 * ii + 5] = 4 * ii + 3;
				ii++;
			}
		}
		
		// Clearing the indices first keeps old triangles from pointing past a shorter new vertex
		// array.
		_mesh.triangles = new int[0];
		_mesh.vertices = vertices;
		_mesh.triangles = triangles;
		_mesh.colors = colors;
		_mesh.uv = uv;
	}
	
	private bool _initializeText()
	{
		// Runs once per instance; with no localizationKey it returns false so the caller builds
		// the mesh itself.
		if(_initializeTextDone)
			return false;
		
		_initializeTextDone = true;
		
		if(!string.IsNullOrEmpty (localizationKey)) 
		{
			string localizedText = L.text(localizationKey);
			if(shouldCapitalize)
				localizedText = localizedText.ToUpper();
			if(localizedText != text)
				text = localizedText;
			else
				RebuildMesh();
			
			return true;
		}
		
		return false;
	}
	
	private void Awake()
	{
		Font.textureRebuilt += OnFontTextureRebuilt;
		
		// If dfont was null, RebuildMesh returned before the lookup, so the lookup waits for a
		// later rebuild.
		if(!_initializeText())
			RebuildMesh();
	}
	
	private void Start()
	{
		// Covers the case where Awake produced no mesh.
		if(_mesh == null)
			RebuildMesh();
	}

	private void Update()
	{
		// Requesting the characters every frame keeps their glyphs in the dynamic font texture.
		if(dfont != null && text != null)
			 dfont.RequestCharactersInTexture(text);
	}
	
	private void OnDestroy() 
	{
		// Unsubscribing keeps the static event from calling into a destroyed component.
		Font.textureRebuilt -= OnFontTextureRebuilt;
		GSUtils.DestroyObject(_mesh);
	}
}

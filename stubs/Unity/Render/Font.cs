// Stand-in for UnityEngine's dynamic Font and CharacterInfo (Unity does not run here): fixed glyph
// metrics (every character is the same size), so text layout is deterministic. Requested characters
// take cells of a 16x16 atlas; when it is full the atlas is rebuilt and textureRebuilt fires.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct CharacterInfo
    {
        public int advance { get; set; }
        public int minX { get; set; }
        public int maxX { get; set; }
        public int minY { get; set; }
        public int maxY { get; set; }
        public Vector2 uvBottomLeft { get; set; }
        public Vector2 uvBottomRight { get; set; }
        public Vector2 uvTopLeft { get; set; }
        public Vector2 uvTopRight { get; set; }
    }

    public sealed class Font : Object
    {
        const int Cells = 16, Advance = 30, Descent = 12, Ascent = 48;
        readonly Dictionary<char, int> _cells = new Dictionary<char, int>();

        public static event Action<Font> textureRebuilt;

        public Font() : this("Font") { }

        public Font(string name)
        {
            this.name = name;
            // The font's own material, so no renderer takes it as its instance.
            material = new Material(Shader.Find("GUI/Text Shader")) { name = "Font Material", mainTexture = new Texture2D(512, 512), owner = this };
        }

        public int ascent => Ascent;
        public int lineHeight => Ascent + Descent;
        public Material material { get; set; }

        public void RequestCharactersInTexture(string characters)
        {
            bool rebuilt = false;
            foreach (char c in characters ?? "")
            {
                if (_cells.ContainsKey(c)) continue;
                if (_cells.Count == Cells * Cells)
                {
                    _cells.Clear();
                    rebuilt = true;
                    foreach (char k in characters)
                        if (!_cells.ContainsKey(k) && _cells.Count < Cells * Cells) _cells[k] = _cells.Count;
                    break;
                }
                _cells[c] = _cells.Count;
            }
            if (rebuilt) textureRebuilt?.Invoke(this);
        }

        public bool GetCharacterInfo(char ch, out CharacterInfo info)
        {
            info = default;
            if (!_cells.TryGetValue(ch, out int cell)) return false;
            float u0 = (cell % Cells) / (float)Cells, u1 = u0 + 1f / Cells;
            float v1 = 1f - (cell / Cells) / (float)Cells, v0 = v1 - 1f / Cells;
            info = new CharacterInfo
            {
                advance = Advance, minX = 0, maxX = Advance, minY = -Descent, maxY = Ascent,
                uvBottomLeft = new Vector2(u0, v0), uvBottomRight = new Vector2(u1, v0),
                uvTopLeft = new Vector2(u0, v1), uvTopRight = new Vector2(u1, v1)
            };
            return true;
        }
    }
}

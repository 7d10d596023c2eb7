namespace GameScreen
{
    /// <summary>
    /// Where each piece mask of the "classic_NxN" collections lies on the picture, in mask pixels.
    /// Pieces are cut row by row from the top-left on an N x N grid; a piece's knobs reach a fifth
    /// of a cell into its neighbours: left and right on pieces with x + y even, up and down on the
    /// others, never past the picture's edge.
    /// </summary>
    public static class MaskCollectionCorrection
    {
        private const int PICTURE_PIXELS = 2048;

        // World units per mask pixel (100 pixels per unit, as the sprite collections).
        public const float kppm = 0.01f;

        /// <summary>
        /// l..r and t..b: the piece's rectangle with knobs (pixels from the left and from the
        /// bottom); w x h: the whole picture.
        /// </summary>
        public static void getSpriteCorrectInfo(GameUtils.GameSize size, int x, int y, out int l, out int r, out int t, out int b, out int w, out int h)
        {
            int n = (int)size + 1;
            int knob = PICTURE_PIXELS / n / 5;
            bool sideKnobs = ((x + y) & 1) == 0;

            l = x * PICTURE_PIXELS / n - (sideKnobs && x > 0 ? knob : 0);
            r = (x + 1) * PICTURE_PIXELS / n + (sideKnobs && x < n - 1 ? knob : 0);
            t = PICTURE_PIXELS - (y + 1) * PICTURE_PIXELS / n - (!sideKnobs && y < n - 1 ? knob : 0);
            b = PICTURE_PIXELS - y * PICTURE_PIXELS / n + (!sideKnobs && y > 0 ? knob : 0);
            w = h = PICTURE_PIXELS;
        }
    }
}

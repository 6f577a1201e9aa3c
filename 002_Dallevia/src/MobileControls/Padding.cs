namespace Dallevia.MobileControls
{
    /// <summary>
    /// Space kept free on each side, in pixels.
    /// </summary>
    public struct Padding
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Padding(int Left, int Top, int Right, int Bottom)
        {
            this.Left = Left;
            this.Top = Top;
            this.Right = Right;
            this.Bottom = Bottom;
        }
    }
}

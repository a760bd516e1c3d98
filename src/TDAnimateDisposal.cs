namespace ZendeLor
{
    /// <summary>
    /// What is done with a GIF frame's rectangle before the next frame is drawn (the graphic
    /// control extension's disposal method).
    /// </summary>
    internal enum TDAnimateDisposal
    {
        /// <summary>Not specified: the frame stays.</summary>
        None = 0,
        /// <summary>The frame stays.</summary>
        Keep,
        /// <summary>The rectangle is filled with the back color.</summary>
        Background,
        /// <summary>The rectangle gets back what it showed before the frame.</summary>
        Previous,
    }
}

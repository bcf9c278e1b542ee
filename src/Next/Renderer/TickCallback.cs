namespace Next.Renderer
{
    /// <summary>
    /// Gets the frame's duration in milliseconds.
    /// </summary>
    public delegate void TickCallback(double msElapsed);
}

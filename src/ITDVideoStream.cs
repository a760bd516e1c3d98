namespace ZendeLor
{
    /// <summary>
    /// A video stream that must be installed before a reader opens it (TDProtectedStream).
    /// </summary>
    public interface ITDVideoStream
    {
        bool HasInstalled { get; }
    }
}

namespace ZendeLor
{
    /// <summary>
    /// The kind of file a thumbnail or player has opened.
    /// </summary>
    public enum TDFileType
    {
        Unknown = 0,
        Picture,
        Animate,
        Icon,
        Document,
        Audio,
        Video,
        VideoAudio,
    }

    /// <summary>
    /// The state of a player.
    /// </summary>
    public enum TDPlayerState
    {
        Stop = 0,
        Play,
        Pause,
    }

    /// <summary>
    /// What a player's MakeFrame call found: no new frame, a new frame, a new video sample, the
    /// end, or an error.
    /// </summary>
    public enum TDFrameState
    {
        Nothing = 0,
        Update,
        Video,
        Ended,
        Error,
    }
}

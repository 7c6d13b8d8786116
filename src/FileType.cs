/// <summary>
/// Media kinds; VIDEO aliases MP4, so MP3 takes value 1.
/// </summary>
public enum FileType
{
    MP4,
    VIDEO = MP4,
    MP3,
    HLS,
    STREAM_MUSIC
}

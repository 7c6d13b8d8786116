// Stand-in for UnityEngine.Video (Unity engine, not available here): the scripts import the namespace and call nothing in it.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
    }
}

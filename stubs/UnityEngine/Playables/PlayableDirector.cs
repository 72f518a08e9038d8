// Stand-in for Unity's UnityEngine.Playables.PlayableDirector (timeline player): a plain component; nothing is played.
namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
    }
}

// Stand-in for UnityEngine.SocialPlatforms.GameCenter, which the game imports but does not call:
// there is no game centre here.
namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform { }
}

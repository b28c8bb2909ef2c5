using UnityEngine;

namespace GameOverlay
{
    // A platform user: the signed-in player or one of the friends.
    public interface IPlayer
    {
        PlayerId id { get; set; }
        Texture2D avatar { get; set; }
        string nickName { get; set; }
        PlayerState state { get; set; }
    }
}

using System;

// What the multiplayer screens remember between sessions: the last room the player set up.
[Serializable]
public class UIMultiplayerData
{
    public string roomName = "";
    public int trackId = -1;
    public bool driftMode = true;
    public bool timeAttackMode;
    public bool clippingMode;
    public bool collisionsMode = true;
    public bool voteMode;
    public bool passwordProtected;
}

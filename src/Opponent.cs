// The other player of a rating game (MultiplayerManager.currentOpponent).
public class Opponent
{
    public string nickname = string.Empty;
    public int elo;
}

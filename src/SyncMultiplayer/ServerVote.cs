using GameOverlay;

namespace SyncMultiplayer
{
    // "vc" of a server vote is (int)VoteType.
    public enum VoteType
    {
        Ban,
        Kick,
        Map
    }

    public enum VoteResult
    {
        No,
        Yes
    }

    public interface IServerVote
    {
        VoteType voteType { get; }

        void OnVoteFinished(VoteResult result);

        string GetTitle();

        string GetTarget();
    }

    public interface IServerVotePlayer : IServerVote
    {
        PlayerId targetId { get; }
    }
}

/*
 * Watches for lost clock sync while the game is joined and in the freeride race state. After more
 * than 3 s without sync it asks for a reconnect, and it clears the timer on reconnect and on race
 * load.
 */
using UnityEngine;

namespace SyncMultiplayer
{
  public class NetGameSyncSupport : BaseNetGameSystem
  {
    public const float UNSYNC_TIME_TO_RECONNECT = 3f;
    private NetworkGame m_game;
    private NetGameSyncTimeSystem m_timeSync;
    private float m_unsyncTime;

    public override void Attach(NetGameSystemsManager owner)
    {
      base.Attach(owner);
      this.m_game = owner.host;
      this.m_timeSync = owner.Get<NetGameSyncTimeSystem>();
    }

    public override void Update()
    {
      if (this.m_game.State == ClientState.Joined && !this.m_timeSync.inSync && States.current is SyncNetFreerideRaceModeState)
      {
        // Each frame adds at most 0.33 s, so one long stall counts as 0.33 rather than its full
        // length.
        this.m_unsyncTime += Mathf.Min(Time.unscaledDeltaTime, 0.33f);
        if ((double) this.m_unsyncTime <= 3.0)
          return;
        this.ResetUnsyncTime();
        NetworkController.TryReconnect();
      }
    }

    public override void OnReconnect() => this.ResetUnsyncTime();

    public override void OnRaceLoaded() => this.ResetUnsyncTime();

    private void ResetUnsyncTime() => this.m_unsyncTime = 0.0f;
  }
}

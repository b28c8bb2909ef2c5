/*
 * Estimates the offset between local time and server time by exchanging pings, and exposes a
 * shared model time. Update sends pings, once a second and again right after each reply while
 * syncing, then every 10 s once in sync; it also eases the live offset toward the target.
 * HandlePing accepts only replies carrying the current generation and keeps the estimate from the
 * lowest-delay reply. Other systems read inSync, GetError and the conversion methods.
 */
using System;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using UnityEngine;

namespace SyncMultiplayer
{
  public class NetGameSyncTimeSystem : BaseNetGameSystem
  {
    private const string SERVER_PING = "p";
    public const string NOT_ALLOWED_ENTER = "na";
    private NetworkGame m_game;
    private bool m_inSync;
    private float m_lastSync;
    private float m_lastPing;
    private float m_lastSent;
    /// <summary>
    /// Half round trip of the accepted reply; MaxValue lets the first reply always be taken.
    /// </summary>
    private float m_lastError = float.MaxValue;
    public const byte FRAMES_BEFORE_SYNC = 5;
    /// <summary>
    /// Countdown of replies before inSync turns true.
    /// </summary>
    private byte m_framesBeforeSync = FRAMES_BEFORE_SYNC;
    public const float SYNC_TIME = 1f;
    public const float KEEP_SYNC_TIME = 10f;
    private float m_offset;
    private float m_offsetFixed;
    private float m_targetOffset;
    public const float ERROR_PER_SECOND = 0.005f;
    private byte m_generation;
    private bool m_forceSend;
    private SFSObject m_pingDataSFSObject = new SFSObject();

    public bool inSync => this.m_inSync;

    public override void Attach(NetGameSystemsManager owner)
    {
      base.Attach(owner);
      this.m_game = owner.host;
      this.m_game.SubscribeOnServerCommand(SERVER_PING, new Action<ISFSObject>(this.HandlePing));
    }

    public override void Update()
    {
      if (this.m_inSync)
      {
        float offsetError = Mathf.Abs(this.m_offset - this.m_targetOffset);
        // Offset gaps over 0.3 s snap, gaps of 0.1–0.3 s lerp by 4·dt, and smaller ones move 0.25
        // s per second, so small corrections do not make model time jump.
        if ((double) offsetError > 0.300000011920929)
          this.m_offset = this.m_targetOffset;
        else if ((double) offsetError > 0.100000001490116)
          this.m_offset = Mathf.Lerp(this.m_offset, this.m_targetOffset, 4f * Time.unscaledDeltaTime);
        else
          this.m_offset = Mathf.MoveTowards(this.m_offset, this.m_targetOffset, 0.25f * Time.unscaledDeltaTime);
        // The fixed-step offset is derived again each frame, so fixed model time tracks the
        // smoothed offset.
        this.m_offsetFixed = this.GetModelTime() - Time.fixedTime;
        if ((double) Time.unscaledTime <= (double) this.m_lastPing + KEEP_SYNC_TIME)
          return;
        this.SendPing();
      }
      else
      {
        // While syncing, a ping goes out one second after the last, or at once when a reply has
        // forced it.
        if (!this.m_forceSend && (double) Time.unscaledTime <= (double) this.m_lastPing + SYNC_TIME)
          return;
        this.SendPing();
      }
    }

    public float GetError() => this.m_lastError;

    public float GetModelTime() => Time.unscaledTime + this.m_offset;

    public float GetModelFixedTime() => Time.fixedTime + this.m_offsetFixed;

    public float ConvertToLocal(float modelTime) => modelTime - this.m_offset;

    public float ConvertToModel(float localTime) => localTime + this.m_offset;

    public float ConvertToFixedModel(float localFixedTime)
    {
      return localFixedTime + this.m_offsetFixed;
    }

    private void SendPing()
    {
      this.m_forceSend = false;
      // The byte generation tags each ping so only its own reply is used; it wraps after 255.
      ++this.m_generation;
      this.m_lastPing = Time.unscaledTime;
      this.m_lastSent = Time.realtimeSinceStartup;
      this.m_pingDataSFSObject.PutByte("g", this.m_generation);
      if (!this.m_inSync)
        this.m_pingDataSFSObject.PutByte("u", (byte) 1);
      this.m_game.SendServerCommand(SERVER_PING, this.m_pingDataSFSObject);
    }

    public override void OnReconnect()
    {
      this.m_inSync = false;
      this.m_generation = (byte) 0;
      this.m_lastSync = 0.0f;
      this.m_lastPing = 0.0f;
      this.m_offset = 0.0f;
      this.m_lastError = float.MaxValue;
      this.m_framesBeforeSync = FRAMES_BEFORE_SYNC;
    }

    private void HandlePing(ISFSObject data)
    {
      // Replies to older pings are ignored.
      if (data.GetByte("g") != this.m_generation)
        return;
      float halfRoundTrip = (Time.realtimeSinceStartup - this.m_lastSent) / 2f;
      // A reply is accepted only when its delay beats the stored error aged by 0.005 s per second
      // since the last accepted one; e.g. a stored 0.05 s from 10 s ago admits anything under 0.1
      // s.
      if ((double) halfRoundTrip < (double) this.m_lastError + ((double) Time.unscaledTime - (double) this.m_lastSync) * ERROR_PER_SECOND)
      {
        // Server time arrives in milliseconds as an int, read as unsigned and turned into seconds.
        // E.g. sent at 10.0 and answered at 10.2 real time gives a half round trip of 0.1; a
        // server time of 50000 ms is 50 s, so at local 12 s the target offset is 50 + 0.1 − 12 =
        // 38.1.
        float serverTime = (float) (uint) data.GetInt("t") / 1000f;
        this.m_lastError = halfRoundTrip;
        this.m_targetOffset = serverTime + halfRoundTrip - Time.unscaledTime;
        this.m_lastSync = Time.unscaledTime;
        // Before sync the offset jumps straight to the estimate instead of easing toward it.
        if (!this.m_inSync)
        {
          this.m_offset = this.m_targetOffset;
          this.m_offsetFixed = serverTime + halfRoundTrip - Time.fixedTime;
        }
      }
      // Starting at 5, the countdown reaches 0 on the fifth matching reply, so inSync first
      // becomes true on the sixth; each earlier reply forces the next ping.
      this.m_inSync = this.m_framesBeforeSync == 0;
      if (this.m_framesBeforeSync <= 0)
        return;
      this.m_forceSend = true;
      --this.m_framesBeforeSync;
    }
  }
}

/*
 * Holds the game's network systems, indexed by runtime type for lookup and kept in a list for
 * dispatch. It fans the game's lifecycle, per-frame and player events out to every system in the
 * order they were added. Every system must be added before AttachSystems, because systems look
 * each other up with Get during Attach. Update and FixedUpdate also detect when the local player's
 * master status flips and tell each system before its regular call.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SyncMultiplayer
{
  public class NetGameSystemsManager : IEnumerable
  {
    private Dictionary<Type, BaseNetGameSystem> m_SystemsIndecies;
    private List<BaseNetGameSystem> m_Systems;
    private bool m_isMaster;

    public NetworkGame host { get; private set; }

    public NetGameSystemsManager(NetworkGame host)
    {
      this.m_SystemsIndecies = new Dictionary<Type, BaseNetGameSystem>();
      this.m_Systems = new List<BaseNetGameSystem>();
      this.host = host;
      this.m_isMaster = false;
    }

    public void Add(BaseNetGameSystem system)
    {
      // One system per exact runtime type: adding a second of the same type throws from
      // Dictionary.Add before the list is touched.
      this.m_SystemsIndecies.Add(system.GetType(), system);
      this.m_Systems.Add(system);
    }

    public NetGameSystemsManager AttachSystems()
    {
      foreach (BaseNetGameSystem netGameSystem in this.m_Systems)
      {
        // Systems already owned by this manager are skipped, so only newly added ones get Attach.
        if (netGameSystem.owner != this)
          netGameSystem.Attach(this);
      }
      return this;
    }

    public void Remove<T>() where T : BaseNetGameSystem
    {
      BaseNetGameSystem netGameSystem;
      // Looks up the exact type T, not subclasses; removing an absent type does nothing.
      if (this.m_SystemsIndecies.TryGetValue(typeof (T), out netGameSystem))
        this.m_Systems.Remove(netGameSystem);
      this.m_SystemsIndecies.Remove(typeof (T));
    }

    public T Get<T>() where T : BaseNetGameSystem
    {
      // The lookup is by exact type, and a missing type throws KeyNotFoundException.
      return this.m_SystemsIndecies[typeof (T)] as T;
    }

    public void OnGameConnect()
    {
      foreach (BaseNetGameSystem netGameSystem in this.m_Systems)
        netGameSystem.OnGameConnect();
    }

    public void OnReconnect()
    {
      foreach (BaseNetGameSystem netGameSystem in this.m_Systems)
        netGameSystem.OnReconnect();
    }

    public void GameLost()
    {
      foreach (BaseNetGameSystem netGameSystem in this.m_Systems)
        netGameSystem.OnDisconnect();
    }

    public void LateUpdate()
    {
      foreach (BaseNetGameSystem netGameSystem in this.m_Systems)
        netGameSystem.LateUpdate();
    }

    public void Update()
    {
      // Update and FixedUpdate both check, so whichever runs first after the flip notifies the
      // systems, and only once.
      if (this.host.LocalPlayer.IsMasterClient != this.m_isMaster)
      {
        this.m_isMaster = this.host.LocalPlayer.IsMasterClient;
        foreach (BaseNetGameSystem netGameSystem in this.m_Systems)
          netGameSystem.ChangeMasterState(this.m_isMaster);
      }
      foreach (BaseNetGameSystem netGameSystem in this.m_Systems)
        netGameSystem.Update();
    }

    public void FixedUpdate()
    {
      if (this.host.LocalPlayer.IsMasterClient != this.m_isMaster)
      {
        this.m_isMaster = this.host.LocalPlayer.IsMasterClient;
        foreach (BaseNetGameSystem netGameSystem in this.m_Systems)
          netGameSystem.ChangeMasterState(this.m_isMaster);
      }
      foreach (BaseNetGameSystem netGameSystem in this.m_Systems)
        netGameSystem.FixedUpdate();
    }

    public void DoPlayerEnter(NetworkPlayer player)
    {
      // Players with NetworkID -1 are not passed to the systems.
      if (player.NetworkID == -1)
        return;
      foreach (BaseNetGameSystem netGameSystem in this.m_Systems)
        netGameSystem.DoPlayerEnter(player);
    }

    public void DoPlayerLeave(NetworkPlayer player)
    {
      if (player.NetworkID == -1)
        return;
      foreach (BaseNetGameSystem netGameSystem in this.m_Systems)
        netGameSystem.DoPlayerLeave(player);
    }

    public IEnumerator GetEnumerator() => (IEnumerator) this.m_Systems.GetEnumerator();

    /// <summary>
    /// Lets a manager reference be tested like a bool; it is true when not null.
    /// </summary>
    public static implicit operator bool(NetGameSystemsManager x) => x != null;

    public void OnRaceLoaded()
    {
      foreach (BaseNetGameSystem netGameSystem in this.m_Systems)
        netGameSystem.OnRaceLoaded();
    }

    public void OnDrawGizmos()
    {
      if (this.m_Systems == null)
        return;
      foreach (BaseNetGameSystem netGameSystem in this.m_Systems)
        netGameSystem.OnDrawGizmos();
    }
  }
}

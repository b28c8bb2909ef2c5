namespace SyncMultiplayer
{
    // One part of the multiplayer game (clock, car sync, votes...), driven by NetGameSystemsManager while in a room.
    public abstract class BaseNetGameSystem
    {
        public NetGameSystemsManager owner { get; private set; }

        public virtual void Attach(NetGameSystemsManager owner)
        {
            this.owner = owner;
        }

        public virtual void OnGameConnect()
        {
        }

        public virtual void OnReconnect()
        {
        }

        public virtual void OnDisconnect()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void LateUpdate()
        {
        }

        public virtual void FixedUpdate()
        {
        }

        public virtual void ChangeMasterState(bool isMaster)
        {
        }

        public virtual void DoPlayerEnter(NetworkPlayer player)
        {
        }

        public virtual void DoPlayerLeave(NetworkPlayer player)
        {
        }

        public virtual void OnRaceLoaded()
        {
        }

        public virtual void OnDrawGizmos()
        {
        }
    }
}

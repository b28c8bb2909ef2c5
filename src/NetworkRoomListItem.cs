/*
 * Holds the display data for one multiplayer room, taken from a SmartfoxRoomOptions object. Link
 * stores the room info and the track name and then recomputes every derived field through
 * UpdateDynamicProps. Update refreshes only the player count and its text, and returns true when
 * the count changed so the caller knows a redraw is needed. A click selects this item in the
 * context's room list, and a double click asks the context to join.
 */
using System;
using UnityEngine;
using SyncMultiplayer;

public class NetworkRoomListItem : BaseListItem
{
    public bool isLocked;
    public string roomCaption;
    public string roomName;
    public string countText;
    public RoomSettingFlags flags;
    public int flagsCount;
    public int userCount;
    public string trackName;
    public string roomId;
    public SmartfoxRoomOptions roomInfo;
    public string name
    {
        get{ return roomInfo.Name; }
    }

    private UINetworkRoomsContext m_context;    

    public NetworkRoomListItem( UINetworkRoomsContext context, SmartfoxRoomOptions roomInfo, string trackName )
    {
        m_context = context;
        Link(roomInfo, trackName);
    }

    public void UpdateDynamicProps()
    {
        if( roomInfo != null )
        {
            bool isVoteLocked = roomInfo.VoteMapLocked;
            // A room is locked when its name starts with '@' or when map voting is locked.
            isLocked = ( ( !string.IsNullOrEmpty(roomInfo.Name) && roomInfo.Name[0] == '@') || isVoteLocked  );

            roomId = roomInfo.Name;
            roomCaption = roomInfo.Caption;
            if (!string.IsNullOrEmpty(roomInfo.ModName))
                roomCaption = roomCaption + " [FF0000](" + roomInfo.ModName + ")[-]";
            roomCaption = UIUtils.ConvertNGUIColorToRich(roomCaption);
            flags = roomInfo.RoomSettings;
            userCount = roomInfo.PlayerCount;
            countText = roomInfo.PlayerCount + "/" + roomInfo.MaxPlayers;
        }
        else
        {
            // Without room info the display fields are cleared. userCount, roomName and trackName
            // keep their values.
            flags = RoomSettingFlags.NONE;
            roomId = "";
            countText = "";
            roomCaption = "";
            isLocked = false;           
        }
        // The number of set flag bits. For example, DRIFT_ALLOWED | VOTE_ALLOWED = 0x05 gives 2.
        flagsCount = Org.BouncyCastle.Math.BigInteger.BitCnt((byte)flags);
    }

    public bool Update()
    {
        if( roomInfo != null && userCount != roomInfo.PlayerCount )
        {
            userCount = roomInfo.PlayerCount;
            countText = roomInfo.PlayerCount + "/" + roomInfo.MaxPlayers;
            return true;
        }

        return false;
    }

    public void Link(SmartfoxRoomOptions roomInfo, string trackName)
    {
        this.roomInfo = roomInfo;
        // roomName keeps the raw track key, while trackName holds its localized text.
        this.roomName = trackName;
        this.trackName = LocalizationService.Localize(trackName);
        UpdateDynamicProps();
    }

    public override void OnClick()
    {
        base.OnClick();
        m_context.networkRoomList.selectedIndex = m_context.networkRoomList.IndexOf(this);        
    }

    public override void OnDoubleClick()
    {
        base.OnDoubleClick();
        m_context.OnJoinPress();
    }

    [Flags]
    public enum RoomSettingFlags : byte
    {
        NONE   = 0, 
        DRIFT_ALLOWED         = 0x01, 
        TIME_ALLOWED          = 0x02, 
        VOTE_ALLOWED          = 0x04,
        CLIPPING_DUEL_ALLOWED = 0x08,
        COLLISIONS_ACTIVE     = 0x10,  
        CHAMPIONSHIP_MODE     = 0x20,  
        
        /// <summary>
        /// ALL covers only the four low bits (0x0F); COLLISIONS_ACTIVE and CHAMPIONSHIP_MODE are
        /// not part of it.
        /// </summary>
        ALL = DRIFT_ALLOWED | TIME_ALLOWED | VOTE_ALLOWED | CLIPPING_DUEL_ALLOWED
    }
}

/*
 * The row controller for the network room list, and the list view that pairs it with
 * NetworkRoomListItem. SetItem copies the item's text and counts into bindable properties and
 * turns the room-settings flag byte into one boolean per setting. It also marks a friend in the
 * room when any overlay friend id appears in the room's player list. Platform icons are computed
 * only when cross-play is enabled globally, and only when the room's cross-play mask differs from
 * the last mask this controller handled.
 */
using UnityEngine;
using Binding;
using SyncMultiplayer;
using Binding.Base;

public class NetworkRoomList : ListView<NetworkRoomListItem, NetworkRoomItemController> { }

public class NetworkRoomItemController : BaseItemController<NetworkRoomListItem> 
{
    public Property<bool> isLocked          = new BoolProperty();
    public Property<bool> isEmpty           = new BoolProperty();
    public Property<string> roomCaption     = new StringProperty();
    public Property<string> roomName        = new StringProperty();
    public Property<string> countText       = new StringProperty();
    public Property<string> trackName       = new StringProperty();
    public Property<int> flagsCount         = new IntProperty();
    public Property<int> userCount          = new IntProperty();
    public Property<bool> driftAllowed        = new BoolProperty();
    public Property<bool> timeAttackAllowed   = new BoolProperty();
    public Property<bool> clippingDuelAllowed = new BoolProperty();
    public Property<bool> voteAllowed         = new BoolProperty();
    public Property<bool> collisionsActive    = new BoolProperty();

    public BoolProperty showCrossPlatform    = new BoolProperty();
    public BoolProperty showSteam            = new BoolProperty();
    public BoolProperty showPS4              = new BoolProperty();
    public BoolProperty showXbox             = new BoolProperty();
    public BoolProperty friendInRoom         = new BoolProperty();    
    /// <summary>
    /// The last cross-play mask shown. It starts at 0, so a first room whose mask is 0 leaves the
    /// platform icons untouched.
    /// </summary>
    private int m_currentMask = 0;

    public override void OnClick()
    {
        base.OnClick();
        // Base handling runs first, then the click goes to the bound item, if any.
        m_item?.OnClick();
    }

    public override void SetItem(NetworkRoomListItem item)
    {
        base.SetItem(item);
        // A null item only sets isEmpty; every other property keeps its previous value.
        isEmpty.value = item == null;
        if (isEmpty.value)
            return;
        
        isLocked.value = item.isLocked;
        roomCaption.value = item.roomCaption;
        roomName.value = item.roomName;
        trackName.value = item.trackName;
        countText.value = item.countText;
        flagsCount.value = item.flagsCount;
        userCount.value = item.userCount;
        
        showCrossPlatform.value = NetworkController.InstanceGame.IsCrossPlatformGloballyEnabled();
        if (showCrossPlatform.value)
            AddPlatformIcons(item.roomInfo);

        // Each flag is tested by masking the byte. For example, flags 0x05 make driftAllowed and
        // voteAllowed true and the other three false. CHAMPIONSHIP_MODE has no property here.
        driftAllowed.value        = ((byte)item.flags & (byte)NetworkRoomListItem.RoomSettingFlags.DRIFT_ALLOWED) > 0;
        timeAttackAllowed.value   = ((byte)item.flags & (byte)NetworkRoomListItem.RoomSettingFlags.TIME_ALLOWED) > 0;
        clippingDuelAllowed.value = ((byte)item.flags & (byte)NetworkRoomListItem.RoomSettingFlags.CLIPPING_DUEL_ALLOWED) > 0;
        voteAllowed.value         = ((byte)item.flags & (byte)NetworkRoomListItem.RoomSettingFlags.VOTE_ALLOWED) > 0;
        collisionsActive.value    = ((byte)item.flags & (byte)NetworkRoomListItem.RoomSettingFlags.COLLISIONS_ACTIVE) > 0;
        friendInRoom.value        = IsFriendInRoom( item );
    }

    private void AddPlatformIcons(SmartfoxRoomOptions roomInfo)
    {
        int lastMask = m_currentMask;
        m_currentMask = roomInfo.CurrentCrossPlayMask;
        // The icons are rebuilt only on a mask change; an unchanged mask keeps the current icon
        // flags.
        if (m_currentMask != lastMask)
        {
            // All three icons are cleared before the new set is switched on.
            ResetLayout();
            // The room's mask is intersected with the local game's cross-play mask, so only
            // platforms allowed on both sides get an icon.
            var platforms = GameOverlay.UserPlatform.GetPlatformsFromMask(roomInfo.CurrentCrossPlayMask & NetworkController.InstanceGame.GetCurrentCrossPlayMask());
            foreach (var platform in platforms)
            {
                // Platforms other than Steam, PS4 and Xbox produce no icon.
                switch( platform )
                {
                    case GameOverlay.UserPlatform.Id.Steam:
                        showSteam.value = true;                    
                        break;
                    case GameOverlay.UserPlatform.Id.PS4:
                        showPS4.value = true;                    
                        break;
                    case GameOverlay.UserPlatform.Id.Xbox:
                        showXbox.value = true;                    
                        break;
                }
            }  
        }
    }

    private void ResetLayout()
    {
        showSteam.value = false;
        showPS4.value = false;
        showXbox.value = false;
    }

    private bool IsFriendInRoom( NetworkRoomListItem item )
    {
        var friends = GameOverlay.Overlay.instance.friends;
        // The player list is a single string, and each friend id is looked for as a substring of
        // it. A null or empty list gives false.
        string roomUsers = item.roomInfo.RoomPlayersList;
        foreach (var f in friends) 
        {
            if (!string.IsNullOrEmpty(roomUsers ))
            {                
                if( roomUsers.Contains(f.id.ToString()) == true )
                    return true;
            }            
        }
        return false;
    }
}

/*
 * Backs one row in a bindable list of players in the room. The row number is fixed when the row is
 * constructed. Fill copies the per-player race fields on every call, but only resolves the display
 * name when the player id changes. The platform icon shows only when cross-platform play is
 * enabled globally and the player's platform calls for an icon.
 */
using SyncMultiplayer;
using UnityEngine;

namespace HUD
{
    public class PlayerInRoomItem : Binding.BaseListElementData
    {
        GameOverlay.PlayerId m_id;

        Binding.StringProperty m_name = new Binding.StringProperty();
        Binding.IntProperty m_number = new Binding.IntProperty();
        Binding.BoolProperty m_self = new Binding.BoolProperty();
        Binding.StringProperty m_result = new Binding.StringProperty();
        Binding.IntProperty m_racePropgress = new Binding.IntProperty();
        Binding.BoolProperty m_disqualified = new Binding.BoolProperty();
        Binding.BoolProperty m_showPlatformIcon = new Binding.BoolProperty();
        Binding.IntProperty m_platform = new Binding.IntProperty();

        public PlayerInRoomItem(int number)
        {
            m_number.value = number;
        }

        public void Fill(GameOverlay.PlayerId id, string nickName, string result, int progress, bool isLocal, bool disqualified)
        {
            // The name lookup is skipped while the same player stays in this row, so repeated Fill
            // calls do not re-filter or re-request the nickname.
            if (m_id != id)
            {
                m_id = id;

                var player = SyncMultiplayer.NetworkController.InstanceGame.FindPlayer(id);
                if (player != null)
                {
                    // A player known to the running network game supplies its already filtered
                    // nickname directly.
                    m_name.value = player.FilteredNickName;
                }
                else
                {
                    // Otherwise the overlay's filtered-text cache returns a value now, and the
                    // callback may overwrite m_name later when filtering finishes.
                    m_name.value = GameOverlay.Overlay.instance.GetFilteredCachedText(GameOverlay.TextFilterType.Nickname, m_id.platform, nickName,
                        filtered =>
                        {
                            m_name.value = filtered;
                        });
                }
            }
            m_result.value = result;
            m_racePropgress.value = progress;
            m_self.value = isLocal;
            m_disqualified.value = disqualified;

            var platform = id.platform;
            m_showPlatformIcon.value = NetworkController.InstanceGame.IsCrossPlatformGloballyEnabled() && GameOverlay.UserPlatform.IsNeedShowLocalPlatformIcon(platform);
            m_platform.value = (int)platform;
        }
    }
}

/*
 * Toggles a multiplayer button panel between expanded and hidden. It picks one of four layouts by
 * also checking whether the minimap is shown, and recomputes the layout when the minimap
 * preference changes.
 */
using Binding;
using Binding.Base;

namespace HUD
{
    public class UIMultiplayerButtonsPanel : BehaviourBindingTarget
    {
        private BoolProperty m_expanded = new BoolProperty();
        private IntProperty m_mode = new IntProperty();

        private enum Mode
        {
            MapExpanded,
            MapHiden,
            Expanded,
            Hiden
        }

        private PrefsModels.GlobalModel m_globals;

        private void RefreshVisibility()
        {
            // For example, minimap shown and panel collapsed gives MapHiden (1); minimap off and
            // panel expanded gives Expanded (2).
            if (m_globals.showMinimap)
                m_mode.value = m_expanded.value ? (int)Mode.MapExpanded : (int)Mode.MapHiden;
            else
                m_mode.value = m_expanded.value ? (int)Mode.Expanded : (int)Mode.Hiden;
        }

        private void Start()
        {
            m_globals = DI.DependencyInjector.Resolve<GamePrefs>().globals;
            RefreshVisibility();
            m_globals.onShowMinimapChanged += RefreshVisibility;
        }
        private void OnDestroy()
        {
            // Detaches the preference handler added in Start.
            m_globals.onShowMinimapChanged -= RefreshVisibility;
        }

        public void Toggle()
        {
            m_expanded.value = !m_expanded.value;
            RefreshVisibility();
        }

    }
}

/// <summary>
/// Shows the design menu and routes to the paint or vinyl screens. On activation it reads the
/// garage 3D view's car to decide which options are allowed. Paint needs the 3D view to be present.
/// Vinyls also need a car that does not mark them unsupported. A disallowed choice shows a message
/// instead of opening its screen.
/// </summary>
public class UIDesignMenuContext : Binding.Base.BaseBindingBehaviourTarget
{
    [ContextDependency]
    GarageCar3dViewContext m_car3dView;
    
    
    Binding.BoolProperty m_vinylsSupport = new Binding.BoolProperty(false);
    Binding.BoolProperty m_paintSupport = new Binding.BoolProperty(false);

    protected override void OnActivate()
    {
        base.OnActivate();

        ShowTopPanel(ETopPanelState.Title, LocalizationKeys.design_title.Localized());
        ShowBottomPanel(new ActionHintData[]
        {
            new ActionHintData { hint = LocalizationKeys.nav_hint_goto_back.Localized(), type = GameInput.ActionType.NavCancelBtnB, action = GoToBack },
            new ActionHintData { hint = LocalizationKeys.nav_hint_select.Localized(), type = GameInput.ActionType.NavSelectBtnA, action = Selection },
        });

        // Both flags are reset on every activation so a previous car's support does not carry
        // over.
        m_vinylsSupport.value = false;
        m_paintSupport.value = false;

        // Unity's object truth test makes both flags stay false when the 3D view is absent or
        // destroyed.
        if (m_car3dView)
        {
            m_car3dView.Set3DModelVisible(true);
            RaceCar vehicle = m_car3dView.GetRaceCar();
            if (vehicle)
            {
                // Vinyl support depends on the car. Paint becomes available whenever the 3D view
                // exists, even if no car is returned.
                m_vinylsSupport.value = !vehicle.vinylsNotSupport;
            }
            m_paintSupport.value = true;
        }
    }

    private void GoToBack()
    {
        // This screen is hidden before the garage is pushed, so going back returns to the garage
        // rather than stacking on top of the design menu.
        Hide();
        owner.Push<UIGarageContext>();
    }

    private void Selection()
    {
        SubmitCurrentSelected();
    }

    public void GoToPaint()
    {
        if (m_paintSupport.value)
        {
            Hide();
            owner.Push<UIPaintCustomizationContext>();
        }
        else
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.paint_not_support.Localized(), 3);
        }
    }

    public void GoVinyls()
    {
        if (m_vinylsSupport.value)
        {
            Hide();
            owner.Push<UIVinylsContext>();
        }
        else
        {
            GUICommonGodVoice.ShowText(LocalizationKeys.vinyls_not_support.Localized(), 3);
        }
    }

    public void GoChevrons()
    {

    }
}

/// <summary>
/// Holds one axis of an input device for the axis list, along with its label texts and latest
/// readings. The constructor fixes a 1280×52 row size and leaves both readings at their defaults.
/// SelectAxis hands the entry back to the owning context when one was given.
/// </summary>
public class AxisListItem : BaseListItem
{
    private UISelectAxisContext m_context;

    public string number;
    public string title;
    public int currentAxis;
    public float currentNormalizedAxis;
    public Rewired.Controller   device;
    public Rewired.Controller.Axis axis;

    public AxisListItem(UISelectAxisContext context, string number, string title, Rewired.Controller.Axis axis, Rewired.Controller device)
    {
        m_context = context;
        this.axis = axis;
        this.device = device;
        this.number = number;
        this.title = title;
        width = 1280;
        height = 52;
    }

    public void SelectAxis()
    {
        if (m_context != null)
        {
            m_context.SelectAxis(this);
        }
    }
}

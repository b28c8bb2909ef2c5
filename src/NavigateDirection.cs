// Index into ElementNavigate's neighbour array (left, up, right, down); None moves nowhere.
public enum NavigateDirection
{
    Left = 0,
    Up = 1,
    Right = 2,
    Down = 3,
    None = 4
}

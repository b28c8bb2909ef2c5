// Marks the data item of a list row (BaseListItem is the common one).
public interface IBaseListItem
{
}

// The list a row controller (BaseItemController<T>) belongs to, found on its parents.
public interface IListView<T>
{
    int GetCount();
    T GetItem(int index);
    void RecalcList();
    // Selects the row; true when this click completes a double click.
    bool OnClick(int index);
    void OnDoubleClick(int index);
}

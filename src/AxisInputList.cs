/*
 * List view pairing axis entries with their row controllers, adding no behaviour.
 */
using Binding;

public class AxisInputList : ListView<AxisListItem, AxisItemController>
{
}

/*
 * A concrete list view pairing input-setting items with their row controllers.
 */
using UnityEngine;

public class SettingsInputList : ListView< InputSettingsListItem, InputSettingsItemController > {}

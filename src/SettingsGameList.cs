/*
 * A concrete list view pairing generic settings items with base settings row controllers.
 */
using UnityEngine;

public class SettingsGameList : ListView<BaseListSettingsItem, BaseSettingsItemController>{}

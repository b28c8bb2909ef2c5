using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Binding.Base;
using Binding.Components;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    // What the player would see, as text: the state, the screens shown, and the top screen's bound values, its lists,
    // the key hints of the bottom bar and the buttons (public methods) a click can reach.
    public static class ScreenPrinter
    {
        private const int ChatLines = 10;
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static string Print()
        {
            StringBuilder text = new StringBuilder();
            BaseState state = States.current;
            text.Append("state: ").Append(state != null ? state.GetType().Name : "none");
            if (States.mainCurrent != state && States.mainCurrent != null)
                text.Append(" over ").Append(States.mainCurrent.GetType().Name);
            text.AppendLine();

            BaseContext top = TopContext();
            List<BaseContext> shown = UnityEngine.Object.FindObjectsOfType<BaseContext>().Where(c => c.isActive && c != top).ToList();
            if (shown.Count > 0)
                text.AppendLine("shown: " + string.Join(", ", shown.Select(c => c.GetType().Name)));
            if (top == null)
                return text.Append("top: none").ToString();

            text.AppendLine("top: " + top.GetType().Name);
            AppendValues(text, top, "  ");
            BaseBindingBehaviourTarget navigated = top as BaseBindingBehaviourTarget;
            if (navigated != null && navigated.selectedItem != null)
                text.AppendLine("  selected: " + navigated.selectedItem.name);
            AppendNestedViews(text, top, "  ");
            // the cars in view, where they are and the decals they wear
            foreach (RaceCar car in UnityEngine.Object.FindObjectsOfType<RaceCar>())
                text.AppendLine("  car " + car.name + " at " + car.transform.position + ", " + VinylSystem.VinylSystemKernel.instance.GetLivery(car.carModel).Count + " decal(s)");
            // the vinyl editor's decal, where it sits on the car and on the screen
            VinylSystem.VinylWrapEditor vinyls = VinylSystem.VinylSystemKernel.instance.editor;
            if (top is UIVinylsEditingContext && vinyls.editingLayer != null)
                text.AppendLine("  decal: at " + vinyls.editingLayer.position + " on the car, " + vinyls.GetScreenSpacePositionOfEditingLayer(Camera.main) + " on the screen");
            UIBaseDialogContext dialog = top as UIBaseDialogContext;
            if (dialog != null)
                text.AppendLine("  dialog buttons: " + string.Join(" | ", dialog.buttons.Select(b => (b.selected.value ? "*" : "") + b.text.value)));
            // the console: its command line and the last lines of its log
            if (top is UIConsoleUGUIContext)
                text.AppendLine("  command line: \"" + ((TMPro.TMP_InputField)top.GetType().GetField("m_commandLine", Fields).GetValue(top)).text + "\"")
                    .AppendLine("  log: " + string.Join(" | ", GameConsole.display.Skip(Math.Max(0, GameConsole.display.Count - 4))));
            foreach (BaseContext overlay in shown.Where(c => c is UITopPanelContext))
                AppendValues(text.AppendLine("  [top panel]"), overlay, "    ");
            // a page shown beside the stack and drawn over the top one (the garage's car catalog), or the main menu's
            // subscription tab: its values and views
            foreach (BaseContext overlay in shown.Where(c => !(c is UITopPanelContext) && !(c is UIBottomPanelContext)
                && c.transform.parent == top.transform.parent && c.transform.GetSiblingIndex() > top.transform.GetSiblingIndex()
                || c is UISubscriptionContext))
            {
                StringBuilder values = new StringBuilder();
                AppendValues(values, overlay, "    ");
                AppendNestedViews(values, overlay, "    ");
                if (values.Length > 0)
                    text.AppendLine("  [" + overlay.GetType().Name + "]").Append(values);
            }

            TMP_InputField typing = UnityEngine.Object.FindObjectsOfType<TMP_InputField>().FirstOrDefault(f => f.isFocused);
            if (typing != null)
                text.AppendLine("  typing into " + typing.name + ": \"" + typing.text + "\"");
            AppendChat(text);
            List<string> hints = UnityEngine.Object.FindObjectsOfType<ActionElementBinding>()
                .Where(h => h.gameObject.activeInHierarchy && !string.IsNullOrEmpty(h.hint.value))
                .Select(h => h.actionType + ": " + h.hint.value).ToList();
            if (hints.Count > 0)
                text.AppendLine("  keys: " + string.Join(" | ", hints));
            text.Append("  buttons: " + string.Join(", ", Buttons(top).Select(m => m.Name).Distinct()));
            if (Engine.guiButtons.Count > 0)
                text.AppendLine().Append("  gui buttons: " + string.Join(" | ", Engine.guiButtons));
            return text.ToString();
        }

        // Calls the button handler named `method` (with one text argument where it takes one) of the top screen, else
        // of a screen shown beside it (top panel, catalog), the last shown first, else of the chat window's views.
        // In the chat window "chat" clicks into the input box, a nick clicks that nick in the lines (arg "right": the
        // right button, for the user menu) and a button of its open menu is pressed by its name.
        public static string Click(string method, string arg)
        {
            BaseContext top = TopContext();
            List<BaseContext> screens = UnityEngine.Object.FindObjectsOfType<BaseContext>().Where(c => c.isActive && c != top)
                .OrderByDescending(c => c.transform.GetSiblingIndex()).ToList();
            if (top != null)
                screens.Insert(0, top);
            UIChatContext chat = UICommon.chat;
            if (chat != null && chat.isActiveAndEnabled)
                screens.AddRange(chat.GetComponentsInChildren<BaseContext>());
            foreach (BaseContext screen in screens)
            {
                MethodInfo handler = Buttons(screen).FirstOrDefault(m => string.Equals(m.Name, method, StringComparison.OrdinalIgnoreCase));
                if (handler == null)
                    continue;
                ParameterInfo[] parameters = handler.GetParameters();
                object[] values = parameters.Length == 0 ? new object[0] : new[] { Argument(arg, parameters[0].ParameterType) };
                try
                {
                    handler.Invoke(screen, values);
                }
                catch (TargetInvocationException e)
                {
                    // As in the engine, an exception in a button's handler is logged and the game goes on.
                    Debug.LogException(e.InnerException);
                }
                return null;
            }
            if (chat != null && chat.isActiveAndEnabled)
            {
                TMPLink.Link link = Part<TMPOutput>(chat, "m_output").GetComponent<TMPLink>().GetLinks().LastOrDefault(l => l.text == method);
                Button button = chat.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == method);
                if (method == "chat")
                    Part<TMP_InputField>(chat, "m_inputField").OnPointerClick(new PointerEventData(EventSystem.current));
                else if (link != null)
                    chat.OnClickLink(link.id, link.text, arg == "right" ? 1 : 0);
                else if (button != null)
                    button.onClick.Invoke();
                if (method == "chat" || link != null || button != null)
                    return null;
            }
            // else the immediate-mode (OnGUI) button of that label
            if (Engine.ClickGUIButton(arg == null ? method : method + " " + arg))
                return null;
            return "no button " + method + " on " + (top != null ? top.GetType().Name : "the screen");
        }

        // Views inside a screen that hold their own bound values (catalog tiles, track tiles, setup tiles, specs):
        // one line each, with the values that show something.
        private static void AppendNestedViews(StringBuilder text, BaseContext screen, string indent)
        {
            foreach (MonoBehaviour view in screen.GetComponentsInChildren<MonoBehaviour>())
            {
                if (view == screen || !(view is BaseBindingBehaviourTarget || view is BehaviourBindingTarget))
                    continue;
                List<string> values = new List<string>();
                for (Type type = view.GetType(); type != typeof(BaseBindingBehaviourTarget) && type != typeof(BehaviourBindingTarget); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(Fields))
                    {
                        object value = field.GetValue(view);
                        if (value == null || !IsProperty(value.GetType()))
                            continue;
                        string shown = Describe(value.GetType().GetProperty("value").GetValue(value));
                        if (shown != "null" && shown != "\"\"" && shown != "False")
                            values.Add((field.Name.StartsWith("m_") ? field.Name.Substring(2) : field.Name) + " = " + shown);
                    }
                }
                string line = string.Join("; ", values);
                if (line.Length > 0)
                    text.Append(indent).Append(view.name).Append(": ").AppendLine(line);
            }
        }

        private static object Argument(string arg, Type type)
        {
            if (type == typeof(bool))
                return arg == "1" || string.Equals(arg, "true", StringComparison.OrdinalIgnoreCase);
            return Convert.ChangeType(arg ?? "0", type, CultureInfo.InvariantCulture);
        }

        private static BaseContext TopContext()
        {
            BaseGameState state = States.current as BaseGameState;
            return state != null && state.contextOwner != null ? state.contextOwner.topContext : null;
        }

        // The chat window when shown: whom the input goes to, its last lines, its open user menu or ignore list.
        private static void AppendChat(StringBuilder text)
        {
            UIChatContext chat = UICommon.chat;
            if (chat == null || !chat.isActiveAndEnabled)
                return;
            TMP_Dropdown target = Part<TMP_Dropdown>(chat, "m_targetDropdown");
            text.AppendLine("  [chat] to " + target.options[target.value].text);
            string[] lines = Part<TMPOutput>(chat, "m_output").GetParsedText().Split('\n');
            foreach (string line in lines.Skip(lines.Length - ChatLines).Where(l => l.Length > 0))
                text.Append("    ").AppendLine(line);
            GameObject menu = Part<GameObject>(chat, "m_userMenu");
            if (menu.activeSelf)
                text.AppendLine("    user menu: " + string.Join(" | ", menu.GetComponentsInChildren<Button>().Select(b => b.name)));
            if (Part<GameObject>(chat, "m_blackList").activeSelf)
                text.AppendLine("    ignore list: " + string.Join(" | ", chat.GetComponentsInChildren<ChatIgnoreItemController>().Select(r => r.nickName.value)));
        }

        private static T Part<T>(object view, string field)
        {
            return (T)PrefabRecipes.GetField(view, field);
        }

        // A button is wired in the screen's prefab to one of its public methods taking nothing or one simple value.
        private static IEnumerable<MethodInfo> Buttons(BaseContext context)
        {
            for (Type type = context.GetType(); type != typeof(BaseBindingBehaviourTarget) && type != typeof(BaseContext) && type != null; type = type.BaseType)
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    if (!method.IsSpecialName && method.ReturnType == typeof(void)
                        && (parameters.Length == 0 || parameters.Length == 1 && (parameters[0].ParameterType.IsPrimitive || parameters[0].ParameterType == typeof(string))))
                        yield return method;
                }
            }
        }

        private static void AppendValues(StringBuilder text, object target, string indent)
        {
            for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Fields))
                {
                    object value = field.GetValue(target);
                    string name = field.Name.StartsWith("m_") ? field.Name.Substring(2) : field.Name;
                    if (value is Binding.ListProperty)
                        AppendList(text, indent, name, (Binding.ListProperty)value);
                    else if (IsListView(value))
                        AppendListView(text, indent, name, value);
                    else if (value != null && IsProperty(value.GetType()))
                        text.Append(indent).Append(name).Append(" = ").AppendLine(Describe(value.GetType().GetProperty("value").GetValue(value)));
                }
            }
        }

        private static void AppendList(StringBuilder text, string indent, string name, Binding.ListProperty list)
        {
            text.Append(indent).Append(name).Append(": ").Append(list.count).Append(" item(s), selected ").AppendLine(list.GetSelectedIndex().ToString());
            for (int i = 0; i < list.count && i < 20; i++)
            {
                StringBuilder row = new StringBuilder();
                AppendValues(row, list[i], "");
                text.Append(indent).Append("  [").Append(i).Append("] ").AppendLine(row.ToString().Replace(Environment.NewLine, "; ").TrimEnd(' ', ';'));
            }
        }

        private static void AppendListView(StringBuilder text, string indent, string name, object view)
        {
            IList items = (IList)view.GetType().GetProperty("items").GetValue(view);
            object selected = view.GetType().GetProperty("selectedIndex").GetValue(view);
            text.Append(indent).Append(name).Append(": ").Append(items.Count).Append(" row(s), selected ").AppendLine(selected.ToString());
            for (int i = 0; i < items.Count && i < 20; i++)
            {
                StringBuilder row = new StringBuilder();
                AppendValues(row, items[i], "");
                if (row.Length == 0)
                    AppendPlainFields(row, items[i]);
                string line = row.ToString().Replace(Environment.NewLine, "; ").TrimEnd(' ', ';');
                BaseListSettingsItem setting = items[i] as BaseListSettingsItem;
                if (setting != null)
                    line = setting.title + " = " + setting.GetCurrentValueTitle();
                InputSettingsListItem bind = items[i] as InputSettingsListItem;
                if (bind != null)
                    line = bind.title + " = " + bind.GetElementName();
                SettingsDeviceItemViewModel device = items[i] as SettingsDeviceItemViewModel;
                if (device != null)
                    line = device.deviceName + " (" + device.deviceType + (device.deviceActived ? ", active)" : ")");
                line = CustomizationRow(items[i]) ?? line;
                text.Append(indent).Append("  [").Append(i).Append("] ").AppendLine(line.Length > 0 ? line : items[i].ToString());
            }
        }

        // Rows of the body kit and dyno lists (plain items without bound values).
        private static string CustomizationRow(object item)
        {
            BodyCategoryItem category = item as BodyCategoryItem;
            if (category != null)
                return string.IsNullOrEmpty(category.target) ? "(back)" : category.title;
            BodyPartItem part = item as BodyPartItem;
            GarageCar3dViewContext garage = UnityEngine.Object.FindObjectOfType<GarageCar3dViewContext>();
            if (part != null)
                return part.part.id + " " + System.IO.Path.GetFileName(part.part.prefab) + " " + part.price + (part.locked ? " locked" : "")
                    + (garage != null && garage.shownLook != null && garage.shownLook.parts.Contains(part.part.id) ? " on the car" : "");
            DynoParamsItemViewModel parameter = item as DynoParamsItemViewModel;
            if (parameter != null)
                return parameter.controller == null ? "-" : parameter.title + " = " + parameter.outputValue + " " + parameter.units;
            return null;
        }

        // A data row without bound properties: its public fields of simple values.
        private static void AppendPlainFields(StringBuilder text, object item)
        {
            foreach (FieldInfo field in item.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (field.FieldType.IsPrimitive || field.FieldType.IsEnum || field.FieldType == typeof(string))
                    text.Append(field.Name).Append(" = ").Append(Describe(field.GetValue(item))).Append("; ");
            }
        }

        private static bool IsProperty(Type type)
        {
            for (; type != null; type = type.BaseType)
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Property<>))
                    return true;
            return false;
        }

        private static bool IsListView(object value)
        {
            for (Type type = value != null ? value.GetType() : null; type != null; type = type.BaseType)
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ListView<,>))
                    return true;
            return false;
        }

        private static string Describe(object value)
        {
            if (value == null)
                return "null";
            if (value is UnityEngine.Object)
                return ((UnityEngine.Object)value) ? ((UnityEngine.Object)value).name : "null";
            if (value is float)
                return ((float)value).ToString("0.###", CultureInfo.InvariantCulture);
            if (value is string)
                return "\"" + value + "\"";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine.UI;

// Message boxes: dialog contexts pushed on the given context owner, else on the current state's. The dialog's title
// shows the message; each button first closes the dialog, then runs its action. B/cancel runs the cancel action.
public static class UIMessageBox
{
    // Two buttons: cancel, then ok.
    public static UIBaseDialogContext ShowQuestion(string text, Action onCancel, string cancelText, Action onOk, string okText, ContextOwner owner = null)
    {
        return Show(owner, text, onCancel,
            new DialogButtonData { text = cancelText, action = onCancel },
            new DialogButtonData { text = okText, action = onOk });
    }

    // The given buttons; onClose runs on cancel (B).
    public static UIBaseDialogContext ShowDialog(string text, Action onClose, params DialogButtonData[] buttons)
    {
        return Show(null, text, onClose, buttons);
    }

    // Three buttons: cancel, then two choices.
    public static UIBaseDialogContext ShowComplexDialog(string text, Action onCancel, string cancelText, Action onFirst, string firstText,
        Action onSecond, string secondText, ContextOwner owner = null)
    {
        return Show(owner, text, onCancel,
            new DialogButtonData { text = cancelText, action = onCancel },
            new DialogButtonData { text = firstText, action = onFirst },
            new DialogButtonData { text = secondText, action = onSecond });
    }

    // One button.
    public static UIBaseDialogContext ShowMode0(string text, string caption, bool allowClose, string buttonText, Action onClick, ContextOwner owner = null)
    {
        owner = GetOwner(owner);
        if (owner == null)
            return null;

        UIBaseDialogContext dialog = PushDialog<UIBaseDialogContext>(owner);
        dialog.title.value = Join(caption, text);
        Build(dialog, allowClose, onClick, new[] { new DialogButtonData { text = buttonText, action = onClick } });
        return dialog;
    }

    // An OK box. Callers pass either (text, caption, onceKey, owner) or ("", text, caption): an empty first
    // argument means the second is the text and the third the caption. onceKey names a '#' console variable that
    // remembers the hint was shown, so it shows only once.
    public static UIBaseDialogContext ShowHint(string text, string caption = "", string onceKey = null, ContextOwner owner = null)
    {
        if (string.IsNullOrEmpty(text))
        {
            text = caption;
            caption = onceKey;
            onceKey = null;
        }

        if (!string.IsNullOrEmpty(onceKey))
        {
            if (GameConsole.Bool[onceKey])
                return null;
            GameConsole.Bool[onceKey] = true;
            GameConsole.Save();
        }

        return Show(owner, Join(caption, text), null,
            new DialogButtonData { text = LocalizationKeys.Ok.Localized(), action = null });
    }

    public static UIInputDialogContext ShowInputDialog(string title, string text, string placeHolder, Action onCancel, string cancelText,
        Action<string> onOk, string okText)
    {
        return ShowInputDialog(title, text, placeHolder, null, onCancel, cancelText, onOk, okText);
    }

    // A text field with cancel and ok; ok gets the text typed.
    public static UIInputDialogContext ShowInputDialog(string title, string text, string placeHolder, InputField.ContentType? contentType,
        Action onCancel, string cancelText, Action<string> onOk, string okText)
    {
        ContextOwner owner = GetOwner(null);
        if (owner == null)
            return null;

        UIInputDialogContext dialog = PushDialog<UIInputDialogContext>(owner);
        dialog.title.value = title;
        if (contentType.HasValue)
            dialog.contentType = contentType.Value;
        dialog.text = text ?? string.Empty;
        dialog.placeHolder = placeHolder;

        Build(dialog, true, onCancel, new[]
        {
            new DialogButtonData { text = cancelText, action = onCancel },
            new DialogButtonData { text = okText, action = () => onOk.SafeCall(dialog.text) }
        });
        return dialog;
    }

    // Content that needs a subscription: cancel, or open the subscription screen.
    public static UIBaseDialogContext ShowSubscriptionDialog(ContextOwner owner)
    {
        owner = GetOwner(owner);
        if (owner == null)
            return null;
        return Show(owner, LocalizationKeys.subscription_required.Localized(), null,
            new DialogButtonData { text = LocalizationKeys.Cancel.Localized(), action = null },
            new DialogButtonData { text = LocalizationKeys.subs_subscribe.Localized(), action = () => owner.HideStackAndPush<UISubscriptionContext>() });
    }

    // Content of a DLC the player does not own: cancel, or open the DLC's store page.
    public static UIBaseDialogContext ShowDLCDialog(ContextOwner owner, string text, GameOverlay.DLCCode dlcCode)
    {
        return Show(owner, string.IsNullOrEmpty(text) ? LocalizationKeys.dlc_required.Localized() : text, null,
            new DialogButtonData { text = LocalizationKeys.Cancel.Localized(), action = null },
            new DialogButtonData { text = LocalizationKeys.buy_dlc.Localized(), action = () => GameOverlay.Overlay.instance.ShowBuyDLCPage(dlcCode) });
    }

    private static UIBaseDialogContext Show(ContextOwner owner, string text, Action onCancel, params DialogButtonData[] buttons)
    {
        owner = GetOwner(owner);
        if (owner == null)
            return null;

        UIBaseDialogContext dialog = PushDialog<UIBaseDialogContext>(owner);
        dialog.title.value = text;
        Build(dialog, true, onCancel, buttons);
        return dialog;
    }

    // allowClose: B/cancel closes the dialog and runs onCancel; otherwise only a button closes it.
    private static void Build(UIBaseDialogContext dialog, bool allowClose, Action onCancel, DialogButtonData[] buttons)
    {
        List<DialogButtonData> data = new List<DialogButtonData>();
        foreach (DialogButtonData button in buttons ?? new DialogButtonData[0])
        {
            if (button == null)
                continue;
            Action action = button.action;
            data.Add(new DialogButtonData
            {
                text = button.text,
                action = () =>
                {
                    dialog.Hide();
                    action.SafeCall();
                }
            });
        }

        if (dialog.btnsContainer == null)
            dialog.btnsContainer = dialog.transform;

        dialog.allowClose.value = allowClose;
        dialog.actionCancel = null;
        if (allowClose)
        {
            dialog.actionCancel = () =>
            {
                dialog.Hide();
                onCancel.SafeCall();
            };
        }
        dialog.BuildDialog(data.ToArray());
    }

    // One dialog of a type at a time: a new message box replaces the one shown (closed without running its actions),
    // so it opens afresh with its first button selected.
    private static T PushDialog<T>(ContextOwner owner) where T : UIBaseDialogContext
    {
        T shown = owner.Get<T>();
        if (shown != null && shown.GetType() == typeof(T) && shown.isActive)
            shown.Hide();
        return owner.Push<T>();
    }

    private static ContextOwner GetOwner(ContextOwner owner)
    {
        if (owner != null)
            return owner;

        BaseGameState state = States.current as BaseGameState;
        if (state != null && state.contextOwner != null)
            return state.contextOwner;

        GameLog.Print(AlertLevel.Error, "UI", "UIMessageBox: no context owner to show the dialog on");
        return null;
    }

    private static string Join(string caption, string text)
    {
        if (string.IsNullOrEmpty(caption))
            return text;
        if (string.IsNullOrEmpty(text))
            return caption;
        return caption + "\n" + text;
    }
}

/*
 * Shows an info dialog once per game version. Show pushes it only when the stored newsInfoVersion
 * differs from GameVersion.version and no active instance exists. Either button records the
 * current version, so the dialog doesn't return until the version changes. While it is open,
 * navigation input is off, and the chat is hidden after half a second.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using DI;
using UnityEngine.UI;
using Binding.Base;
using PrefsModels;

[GameHotkeyBlocker(true)]
public class UIInfoDialogContext : UIBaseDialogContext {
   protected override void OnActivate()
   {
      base.OnActivate();
      indexNavigation.value = 0;
      BringForwardByDepth();

      NavigationInputModule.instance.enabled = false;

      StartCoroutine(WaitChat());
   }

   protected override void OnDeactivate()
   {
      NavigationInputModule.instance.enabled = true;
      base.OnDeactivate();
   }
   System.Collections.IEnumerator WaitChat()
   {
      yield return new WaitForSeconds(0.5f);
      if (UICommon.chat) UICommon.chat.SetVisible(false);
   }

   void Save()
   {
      var globals = DependencyInjector.Resolve<GamePrefs>().globals;
      globals.newsInfoVersion = GameVersion.version;
   }

   [GameHotkey(GameInput.ActionType.NavSelectBtnA, false, false)]
   public override void OnClickOk()
   {
      Save();
      Hide();
      base.OnClickOk();
   }

   [GameHotkey(GameInput.ActionType.NavCancelBtnB, false, false)]
   public override void OnClickCancel()
   {
      Save();
      // The cancel callback runs before the dialog hides.
      actionCancel.SafeCall();
      Hide();
      base.OnClickCancel();
   }

   public static void Show(ContextOwner owner)
   {
      if (owner == null)
      {
         UIUtils.LogNullReference("UIInfoDialog.Show", "owner");
         return;
      }

      var gameprefs = DependencyInjector.Resolve<GamePrefs>();
      if (gameprefs.globals.newsInfoVersion != GameVersion.version)
      {
         var info = owner.Get<UIInfoDialogContext>();
         if( info != null && info.gameObject.activeSelf ) return;

         info = owner.Push<UIInfoDialogContext>();
         info.BringForwardByDepth();
      }
   }
}

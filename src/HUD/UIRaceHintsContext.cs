/*
 * Shows a row of input hints, each a pooled prefab instance bound to a text, an input action and a
 * callback. ShowHints reuses the owner's active hints context or adds one, then Show clears it and
 * adds one element per action. A static activeInstance points at the most recently enabled
 * instance, and only that same instance clears it on disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Binding.Components;
using UnityEngine;
using Binding.Base;

namespace HUD
{
	public class UIRaceHintsContext : BaseBindingBehaviourTarget
	{
		/// <summary>
		/// Set in OnEnable and cleared in OnDisable. If two are enabled at once it holds the later
		/// one, and a warning is logged.
		/// </summary>
		public static UIRaceHintsContext activeInstance { get; private set; }
		public static void ShowHints(ContextOwner owner, ICollection<ActionHintData> actions)
		{
			UIRaceHintsContext hintsContext = null;
			// An already active context is reused, so repeated calls replace its hints instead of
			// stacking contexts.
			if (!owner.IsActive<UIRaceHintsContext>())
			{
				hintsContext = owner.Add<UIRaceHintsContext>();
			}
			else
			{
				hintsContext = owner.Get<UIRaceHintsContext>();
			}
			hintsContext.Show(actions);
		}
		/// <summary> Префаб компонента, который умеет отображать хинт в UI для клавиатуры и геймпада </summary>
		[SerializeField] private ActionElementBinding m_prefabHint;
		/// <summary> Объект, куда инстанциировать хинты </summary>
		[SerializeField] private Transform m_hintsContainer;
		/// <summary>
		/// Hint elements are allocated from this pool and released back to it by Clear and
		/// RemoveElement.
		/// </summary>
		private AEBPool m_aebPool = new AEBPool();


		private void Awake()
		{
			if (m_hintsContainer == null)
			{
				// Without an assigned container, hints are created under this object.
				m_hintsContainer = transform;
			}
		}

		private void OnEnable()
		{
			if (activeInstance != null)
			{
				Debug.LogWarning("UIRaceHitContext multiply active");
			}
			activeInstance = this;
		}

		private void OnDisable()
		{
			// The identity check keeps a newer instance registered when an older one is disabled
			// after it.
			if (activeInstance == this)
			{
				activeInstance = null;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		protected override void OnActivate()
		{
			base.OnActivate();
			BringForwardByDepth();
		}

		protected override void OnDeactivate()
		{
			base.OnDeactivate();
		}

		public void Show(ICollection<ActionHintData> actions)
		{
			Clear();
			foreach (var action in actions)
			{
				AddElement(action.hint, action.type, action.action);
			}
		}

		private ActionElementBinding InstantiateHint(string hint, GameInput.ActionType actionType, Action action)
		{
			// With no prefab assigned no hint is created, and AddElement returns null to its
			// caller.
			if (m_prefabHint == null)
			{
				return null;
			}
			var newHint = m_aebPool.AllocateNext(m_prefabHint.gameObject, m_hintsContainer);
			// Data is bound only when the pool returned an element.
			if (newHint != null)
			{
				newHint.SetData(hint, actionType, action);
			}
			return newHint;
		}

		public void Clear()
		{
			m_aebPool.Clear();
		}

		public void RemoveElement(ActionElementBinding hint)
		{
			m_aebPool.ReleaseElement(hint);
		}

		public ActionElementBinding AddElement(string hintText, GameInput.ActionType typeAction, Action action)
		{
			return InstantiateHint(hintText, typeAction, action);
		}
	}
}

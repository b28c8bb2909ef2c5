/*
 * Binds one track sub-item to a set of UI properties. SetItem links the controller and the item
 * both ways, detaching any previous item first. It then sets visibility and copies the item's
 * fields into the properties through UpdateItem. Clicks are forwarded to the linked item, if there
 * is one.
 */
using Binding;
using Binding.Base;
using UnityEngine;
using UnityEngine.UI;

public class TrackSubItemController : BaseBindingBehaviourTarget
{
		/// <summary>
		/// Each property mirrors one field of the linked item and is refreshed only by UpdateItem.
		/// </summary>
		public Binding.Base.Property<Sprite> iconMap = new SpriteProperty();
		public Binding.Base.Property<string> nameMap = new StringProperty();
		public Binding.Base.Property<string> dlcName = new StringProperty();
		public Binding.Base.Property<Sprite> cupSprite = new SpriteProperty();
		public Binding.Base.Property<string> goldLimit = new StringProperty();
		public Binding.Base.Property<string> silverLimit = new StringProperty();
		public Binding.Base.Property<string> bronzeLimit = new StringProperty();
		public Binding.Base.Property<string> bestResult = new StringProperty();
		public Binding.Base.Property<int> coinsValue = new IntProperty();
		public Binding.Base.Property<string> discountPrice = new StringProperty();
		public Binding.Base.Property<bool> locked = new BoolProperty();
		public Binding.Base.Property<bool> lockedByDLC = new BoolProperty();
		public Binding.Base.Property<bool> lockedByLevel = new BoolProperty();
		public Binding.Base.Property<bool> lockedBySubscription = new BoolProperty();
		public Binding.Base.Property<string> text = new StringProperty();
		public Binding.Base.Property<int> cupIndex = new IntProperty();
		public Binding.Base.Property<bool> visibleElement = new BoolProperty();
		public Binding.Base.Property<bool> isReverse = new BoolProperty();
		public Binding.Base.Property<bool> isCompleteEvent = new BoolProperty();


		public void OnClick()
		{
				// The null-conditional call makes clicks with no linked item do nothing.
				m_subItem?.OnClick();
		}

		public void OnDoubleClick()
		{
				m_subItem?.OnDoubleClick();
		}

		public void SetItem(TrackSubItem listItem)
		{
				// Clearing the old item's back reference stops it from updating a controller that
				// now shows a different item.
				if (m_subItem != null)
				{
						m_subItem.trackSubItemController = null;
				}
				m_subItem = listItem;
				if (m_subItem != null)
				{
						m_subItem.trackSubItemController = this;
				}
				// Passing null hides the element; UpdateItem then does nothing, so the properties
				// keep the last item's values.
				visibleElement.value = listItem != null;
				UpdateItem();
		}

		public void UpdateItem()
		{
				// Fields are copied only when an item is linked and visible; otherwise the
				// properties are left unchanged.
				if (m_subItem != null && visibleElement.value)
				{
						isCompleteEvent.value = m_subItem.isCompleteEvent;
						dlcName.value = m_subItem.dlcName;
						iconMap.value = m_subItem.sprite;
						nameMap.value = m_subItem.name;
						goldLimit.value = m_subItem.goldLimit;
						silverLimit.value = m_subItem.silverLimit;
						bronzeLimit.value = m_subItem.bronzeLimit;
						bestResult.value = m_subItem.bestResult;
						lockedByLevel.value = m_subItem.isLockedByLevel;
						lockedByDLC.value = m_subItem.isLockedByDLC;
						lockedBySubscription.value = m_subItem.isLockedBySubscription;
						locked.value = m_subItem.locked;
						coinsValue.value = m_subItem.coinsValue;
						text.value = m_subItem.text;
						cupIndex.value = m_subItem.cupIndex;
						isReverse.value = m_subItem.isReverse;
						discountPrice.value = m_subItem.discountedPriceText;
				}
		}

		/// <summary>
		/// The currently linked item, null when the element is empty.
		/// </summary>
		private TrackSubItem m_subItem;
}

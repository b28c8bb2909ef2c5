/*
 * Keeps an on-screen list of timed notifications behind a static instance set in Awake. Add
 * appends an item and, once the list holds MAX_COUNT, first drops the oldest. Each item runs a
 * coroutine that fades it in, holds it, fades it out and finally marks it dead, and Update removes
 * dead items.
 */
using System;
using Binding;
using Binding.Base;
using UnityEngine;

namespace HUD
{
    public class UINotifications : Binding.Base.BehaviourBindingTarget
    {
        public static UINotifications instance { get; private set; }

        [SerializeField] private int MAX_COUNT = 10;

        private ListProperty m_list = new ListProperty();

        private void Awake()
        {
            instance = this;
        }
        private void OnDestroy()
        {
            // Stops the coroutines of items still on screen when the list goes away.
            m_list.ForEach<NotificationItem>(x => x.Release());
        }

        public void Add(string text, Color color, Func<bool> func = null)
        {
            // When full, the oldest item at index 0 has its coroutine stopped before it is
            // removed.
            if (m_list.count == MAX_COUNT)
            {
                m_list.GetByIndex<NotificationItem>(0).Release();
                m_list.RemoveAt(0);
            }
            NotificationItem item = new NotificationItem(text, color, func);
            m_list.Add(item);
        }

        private void Update()
        {
            for(int i = 0;  i < m_list.count; i++)
            {
                // Stepping the index back after a removal keeps the item that shifts into slot i
                // from being skipped.
                if (m_list.GetByIndex<NotificationItem>(i).isDie)
                    m_list.RemoveAt(i--);
            }
        }

        private class NotificationItem : Binding.BaseListElementData
        {
            public bool isDie { get; private set; }
            public AlphaFadeProperty alpha = new AlphaFadeProperty();

            private StringProperty m_text = new StringProperty();
            private ColorProperty m_color = new ColorProperty(Color.white);
            private System.Collections.IEnumerator m_coroutine;
            private float m_startTime;

            public NotificationItem(string text, Color color, Func<bool> func = null)
            {
                m_text.value = text;
                m_color.value = color;
                // The coroutine starts as soon as the item is built, before it is added to the
                // list.
                m_coroutine = TimeController.RunCoroutine(LiveItem(func));

                m_startTime = Time.unscaledTime;
            }

            public void Update()
            {
                if (!isDie)
                    isDie = Time.unscaledTime > m_startTime + 100; // в случае самого худшего - будет все равно, дабы коллекция обновлялась
            }

            public void Release()
            {
                if(m_coroutine != null)
                {
                    TimeController.RemoveCoroutine(m_coroutine);
                    m_coroutine = null;
                }
            }

            private System.Collections.IEnumerator LiveItem(Func<bool> func)
            {
                // Alpha is forced to zero first, and the fade-in to full opacity over 0.2 seconds
                // starts one frame later.
                alpha.SetForce(0f);

                yield return null;
                alpha.fadeTime = 0.2f;
                alpha.value = 1f;

                // With a condition the item stays visible while func returns true; without one it
                // stays for 6 seconds of real time.
                if (func != null)
                    yield return new WaitWhile(func);
                else
                    yield return new WaitForSecondsRealtime(6);

                alpha.fadeTime = 2f;
                alpha.value = 0f;

                // Waits out the 2-second fade before the item is flagged for removal.
                yield return new WaitForSecondsRealtime(2);

                isDie = true;
            }
        }
    }
}

/*
 * Switches between tab pages. Each tab has an optional toggle, a content panel, an optional canvas
 * group, and begin and complete events for showing and hiding. SetTabNow switches at once, while
 * SetActiveTab slides the old page out, then the new page in, with pointer input disabled. Turning
 * a toggle on in the group calls SetActiveTab for that tab. The current index is shared by both
 * paths and is updated only when the new page begins to show.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BookStore
{
    public class Tabs : MonoBehaviour
    {
        public ToggleGroup group;
        public Tab[] tabs;
        public int defaultTab;
        public AudioClip swipeSound;

        /// <summary>
        /// Horizontal distance a page travels while sliding out or in.
        /// </summary>
        public float deltaX = 1024f;

        /// <summary>
        /// -1 means no tab has been shown yet, so the first SetActiveTab skips the hide animation.
        /// </summary>
        int currentTab = -1;

        public int CurrentTab { get { return currentTab;} }

        [Serializable]
        public class Tab
        {
            public Toggle button;
            public RectTransform content;
            public CanvasGroup canvasGroup;
            public UnityEvent beginShow;
            public UnityEvent completeShow;
            public UnityEvent beginHide;
            public UnityEvent completeHide;
        }

        void Start()
        {
            foreach (var tab in tabs)
            {
                if (tab.button != null) tab.button.onValueChanged.AddListener(OnChangedToggle);
            }
            SetTabNow(defaultTab);
        }
        

        /// <summary>
        /// Only a toggle turning on acts. Its index is found by matching the group's active toggle;
        /// if none matches, FindIndex gives -1, which SetActiveTab ignores.
        /// </summary>
        public void OnChangedToggle(bool isChecked)
        {
            if (isChecked)
            {
                var activeToggle = group.GetActive();
                SetActiveTab(Array.FindIndex(tabs, new Predicate<Tab>((tab) => { return tab.button == activeToggle; })));
            }
        }

        public void SetTabNow(int index)
        {
            // Switching to the current tab does nothing, so toggling its button again never reruns
            // its events. currentTab is set first, so the toggle turned on here starts no animated
            // switch.
            if (currentTab == index) return;
            currentTab = index;
            int i = 0;
            foreach (var tab in tabs)
            {
                // Every page is put back at its resting position before only the chosen one is
                // enabled.
                tab.content.transform.localPosition = Vector3.zero;
                if (tab.button != null) tab.button.isOn = (i == index);
                if (i == index)
                {
                    // Both show events fire at once, and no hide events fire for the page being
                    // left.
                    if (tab.beginShow != null) tab.beginShow.Invoke();
                    if (tab.completeShow != null) tab.completeShow.Invoke();
                    // A tab hidden by SetActiveTab was faded out.
                    if (tab.canvasGroup != null) tab.canvasGroup.alpha = 1f;
                    tab.content.gameObject.SetActive(true);
                }
                else
                {
                    tab.content.gameObject.SetActive(false);
                }
                i++;
            }
        }

        /// <summary>
        /// Only sets toggle states. A toggle turned on this way raises its change event, which
        /// starts an animated switch through OnChangedToggle.
        /// </summary>
        public void SetTabToogle(int index)
        {
            for (int i = 0; i < tabs.Length; i++)
            {
                Tab tab = tabs[i];
                if (tab.button != null) tab.button.isOn = (i == index);
            }
        }

        public void SetActiveTab(int index)
        {
            // Out-of-range and repeated indexes are ignored.
            if (currentTab == index || index < 0 || index >= tabs.Length) return;

            EventSystem es = EventSystem.current;
            // Pointer input stays off for the whole switch and is turned back on only when the
            // show animation completes.
            if (es != null) es.enabled = false;

            Tab tabShow = tabs[index];
            if (tabShow.canvasGroup != null)
            {
                tabShow.canvasGroup.alpha = 0f;
                tabShow.content.gameObject.SetActive(true);
            }

            System.Action show = new System.Action(() =>
            {
                // The old index is captured before currentTab changes, so its completeHide can
                // fire after the new page finishes.
                int oldTab = currentTab;
                currentTab = index;
                var rtContent = tabShow.content;
                rtContent.gameObject.SetActive(true);
                rtContent.localPosition = new Vector3(deltaX, 0f);

                if (swipeSound != null) this.PlaySound(swipeSound);

                // The factor runs from 1 to 0. With deltaX 1024, the page starts 1024 to the right
                // at alpha 0 and ends at its resting position at alpha 1.
                Tween.Value(0.3f, 0.05f).From(1f).To(0f).OnUpdate((f) =>
                {
                    rtContent.anchoredPosition = new Vector3(f * deltaX, 0f);

                    if (tabShow.canvasGroup != null) tabShow.canvasGroup.alpha = 1f - f;
                }).OnComplete(() =>
                {
                    if (tabShow.completeShow != null) { tabShow.completeShow.Invoke(); }

                    // When no tab was shown before, oldTab is -1 and no hide event fires.
                    if (oldTab >= 0 && tabs[oldTab].completeHide != null) { tabs[oldTab].completeHide.Invoke(); }
                    if (es != null) es.enabled = true;

                }).Ease(Tween.Ease.easeOutQuart).RealTime.Start();
            });

            // The event order is: beginShow of the new tab, beginHide of the old one, the
            // slide-out, the slide-in, completeShow of the new tab, then completeHide of the old
            // one.
            if (tabs[index].beginShow != null) tabs[index].beginShow.Invoke();
            if (currentTab >= 0)
            {
                var tab = tabs[currentTab];
                if (tab.beginHide != null) tab.beginHide.Invoke();

                var rtContent = tabs[currentTab].content;

                if (swipeSound != null) this.PlaySound(swipeSound);

                Tween.Value(0.3f, 0.012f).OnUpdate((f) =>
                {
                    // The old page moves right by f times deltaX and fades as f grows.
                    rtContent.localPosition = new Vector3(f * deltaX, 0f);
                    if (tab.canvasGroup != null) tab.canvasGroup.alpha = 1f - f;
                }).OnComplete(() =>
                {
                    // The old page is disabled before the new one starts sliding in.
                    rtContent.gameObject.SetActive(false);
                    show();
                }).Ease(Tween.Ease.easeInQuart).RealTime.Start();
            }
            else
            {
                show();
            }
        }
    }
}

/*
 * Implements an alert window with OK and cancel labels and a callback for each. The show overloads
 * store the callbacks, and every path that closes or disables the window clears them. Each
 * callback runs at most once for a show. Hide runs the stored cancel callback if there is one,
 * otherwise the stored OK callback. So closing the window any other way still acts as if a button
 * had been pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace BookStore.EVMETOR
{
    public class WindowAlert : WindowBase
    {
        public Text lblOk;
        public Text lblCancel;
        public Text lblTitle;
        public Text lblWindowTitle;

        /// <summary>
        /// The pending callbacks for the current show; null after a button click, a Hide or a
        /// disable.
        /// </summary>
        protected Action actionOk;
        protected Action actionCancel;

        public virtual void Show(string okText, string cancelText, string titleText, string titleWindowText, Action actionOk = null,
                                 Action actionCancel = null, Action onComplete = null)
        {
            // The window title label is optional; null or empty text clears it.
            if(lblWindowTitle != null) lblWindowTitle.text = string.IsNullOrEmpty(titleWindowText) ? string.Empty : titleWindowText;
            Show(okText, cancelText, titleText, actionOk, actionCancel, onComplete);
        }   
        public virtual void Show(string okText, string cancelText, string titleText, Action actionOk = null, 
                                 Action actionCancel = null, Action onComplete = null)
        {
            // The base window is shown first, then the labels and callbacks are filled. A null or
            // empty text clears its label.
            base.Show(onComplete);
            if (lblOk != null) lblOk.text = String.IsNullOrEmpty(okText) ? string.Empty : okText;
            if (lblCancel != null) lblCancel.text = String.IsNullOrEmpty(cancelText) ? string.Empty : cancelText;
            if (lblTitle != null) lblTitle.text = String.IsNullOrEmpty(titleText) ? string.Empty : titleText;
            this.actionOk = actionOk;
            this.actionCancel = actionCancel;
        }

        /// <summary>
        /// This overload leaves all labels as they are and sets only the callbacks and the
        /// inherited onClose.
        /// </summary>
        public virtual void Show(Action actionOk = null, Action actionCancel = null, Action onClose = null)
        {
            base.Show((Action)null);
            this.onClose = onClose;
            this.actionOk = actionOk;
            this.actionCancel = actionCancel;
        }

        public virtual void BtnOkClick()
        {
            if(actionOk != null) actionOk.Invoke();
            // Both callbacks are cleared before Hide, so Hide does not run the OK or cancel
            // callback a second time.
            actionOk = null;
            actionCancel = null;
            Hide();
        }

        public virtual void BtnCancelClick()
        {
            if(actionCancel != null) actionCancel.Invoke();
            actionOk = null;
            actionCancel = null;
            Hide();
        }

        /// <summary>
        /// Disabling drops any pending callbacks, so a later show starts without stale actions.
        /// </summary>
        protected override void OnDisable() 
        {
            base.OnDisable();
            actionOk = null;
            actionCancel = null;
        }

        public override void Hide()
        {
            // The cancel callback wins when both are set. A window shown with only an OK callback
            // runs it on any Hide.
            if(actionCancel != null)
            {
                actionCancel();
                actionCancel = null;
            }
            else if(actionOk != null)
            {
                actionOk();
                actionOk = null;
            }
            base.Hide();
        }
    }
}

/*
 * One form of the account panel. Its buttons call ButtonClick, which forwards the action and this
 * view to the actionButton callback set by Registration, and errors are shown or hidden through an
 * AlertError.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BookStore.EVMETOR;
using Store.Profile;

namespace BookStore
{
    public class RegistrationView : MonoBehaviour
    {
        [Serializable]
        public enum ActionType { Registration, Login, ForgotPassword, ShowRegistration, ShowLogin, ShowLoginForgotPassword }

        public RectTransform rectTransform;
        public AlertError alertError;
        public Registration.Status viewType;
        public InputField inputEmail;
        public InputField inputPassword;
        public Text textID;
        public Text textEmail;
        public RegistrationViewButton[] buttons;

        public System.Action<ActionType, RegistrationView> actionButton;

        /// <summary>
        /// The RectTransform is looked up on first use if none was assigned, and its rect height
        /// sizes the panel's layout.
        /// </summary>
        public float GetHeight()
        {
            if (rectTransform == null)
                rectTransform = GetComponent<RectTransform>();
            return rectTransform.rect.height;
        }

        void Awake()
        {
            if (buttons != null)
            {
                foreach (RegistrationViewButton button in buttons)
                {
                    button.action = ButtonClick;
                }
            }

            // Editing either field clears the shown error.
            if (inputEmail != null)
            {
                inputEmail.onValueChanged.AddListener((val) => ShowError(string.Empty));
            }
            if (inputPassword != null)
            {
                inputPassword.onValueChanged.AddListener((val) => ShowError(string.Empty));
            }
        }

        /// <summary>
        /// Every enable hides a leftover error at once and shows the current user ID.
        /// </summary>
        void OnEnable()
        {
            if (alertError != null)
                alertError.HideErrorFast();

            if (textID != null)
                textID.text = UserPreferences.instance.UserID;
        }

        /// <summary>
        /// Ignored until a handler is assigned.
        /// </summary>
        void ButtonClick(ActionType type)
        {
            if (actionButton != null)
                actionButton(type, this);
        }

        /// <summary>
        /// An empty or null text hides the error; without an AlertError nothing happens.
        /// </summary>
        public void ShowError(string text)
        {
            if (alertError == null) return;

            if (string.IsNullOrEmpty(text))
                alertError.HideError();
            else
                alertError.ShowError(text);
        }
    }
}

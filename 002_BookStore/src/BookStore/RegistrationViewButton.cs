/*
 * Hooks a button's click to the action callback with this object's ActionType, using a Button if
 * present and otherwise a CustomButtonColor.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BookStore.UI;

namespace BookStore
{

    public class RegistrationViewButton : MonoBehaviour
    {
        public RegistrationView.ActionType type;
        public System.Action<RegistrationView.ActionType> action;

        void Awake()
        {
            var button = GetComponent<Button>();
            if (button != null)
            {
                // The callback is read at click time, so it may be assigned after this Awake; a
                // click before then is ignored.
                button.onClick.AddListener(() =>
                    {
                        if (action != null)
                            action(type);
                    });
                return;
            }

            var customButton = GetComponent<CustomButtonColor>();
            if (customButton != null)
            {
                customButton.onClick.AddListener(() =>
                    {
                        if (action != null)
                            action(type);
                    });
            }
        }
    }
}

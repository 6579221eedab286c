/*
 * Holds the input fields and texts of an authentication form. Each time the object is enabled it
 * empties the email, password, name and error fields and turns the notification toggle back on.
 * ShowError writes a message into the error text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BookStore
{
    public class AuthenticationView : MonoBehaviour
    {
        public InputField email;
        public InputField password;
        public InputField userName;
        public Toggle sendNotification;
        public Text errorText;
        public Text infoText;

        void OnEnable()
        {
            if (email != null)
                email.text = string.Empty;

            if (password != null)
                password.text = string.Empty;

            if (userName != null)
                userName.text = string.Empty;

            if (errorText != null)
                errorText.text = string.Empty;

            if (sendNotification != null)
                sendNotification.isOn = true;
        }

        public void ShowError(string error)
        {
            if (errorText != null)
            {
                errorText.text = error;
            }
        }
    }
}

/*
 * Drives the account panel, a set of RegistrationView forms shown one at a time according to
 * CurentStatus, whose buttons report back through ViewAction. ViewAction either switches the
 * visible form or runs SignUp, SignIn or ForgotPassword. Each of these checks connectivity and
 * input, shows the loading view and calls AccountManager; in the callback it either reports errors
 * on the form or refreshes books and coins and calls ResetViews. ResetViews picks Registered when
 * UserPreferences reports a signed-in user and Registration otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BookStore.UI;
using Store.Profile;
using Store.Purchase;
using I2.Loc;

namespace BookStore
{
    public class Registration : MonoBehaviour
    {
        public enum Status { Registration, Login, ForgotPassword, Registered }
        // No status until Awake sets the first one, so its views are shown.
        Status curentStatus = (Status)(-1);
        /// <summary>
        /// Setting a new value activates every view whose viewType matches and deactivates the
        /// rest; setting the current value again does nothing, so views change only on a real
        /// change.
        /// </summary>
        public Status CurentStatus
        {
            get { return curentStatus; }
            set
            {
                if (curentStatus != value)
                {
                    curentStatus = value;
                    if (views != null)
                        foreach (RegistrationView v in views)
                        {
                            if (v.viewType == curentStatus)
                            {
                                // The panel's minimum height is taken from the matching view's
                                // rect height, so the layout resizes to the active form.
                                layoutElement.minHeight = v.GetHeight();
                                v.gameObject.SetActive(true);

                                // Only the signed-in view gets the stored email filled in.
                                if (curentStatus == Status.Registered && UserPreferences.instance.isSignedIn)
                                {
                                    v.textEmail.text = UserPreferences.instance.UserEmail;
                                }
                            }
                            else
                                v.gameObject.SetActive(false);
                        }
                }
            }
        }

        LayoutElement layoutElement;
        public RegistrationView[] views;

        void Awake()
        {
            if (views != null)
            {
                foreach (RegistrationView view in views)
                {
                    // Every view reports its button clicks here, passing itself, so one handler
                    // serves all forms.
                    view.actionButton = ViewAction;
                }
            }

            // Must be fetched before ResetViews, because the CurentStatus setter writes its
            // minHeight.
            layoutElement = GetComponent<LayoutElement>();
            // The first status always applies: its view shows and sets the layout height.
            ResetViews();
        }

        /// <summary>
        /// Navigation actions only change CurentStatus; the three submit actions start the matching
        /// request with the view that was clicked.
        /// </summary>
        void ViewAction(RegistrationView.ActionType type, RegistrationView view)
        {
            if (type == RegistrationView.ActionType.ShowLoginForgotPassword)
            {
                CurentStatus = Status.ForgotPassword;
            }
            else if (type == RegistrationView.ActionType.ShowLogin)
            {
                CurentStatus = Status.Login;
            }
            else if (type == RegistrationView.ActionType.ShowRegistration)
            {
                CurentStatus = Status.Registration;
            }
            else if (type == RegistrationView.ActionType.Registration)
            {
                SignUp(view);
            }
            else if (type == RegistrationView.ActionType.Login)
            {
                SignIn(view);
            }
            else if (type == RegistrationView.ActionType.ForgotPassword)
            {
                ForgotPassword(view);
            }

            // After any action, the clicked view's email and password text is copied into the
            // other views that have those fields, so switching from login to registration keeps
            // what was typed. The copy runs right after a request is started, not after it
            // completes.
            foreach (RegistrationView v in views)
            {
                if (v.inputEmail != null && view.inputEmail != null && v != view)
                    v.inputEmail.text = view.inputEmail.text;
                if (v.inputPassword != null && view.inputPassword != null && v != view)
                    v.inputPassword.text = view.inputPassword.text;
            }
        }

        /// <summary>
        /// Called on start-up and after a successful sign-in or sign-up. Because the setter ignores
        /// an unchanged value, calling it while already on Registration leaves the views as they
        /// are.
        /// </summary>
        public void ResetViews()
        {
            bool signedIn = UserPreferences.instance.isSignedIn;

            if (signedIn)
            {
                CurentStatus = Status.Registered;
                BookStore.instance.booksM4View.RefreshBooks();
                BookStore.instance.booksM4View.RefreshCoins(true);
            }
            else
            {
                CurentStatus = Status.Registration;
            }
        }

        /// <summary>
        /// Validation runs in order: connection, then non-empty email and password, then email
        /// format. Each failure shows its message and returns before the loading view is shown.
        /// </summary>
        public void SignIn(RegistrationView view)
        {
            if (!EVMETOR.Misc.InternetAvailable())
            {
                view.ShowError(GetText("error_login_connection"));
                return;
            }

            string email = view.inputEmail.text;
            string pass = view.inputPassword.text;

            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(pass))
            {
                view.ShowError(GetText("error_empty_email_and_password"));
                return;
            }

            if (!AccountManager.instance.IsValidEmail(email))
            {
                view.ShowError(GetText("error_notvalid_email"));
                return;
            }

            ShowLoadingView();
            AccountManager.instance.SignIn(email, pass, (result, success) =>
            {
                // Books and coins are refreshed here and again by ResetViews when the user now
                // counts as signed in.
                if (success)
                {
                    BookStore.instance.booksM4View.RefreshBooks();
                    BookStore.instance.booksM4View.RefreshCoins(true);
                    ResetViews();
                    view.ShowError(string.Empty);
                }
                else
                {
                    // Failures are told apart by searching the result text. A connection error
                    // gets the localized connection message, a result containing "-32005" raises
                    // an alert whose button returns to the registration form, and anything else is
                    // passed through TranslateError.
                    if (result.Contains("connection_error"))
                    {
                        view.ShowError(GetText("error_login_connection"));
                    }
                    else if (result.Contains("-32005"))
                    {
                        EVMETOR.WindowsController.ShowConnectionError2(GetText("ok"),
                            GetText("alert_need_auth"),
                            () => { CurentStatus = Status.Registration; });
                    }
                    else
                        view.ShowError(EVMETOR.WindowsController.instance.TranslateError(result));
                }

                // Runs on every outcome, so the loading view opened before the request is always
                // closed.
                HideLoadingView();
            });
        }

        /// <summary>
        /// Same checks and error handling as SignIn, without the "-32005" case.
        /// </summary>
        public void SignUp(RegistrationView view)
        {
            if (!EVMETOR.Misc.InternetAvailable())
            {
                view.ShowError(GetText("error_login_connection"));
                return;
            }

            string email = view.inputEmail.text;
            string pass = view.inputPassword.text;

            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(pass))
            {
                view.ShowError(GetText("error_empty_email_and_password"));
                return;
            }

            if (!AccountManager.instance.IsValidEmail(email))
            {
                view.ShowError(GetText("error_notvalid_email"));
                return;
            }

            ShowLoadingView();
            AccountManager.instance.SignUp(email, pass, (result, success) =>
            {
                if (success)
                {
                    // The registration bonus is requested without waiting. Books, coins and the
                    // reward are refreshed only if it succeeds, while ResetViews and the cleared
                    // error run at once.
                    BookStore.instance.data.bonusManager.UseBonus(BonusManager.BonusType.Register, (res) =>
                    {
                        if (res)
                        {
                            BookStore.instance.booksM4View.RefreshBooks();
                            BookStore.instance.booksM4View.RefreshCoins(true);
                            BookStore.instance.TryShowReward();
                        }
                    });

                    ResetViews();
                    view.ShowError(string.Empty);
                }
                else
                {
                    if (result.Contains("connection_error"))
                    {
                        view.ShowError(GetText("error_login_connection"));
                    }
                    else
                        view.ShowError(EVMETOR.WindowsController.instance.TranslateError(result));
                }

                HideLoadingView();
            });
        }

        /// <summary>
        /// Only the email is needed; on success the error is cleared and an alert is shown whose
        /// button switches to the login form.
        /// </summary>
        public void ForgotPassword(RegistrationView view)
        {
            if (!EVMETOR.Misc.InternetAvailable())
            {
                view.ShowError(GetText("error_login_connection"));
                return;
            }

            string email = view.inputEmail.text;

            if (string.IsNullOrEmpty(email))
            {
                view.ShowError(GetText("error_empty_password_or_password"));
                return;
            }

            if (!AccountManager.instance.IsValidEmail(email))
            {
                view.ShowError(GetText("error_notvalid_email"));
                return;
            }

            ShowLoadingView();
            AccountManager.instance.ForgotPassword(email, (result, success) =>
            {
                if (!success)
                {
                    if (result.Contains("connection_error"))
                    {
                        view.ShowError(GetText("error_login_connection"));
                    }
                    else
                        view.ShowError(EVMETOR.WindowsController.instance.TranslateError(result));
                }
                else
                {
                    view.ShowError(string.Empty);
                    EVMETOR.WindowsController.instance.alertMeassage.Show(GetText("alert_recovery_btn_okay"),
                            null, GetText("alert_recovery_password"),
                            GetText("alert_message_title"),
                            () => { CurentStatus = Status.Login; });
                }
                HideLoadingView();
            });
        }

        /// <summary>
        /// Looks up the translation of a localization term through I2 Localization.
        /// </summary>
        string GetText(string term)
        {
            return I2.Loc.LocalizationManager.GetTermTranslation(term);
        }

        void ShowLoadingView()
        {
            EVMETOR.WindowsController.instance.loading.Show(null);
        }

        void HideLoadingView()
        {
            EVMETOR.WindowsController.instance.loading.Hide(null);
        }

        void UpdateEmailText(string text)
        {
        }
    }
}

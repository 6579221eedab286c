/*
 * Builds a contact-us email and opens it as a mailto URL. OpenContactUs fills a MailMessage with a
 * fixed recipient, a localized subject and a body of user ID, app name, version and system info.
 * MailMessage escapes text when it is set, so GetMailRequest only joins the parts.
 */
using I2.Loc;
using System;
using UnityEngine;

public class Mail : MonoBehaviour
{
    public static void OpenContactUs()
    {
        MailMessage mailMessage = new MailMessage();

        mailMessage.SetEmail("info@support-contact.example");
        mailMessage.SetSubject(LocalizationManager.GetTermTranslation("translate_of_svl_ar"));
        // Each label-value pair takes its own line, except that the system info follows the
        // version in parentheses on the same line.
        mailMessage.SetBody(string.Format("{0}: {1}\n{2}: {3}\n{4}: {5} ({6})\n", 
            LocalizationManager.GetTermTranslation("user_id"), BookStore.UserPreferences.instance.UserID,
            LocalizationManager.GetTermTranslation("name_of_app"), LocalizationManager.GetTermTranslation("translate_of_svl_ar"), 
            LocalizationManager.GetTermTranslation("version_of_app"), Application.version,
            BookStore.UserPreferences.instance.OperationSystemInfo));

        Application.OpenURL(mailMessage.GetMailRequest());
    }
}
public class MailMessage
{
    private string _email;
    private string _subject;
    private string _body;

    public MailMessage()
    {
        _email = string.Empty;
        _subject = string.Empty;
        _body = string.Empty;
    }

    public void SetEmail(string email)
    {
        // The address is stored as given, without escaping.
        _email = email;
    }

    public void SetSubject(string subject)
    {
        // Escaping keeps spaces, & or ? from breaking the query string; for example "a b&c"
        // becomes "a%20b%26c".
        _subject = Uri.EscapeDataString(subject);
    }

    public void SetBody(string body)
    {
        _body = Uri.EscapeDataString(body);
    }

    public string GetMailRequest()
    {
        return string.Format("mailto:{0}?subject={1}&body={2}", _email, _subject, _body);
    }

    /// <summary>
    /// Returns the same string as GetMailRequest.
    /// </summary>
    public override string ToString()
    {
        return string.Format("mailto:{0}?subject={1}&body={2}", _email, _subject, _body);
    }
}

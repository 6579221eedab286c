/*
 * Holds the scene's popup windows and offers static helpers that fill them with localized texts.
 * The helpers reach the windows through the instance set in Awake and cleared in OnDestroy. Error
 * text from a server reply is mapped to a localization term by prefix match against the serialized
 * ErrorTerm list. TranslateError returns the translation of the first match or the text unchanged.
 */
using UnityEngine;
using System;
using I2.Loc;
namespace BookStore
{
	namespace EVMETOR
	{
		public class WindowsController : MonoBehaviour
		{
			public static WindowsController instance;
			
			public WindowAlert settingsSaveChanges;
			public WindowAlert connetionError;
			public WindowAlert coinsAward;
			public WindowAlert coinsAwardFirst;
			public WindowAlert booksAward;
			public WindowAlert alertMeassage;
			public WindowAlert alertMeassageLogin;
			
			public ParentGate parentGate;
			public Loading loading;
			public BuyBookPopupM4 buyBookWindow;
			public LanguagePopup languagesPopup;
			public BuyCoinsPopup buyCoinsPopup;

			public ErrorTerm[] errorTerms;

			[Serializable]
			public class ErrorTerm
			{
				public string findText;
				public string term;

				/// <summary>
				/// The text is lower-cased, trimmed and has underscores turned into spaces, and
				/// findText is compared both as it stands and with underscores replaced. For
				/// example, "Not_Enough coins" against findText "not_enough" becomes "not enough
				/// coins", which starts with "not enough", so the result is "error_" plus term.
				/// Empty text or no match gives an empty string.
				/// </summary>
				public string GetTerm(string text)
				{
					if(!string.IsNullOrEmpty(text))
					{
						var fixedText = text.ToLower().Trim().Replace("_", " ");
						if(fixedText.StartsWith(findText.ToLower().Trim()) || fixedText.StartsWith(findText.Replace("_", " ").ToLower().Trim()))
						{
							return "error_" + term;
						}
					}
					return string.Empty;
				}
			}

			void Awake()
			{
				instance = this;
			}

			/// <summary>
			/// Order in errorTerms decides which term wins when several prefixes match.
			/// </summary>
			public string TranslateError(string text)
			{
				foreach(var e in errorTerms)
				{
					var term = e.GetTerm(text);
					if(term != string.Empty)
					{
						return LocalizationManager.GetTermTranslation(term);
					}
				}
				return text;
			}

			public static void ShowCoinsAward(int coins, Action actionDone = null)
			{
				instance.coinsAward.Show(LocalizationManager.GetTermTranslation("alert_reward_title_btn_good"),null,coins.ToString(),actionDone,null,null);
			}
			
			public static void ShowCoinsAwardFirst(int coins, Action actionDone = null)
			{
				instance.coinsAwardFirst.Show(LocalizationManager.GetTermTranslation("alert_reward_first_title_btn_good"),null,coins.ToString(),actionDone,null,null);
			}
			
			public static void ShowBooksAward(Action actionDone = null)
			{
				instance.booksAward.Show(LocalizationManager.GetTermTranslation("alert_reward_books_title_btn_good"),null,null,actionDone,null,null);
			}
			
			public static void ShowParenGate(Action<bool> result)
			{
				instance.parentGate.Show(result);
			}
			
			public static void ShowConnectionError(Action actionOK = null, Action actionCancel = null)
			{
				instance.connetionError.Show(LocalizationManager.GetTermTranslation("error_no_internet_connection_popup_btn"), null, LocalizationManager.GetTermTranslation("error_no_internet_connection_popup_title"), LocalizationManager.GetTermTranslation("error_no_internet_connection_popup_text"),actionOK,actionCancel,null);
			}

			/// <summary>
			/// A given titleTerm becomes the title exactly as passed, and only the default title is
			/// looked up.
			/// </summary>
			public static void ShowConnectionError2(string doneText, string messageText, Action actionDone = null, string titleTerm = null)
			{
				var title = string.IsNullOrEmpty(titleTerm) ? LocalizationManager.GetTermTranslation("error_error_text") : titleTerm;
				instance.connetionError.Show(doneText, null, title, messageText,actionDone,null,null);
			}

			/// <summary>
			/// The message is findError passed through TranslateError, so an unmatched error shows
			/// as raw text.
			/// </summary>
			public static void ShowConnectionErrorWithFindText(Action actionOK, Action actionCancel, string findError, string okTerm = "error_no_internet_connection_popup_btn")
			{
				instance.connetionError.Show(LocalizationManager.GetTermTranslation(okTerm), null, LocalizationManager.GetTermTranslation("error_no_internet_connection_popup_title"), instance.TranslateError(findError),actionOK,actionCancel, null);
			}
			
			void OnDestroy()
			{
				instance = null;
			}
		}

	}
}

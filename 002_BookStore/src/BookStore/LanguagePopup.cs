/*
 * Shows the language list and highlights the entry for the current language. It refreshes the
 * highlight at start and whenever the preferences raise onLanguageChange; the subscription made in
 * Start is removed in OnDestroy. Selecting a language only writes its code to the preferences.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BookStore
{
	public class LanguagePopup : BasePopupM4 
	{
        public Language[] languages;

        void Start()
        {
            LanguageChange();
            UserPreferences.instance.onLanguageChange += LanguageChange;
        }

        void OnDestroy()
        {
            UserPreferences.instance.onLanguageChange -= LanguageChange;
        }

        public void SelectLanguage(string code)
        {
            UserPreferences.instance.Language = code;
        }

        void LanguageChange()
        {
            foreach (var l in languages) l.Check(UserPreferences.instance.Language);
        }

        [Serializable]
        public class Language
        {
            public string code;
            public Image img;

            /// <summary>
            /// Exact code comparison: the matching entry turns blue and every other entry gray.
            /// </summary>
            public void Check(string code)
            {
                if (this.code == code) img.color = Color.blue;
                else img.color = Color.gray;
            }
        }
    }
}

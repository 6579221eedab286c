/*
 * Gives each listed Text the font set for the current localisation language. It runs at Start and
 * on each localise event while the component exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeLabelFont : MonoBehaviour
{
    [System.Serializable]
    public class LangText
    {
        public Text text;
        public Font font;
        public string code;
        /// <summary>
        /// Changes the font only on a code match and never restores it. Text that has no entry for
        /// the new language keeps the last font set.
        /// </summary>
        public void Check()
        {
            if (code == I2.Loc.LocalizationManager.CurrentLanguageCode)
            {
                text.font = font;
            }
        }
    }
    public LangText[] langTexts;

    void Awake()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent += CustomLocalization;
    }

    void OnDestroy()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent -= CustomLocalization;
    }

    private void CustomLocalization()
    {
        if (langTexts != null)
        {
            foreach (LangText langText in langTexts)
            {
                // When several entries share one Text and the current code, the last one in the
                // array decides the font.
                langText.Check();
            }
        }
    }

    private void Start()
    {
        CustomLocalization();
    }
}

/*
 * Turns each listed object on only when its language code equals the current localisation
 * language. It runs once at Start and again on every localise event until the component is
 * destroyed.
 */
using UnityEngine;


public class LocalizeGameObject : MonoBehaviour
{
    [System.Serializable]
    public class LangObject
    {
        public GameObject go;
        public string code;
    }
    public LangObject[] objects;

    void Awake()
    {
        // Subscribing in Awake and unsubscribing in OnDestroy keeps the static event from calling
        // a destroyed component.
        I2.Loc.LocalizationManager.OnLocalizeEvent += CustomLocalization;
    }

    void OnDestroy()
    {
        I2.Loc.LocalizationManager.OnLocalizeEvent -= CustomLocalization;
    }

    private void CustomLocalization()
    {
        if (objects != null)
        {
            foreach (LangObject obj in objects)
            {
                // Objects whose code does not match are turned off, so at most the matching
                // entries stay active.
                obj.go.SetActive(obj.code == I2.Loc.LocalizationManager.CurrentLanguageCode);
            }
        }
    }

    private void Start()
    {
        CustomLocalization();
    }

}

/*
 * Serializable storage for preference values in a ScriptableObject. CustomPlayerPrefs holds a list
 * of PlayerPrefsRecord entries, each with a key, a type tag and one value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace M4
{
    [System.Serializable]
    public class PlayerPrefsRecord
    {
        [SerializeField]
        public string key;
        [SerializeField]
        public PrefType type;
        [SerializeField]
        public int intRecord;
        [SerializeField]
        public float floatRecord;
        [SerializeField]
        public string stringRecord;

        /// <summary>
        /// Each constructor sets only the type tag and the value field matching its type, leaving
        /// the other two at their defaults, so readers must check type to know which field holds
        /// the value.
        /// </summary>
        public PlayerPrefsRecord(string key, float record)
        {
            this.key = key;
            type = PrefType.FLOAT;
            floatRecord = record;
        }
        public PlayerPrefsRecord(string key, int record)
        {
            this.key = key;
            type = PrefType.INT;
            intRecord = record;
        }
        public PlayerPrefsRecord(string key, string record)
        {
            this.key = key;
            type = PrefType.STRING;
            stringRecord = record;
        }
    }

    [System.Serializable]
    public class CustomPlayerPrefs : ScriptableObject
    {
        [SerializeField]
        public List<PlayerPrefsRecord> records;
    }
}

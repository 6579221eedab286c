namespace M4
{
    /// <summary>
    /// Which field of a PlayerPrefsRecord carries its value.
    /// </summary>
    public enum PrefType
    {
        FLOAT,
        INT,
        STRING
    }
}

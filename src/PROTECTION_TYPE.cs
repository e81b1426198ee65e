namespace DrabeRia.Libs {
    /// <summary>
    /// The members take the implicit values 0 to 3 in the order declared, so reordering them
    /// changes those values.
    /// </summary>
    public enum PROTECTION_TYPE {
        ANTI_EXPLOIT,
        ANTI_RANSOMWARE,
        MALWARE,
        WEB
    }
}

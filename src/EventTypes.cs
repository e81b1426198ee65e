namespace DrabeRia.Libs {
    /// <summary>
    /// The events WaitEvents holds, by index, and the answer of a wait that timed out.
    /// </summary>
    public enum EventTypes {
        EXIT = 0,
        CANCEL = 1,
        TIMEOUT = 2
    }
}

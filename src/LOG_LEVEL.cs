/*
 * Values count from 0 in declared order, so native code sends 0, 1 or 2.
 */
namespace DrabeRia.Libs {
    public enum LOG_LEVEL
    {
        INFORMATION,

        WARNING,

        ERROR,
    }
}

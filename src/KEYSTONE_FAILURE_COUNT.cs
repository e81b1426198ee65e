/*
 * A single int makes the struct blittable, so by ref it is pinned and filled in place.
 */
namespace DrabeRia.Libs {
    public struct KEYSTONE_FAILURE_COUNT {
        public int KeystoneFailureCount;
    }
}

/*
 * One int, blittable, so the native call writes it in place.
 */
namespace DrabeRia.Libs {
    public struct LAST_LICENSING_ERROR {
        public int LastLicensingError;
    }
}

/*
 * Native count-and-pointer pair; unlike the other lists, its count is signed.
 */
namespace DrabeRia.Libs {
    using System;

    public struct DRABERIA_INSTALLED_SOFTWARE {
        public int NumOfProduct;
        public IntPtr pProductEntries;
    }
}

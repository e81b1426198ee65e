/*
 * The marshaller copies only the count and the raw IntPtr; the data it points to must be read by
 * hand.
 */
namespace DrabeRia.Libs {
    using System;

    public struct PARTITION_INFO_LIST {
        public int EntryCount;
        public IntPtr pPartitionInfo;
    }
}

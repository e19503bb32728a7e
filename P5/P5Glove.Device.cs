/// <summary>
/// The native glove record. P5Glove reads its fields at fixed byte offsets; the size is the native
/// record's.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 736)]
internal struct CP5Base
{
}

namespace P5
{
    public partial class P5Glove
    {
        /// <summary>
        /// Opens glove index. The native record is created on the first call and reused after it.
        /// </summary>
        public unsafe void InitDevice(int index)
        {
            if (GloveCore == null)
                GloveCore = Module.Construct((CP5Base*)Module.@new((uint)sizeof(CP5Base)));
            Module.SelectDevice(GloveCore, index);
            initialized = Module.Initialize(GloveCore);
        }

        /// <summary>
        /// Closes the device and frees the thresholds block. Called by __dtor.
        /// </summary>
        protected unsafe void Finalize()
        {
            Close();
            if (aryPositionThresholds != null)
                Module.delete(aryPositionThresholds);
            aryPositionThresholds = null;
        }
    }
}

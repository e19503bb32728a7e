/// <summary>
/// Wraps a native glove-tracking library: Module declares the p5core entry points, and P5Glove
/// holds a pointer to one native core object and exposes its state to managed code. Most P5Glove
/// members first check the initialized flag and, when it is false, do nothing or return a neutral
/// value such as 0, false or Fingers.Index. Position, orientation and finger bend values are read
/// directly from fixed byte offsets inside the native object. Buttons, mouse mode and axis
/// inversion go through native getter and setter calls. Gesture tests pair a finger flag with a
/// bend position and compare that finger's bend against four thresholds kept in natively allocated
/// memory, and Close and Dispose shut the device and free the core through DeletingDestructor.
/// </summary>
internal class Module
{
    /// <summary>
    /// Re-reads the native button-to-finger assignment; LeftButton, MiddleButton and RightButton
    /// call it before reading the ints at byte offsets 0, 4 and 8 of the core.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void RefreshButtonMapping(CP5Base* core);

    /// <summary>
    /// The U1 return marshalling reads a one-byte native bool instead of the default four-byte
    /// Win32 BOOL.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool GetMouseState(CP5Base* core);

    /// <summary>
    /// The bool argument is marshalled as a single byte, matching the getter's return type.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void SetMouseState(CP5Base* core, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool value);

    /// <summary>
    /// ButtonA to ButtonD pass button numbers 0 to 3.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool GetButton(CP5Base* core, int button);

    /// <summary>
    /// The inversion getters and setters below come in pairs for X, Y and Z, each taking the core
    /// pointer and, for setters, a one-byte bool.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool GetInvertedX(CP5Base* core);

    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void SetInvertedX(CP5Base* core, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool value);

    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool GetInvertedY(CP5Base* core);

    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void SetInvertedY(CP5Base* core, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool value);

    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool GetInvertedZ(CP5Base* core);

    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void SetInvertedZ(CP5Base* core, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool value);

    /// <summary>
    /// Allocates raw native memory of the given byte count; the constructors use it for the
    /// four-int threshold array.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void* @new(uint size);

    /// <summary>
    /// Frees memory handed out by the native allocator; DeletingDestructor uses it to release the
    /// core after destruction.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void delete(void* pointer);

    /// <summary>
    /// Close calls this before destroying the core.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void CloseDevice(CP5Base* core);

    /// <summary>
    /// Runs the native teardown of the core without freeing its memory; freeing is left to delete
    /// in DeletingDestructor.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void Destruct(CP5Base* core);

    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    public static extern unsafe bool Initialize(CP5Base* core);

    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void SelectDevice(CP5Base* core, int index);

    /// <summary>
    /// Takes a core pointer and returns a CP5Base pointer.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Runtime.CompilerServices.SpecialName,
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe CP5Base* Construct(CP5Base* core);

    /// <summary>
    /// The public P5Glove.Process forwards here only when the glove is initialized.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void Process(CP5Base* core);

    /// <summary>
    /// Takes minimum and maximum bounds per axis in the order x, y, z.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void SetClipRegion(CP5Base* core, int xStart, int xEnd, int yStart, int yEnd, int zStart, int zEnd);

    /// <summary>
    /// The finger argument receives the raw Fingers value, for example 131072 for Fingers.Index.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void SetClickSensitivity(CP5Base* core, int finger, int value);

    /// <summary>
    /// CalibrateSensors, SaveSensors and CalibratePosition below each take only the core pointer;
    /// the managed wrappers skip them when uninitialized.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void CalibrateSensors(CP5Base* core);

    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void SaveSensors(CP5Base* core);

    [System.Runtime.InteropServices.DllImport("p5core")]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged |
                                                System.Runtime.CompilerServices.MethodImplOptions.PreserveSig),
     System.Security.SuppressUnmanagedCodeSecurityAttribute]
    public static extern unsafe void CalibratePosition(CP5Base* core);

    /// <summary>
    /// Destroys the native core and, when bit 0 of flags is set, also frees its memory, then
    /// returns the same pointer.
    /// </summary>
    public static unsafe void* DeletingDestructor(CP5Base* core, uint flags)
    {
        Destruct(core);
        // Only bit 0 is tested: flags 1 frees the memory, flags 0 leaves it allocated after
        // Destruct; Close passes 1.
        if ((flags & 1) != 0)
            delete(core);
        // The returned pointer is the input pointer, which no longer refers to live memory when
        // bit 0 was set.
        return core;
    }
}

namespace P5
{
    /// <summary>
    /// Packs two kinds of value into one int: finger flags in the bits from 65536 upward and a bend
    /// position from 0 to 3 in the low 16 bits, so callers combine them with bitwise or.
    /// </summary>
    public enum Fingers
    {
        /// <summary>
        /// Each finger is a distinct bit, from Thumb (bit 16) to Pinky (bit 20).
        /// </summary>
        Pinky = 1048576,
        Ring = 524288,
        Middle = 262144,
        Index = 131072,
        Thumb = 65536,
        /// <summary>
        /// Bend positions double as indexes into the threshold array: position p selects the band
        /// from threshold p-1 up to threshold p.
        /// </summary>
        TotallyBent = 3,
        PartlyBent = 2,
        Straight = 1,
        /// <summary>
        /// DontCare makes IsGesture accept any bend, but only when a finger bit is also set; on its
        /// own the value 0 carries no finger.
        /// </summary>
        DontCare = 0
    }

    public partial class P5Glove : System.IDisposable
    {
        /// <summary>
        /// Pointer to the native core object; every offset read and native call in this class uses
        /// it, and Close sets it to null.
        /// </summary>
        private unsafe CP5Base* GloveCore;
        private bool Disposed;
        /// <summary>
        /// Guards nearly every member; when false, readers return 0, false or Fingers.Index and
        /// writers return without calling native code.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Four native ints holding the bend band limits used by IsGesture, exposed as maxx, maxl,
        /// maxr and maxn.
        /// </summary>
        private unsafe int* aryPositionThresholds;

        /// <summary>
        /// Reads and writes element 0 of the threshold array, the lower limit of the Straight band;
        /// unlike most members it does not check initialized.
        /// </summary>
        public unsafe int maxx
        {
            get
            {
                return *aryPositionThresholds;
            }
            set
            {
                *aryPositionThresholds = value;
            }
        }

        /// <summary>
        /// Element 1: upper limit of Straight and lower limit of PartlyBent.
        /// </summary>
        public unsafe int maxl
        {
            get
            {
                return aryPositionThresholds[1];
            }
            set
            {
                aryPositionThresholds[1] = value;
            }
        }

        /// <summary>
        /// Element 2: upper limit of PartlyBent and lower limit of TotallyBent.
        /// </summary>
        public unsafe int maxr
        {
            get
            {
                return aryPositionThresholds[2];
            }
            set
            {
                aryPositionThresholds[2] = value;
            }
        }

        /// <summary>
        /// Element 3: upper limit of TotallyBent; a bend at or above it matches no position from 1
        /// to 3.
        /// </summary>
        public unsafe int maxn
        {
            get
            {
                return aryPositionThresholds[3];
            }
            set
            {
                aryPositionThresholds[3] = value;
            }
        }

        /// <summary>
        /// Tests one finger against one bend position, both packed into fingerState as Fingers
        /// flags.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool IsGesture(int fingerState)
        {
            if (!initialized)
                return false;
            float bend;
            // The finger bits are checked from Thumb to Pinky and the first one set wins, so Thumb
            // | Index tests only the thumb's bend at offset 60.
            if ((fingerState & (int)Fingers.Thumb) != 0)
                bend = *(float*)((long)GloveCore + 60L);
            else if ((fingerState & (int)Fingers.Index) != 0)
                bend = *(float*)((long)GloveCore + 64L);
            else if ((fingerState & (int)Fingers.Middle) != 0)
                bend = *(float*)((long)GloveCore + 68L);
            else if ((fingerState & (int)Fingers.Ring) != 0)
                bend = *(float*)((long)GloveCore + 72L);
            else if ((fingerState & (int)Fingers.Pinky) != 0)
                bend = *(float*)((long)GloveCore + 76L);
            else
                return false;
            // Masking keeps the low 16 bits: Fingers.Index | Fingers.PartlyBent is 131072 | 2 =
            // 131074, and 131074 & 65535 gives position 2.
            int position = fingerState & 65535;
            if (position < 0 || position > 3)
                return false;
            // Position 0 (DontCare) accepts any bend once a finger bit has been found.
            if (position == 0)
                return true;
            // Returns true only when the bend lies in the half-open band [thresholds[position-1],
            // thresholds[position]). With the defaults 0, 30, 50, 75, Straight (1) covers 0 to
            // under 30, PartlyBent (2) covers 30 to under 50 and TotallyBent (3) covers 50 to
            // under 75. A bend of 75 or more matches no position from 1 to 3.
            return bend >= aryPositionThresholds[position - 1] && bend < aryPositionThresholds[position];
        }

        /// <summary>
        /// True only when all five packed values match; each argument must include its own finger
        /// bit, so passing Fingers.DontCare alone (0) for any finger makes the whole test false.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool IsGesture(int thumbPos, int indexPos, int middlePos, int ringPos, int pinkyPos)
        {
            // The && chain stops at the first finger that fails, and each inner call also checks
            // initialized.
            return initialized && IsGesture(thumbPos) && IsGesture(indexPos) && IsGesture(middlePos) && IsGesture(ringPos) && IsGesture(pinkyPos);
        }

        /// <summary>
        /// MouseX, MouseY and MouseZ read floats at byte offsets 12, 16 and 20 of the native core;
        /// an uninitialized glove yields 0, which cannot be told apart from a real zero.
        /// </summary>
        public unsafe float MouseX
        {
            get
            {
                return initialized ? *(float*)((long)GloveCore + 12L) : 0.0f;
            }
        }

        public unsafe float MouseY
        {
            get
            {
                return initialized ? *(float*)((long)GloveCore + 16L) : 0.0f;
            }
        }

        public unsafe float MouseZ
        {
            get
            {
                return initialized ? *(float*)((long)GloveCore + 20L) : 0.0f;
            }
        }

        /// <summary>
        /// Roll is read as two floats, absolute at offset 52 and relative at offset 56.
        /// </summary>
        public unsafe float AbsoluteRoll
        {
            get
            {
                return initialized ? *(float*)((long)GloveCore + 52L) : 0.0f;
            }
        }

        public unsafe float RelativeRoll
        {
            get
            {
                return initialized ? *(float*)((long)GloveCore + 56L) : 0.0f;
            }
        }

        /// <summary>
        /// Yaw is read at offsets 36 (absolute) and 40 (relative).
        /// </summary>
        public unsafe float AbsoluteYaw
        {
            get
            {
                return initialized ? *(float*)((long)GloveCore + 36L) : 0.0f;
            }
        }

        public unsafe float RelativeYaw
        {
            get
            {
                return initialized ? *(float*)((long)GloveCore + 40L) : 0.0f;
            }
        }

        /// <summary>
        /// Pitch is read at offsets 44 (absolute) and 48 (relative).
        /// </summary>
        public unsafe float AbsolutePitch
        {
            get
            {
                return initialized ? *(float*)((long)GloveCore + 44L) : 0.0f;
            }
        }

        public unsafe float RelativePitch
        {
            get
            {
                return initialized ? *(float*)((long)GloveCore + 48L) : 0.0f;
            }
        }

        /// <summary>
        /// X, Y and Z are ints, not floats, read at offsets 24, 28 and 32, between the mouse floats
        /// and the orientation floats.
        /// </summary>
        public unsafe int X
        {
            get
            {
                return initialized ? *(int*)((long)GloveCore + 24L) : 0;
            }
        }

        public unsafe int Y
        {
            get
            {
                return initialized ? *(int*)((long)GloveCore + 28L) : 0;
            }
        }

        public unsafe int Z
        {
            get
            {
                return initialized ? *(int*)((long)GloveCore + 32L) : 0;
            }
        }

        /// <summary>
        /// The five finger bend floats sit at offsets 60 to 76 in thumb-to-pinky order; Index reads
        /// 64, the same value IsGesture compares for Fingers.Index.
        /// </summary>
        public unsafe float Index
        {
            get
            {
                return initialized ? *(float*)((long)GloveCore + 64L) : 0.0f;
            }
        }
        public unsafe float Thumb
        {
            get
            {
                return initialized ? *(float*)((long)GloveCore + 60L) : 0.0f;
            }
        }
        public unsafe float Middle
        {
            get
            {
                return initialized ? *(float*)((long)GloveCore + 68L) : 0.0f;
            }
        }
        public unsafe float Ring
        {
            get
            {
                return initialized ? *(float*)((long)GloveCore + 72L) : 0.0f;
            }
        }
        public unsafe float Pinky
        {
            get
            {
                return initialized ? *(float*)((long)GloveCore + 76L) : 0.0f;
            }
        }

        /// <summary>
        /// Reports which finger acts as the left button; it defaults to Fingers.Index when
        /// uninitialized or when the native value lies outside 0 to 4.
        /// </summary>
        public unsafe Fingers LeftButton
        {
            get
            {
                var result = Fingers.Index;
                if (initialized)
                {
                    // Refreshing first makes sure the int read next reflects the current native
                    // mapping.
                    Module.RefreshButtonMapping(GloveCore);
                    // The int at offset 0 holds a finger number from 0 (Thumb) to 4 (Pinky), for
                    // example 2 maps to Fingers.Middle.
                    switch (*(int*)GloveCore)
                    {
                        case 0:
                            result = Fingers.Thumb;
                            break;
                        case 1:
                            result = Fingers.Index;
                            break;
                        case 2:
                            result = Fingers.Middle;
                            break;
                        case 3:
                            result = Fingers.Ring;
                            break;
                        case 4:
                            result = Fingers.Pinky;
                            break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Same mapping as LeftButton, read from the second int of the core at byte offset 4.
        /// </summary>
        public unsafe Fingers MiddleButton
        {
            get
            {
                var result = Fingers.Index;
                if (initialized)
                {
                    Module.RefreshButtonMapping(GloveCore);
                    switch (*((int*)GloveCore + 1))
                    {
                        case 0:
                            result = Fingers.Thumb;
                            break;
                        case 1:
                            result = Fingers.Index;
                            break;
                        case 2:
                            result = Fingers.Middle;
                            break;
                        case 3:
                            result = Fingers.Ring;
                            break;
                        case 4:
                            result = Fingers.Pinky;
                            break;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Same mapping as LeftButton, read from the third int at byte offset 8.
        /// </summary>
        public unsafe Fingers RightButton
        {
            get
            {
                var result = Fingers.Index;
                if (initialized)
                {
                    Module.RefreshButtonMapping(GloveCore);
                    switch (*((int*)GloveCore + 2))
                    {
                        case 0:
                            result = Fingers.Thumb;
                            break;
                        case 1:
                            result = Fingers.Index;
                            break;
                        case 2:
                            result = Fingers.Middle;
                            break;
                        case 3:
                            result = Fingers.Ring;
                            break;
                        case 4:
                            result = Fingers.Pinky;
                            break;
                    }
                }
                return result;
            }
        }

        public bool Initialized
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return initialized;
            }
        }

        /// <summary>
        /// Reading gives false when uninitialized; writing then does nothing, so a value set before
        /// initialization is lost.
        /// </summary>
        public unsafe bool MouseState
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return initialized && Module.GetMouseState(GloveCore);
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                if (!initialized)
                    return;
                Module.SetMouseState(GloveCore, value);
            }
        }

        /// <summary>
        /// Uses device index 0.
        /// </summary>
        public unsafe void FastStartTracker(System.Windows.Forms.Control control)
        {
            FastStartTracker(control, 0);
        }

        /// <summary>
        /// Initializes the device on demand, sizes the tracking region to the control's client
        /// area, turns mouse mode off and inverts the X axis.
        /// </summary>
        public unsafe void FastStartTracker(System.Windows.Forms.Control control, int index)
        {
            if (!initialized)
                InitDevice(index);
            // Checked again so nothing below runs while the flag is still false after the attempt.
            if (!initialized)
                return;
            // The order matters only in that all three steps need initialized, which the previous
            // check guarantees; each setter would otherwise return silently.
            SetClipRegion(control);
            MouseState = false;
            InvertedX = true;
        }

        /// <summary>
        /// ButtonA to ButtonD ask native code for buttons 0 to 3 and return false when
        /// uninitialized.
        /// </summary>
        public unsafe bool ButtonA
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return initialized && Module.GetButton(GloveCore, 0);
            }
        }

        public unsafe bool ButtonB
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return initialized && Module.GetButton(GloveCore, 1);
            }
        }

        public unsafe bool ButtonC
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return initialized && Module.GetButton(GloveCore, 2);
            }
        }

        public unsafe bool ButtonD
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return initialized && Module.GetButton(GloveCore, 3);
            }
        }

        /// <summary>
        /// InvertedX, InvertedY and InvertedZ share one pattern: getters return false and setters
        /// do nothing when uninitialized.
        /// </summary>
        public unsafe bool InvertedX
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return initialized && Module.GetInvertedX(GloveCore);
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                if (!initialized)
                    return;
                Module.SetInvertedX(GloveCore, value);
            }
        }

        public unsafe bool InvertedY
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return initialized && Module.GetInvertedY(GloveCore);
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                if (!initialized)
                    return;
                Module.SetInvertedY(GloveCore, value);
            }
        }

        public unsafe bool InvertedZ
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return initialized && Module.GetInvertedZ(GloveCore);
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                if (!initialized)
                    return;
                Module.SetInvertedZ(GloveCore, value);
            }
        }

        /// <summary>
        /// Sets up the thresholds 0, 30, 50 and 75 and then tries to open the device at the given
        /// index.
        /// </summary>
        public unsafe P5Glove(int index)
        {
            GloveCore = null;
            Disposed = false;
            initialized = false;
            // Module.@new(16) allocates four 4-byte ints. The setters and IsGesture index from 0
            // to 3.
            aryPositionThresholds = (int*)Module.@new(16U);
            *aryPositionThresholds = 0;
            aryPositionThresholds[1] = 30;
            aryPositionThresholds[2] = 50;
            aryPositionThresholds[3] = 75;
            // Runs after the thresholds are filled, so they are ready whatever the initialization
            // outcome.
            InitDevice(index);
        }
        
        /// <summary>
        /// Allocates and fills the thresholds but leaves the device closed; FastStartTracker can
        /// open it later.
        /// </summary>
        public unsafe P5Glove()
        {
            GloveCore = null;
            Disposed = false;
            initialized = false;
            aryPositionThresholds = (int*)Module.@new(16U);
            *aryPositionThresholds = 0;
            aryPositionThresholds[1] = 30;
            aryPositionThresholds[2] = 50;
            aryPositionThresholds[3] = 75;
        }

        /// <summary>
        /// Shuts the device, clears the flag and frees the native core, leaving the object
        /// uninitialized.
        /// </summary>
        public unsafe void Close()
        {
            Module.CloseDevice(GloveCore);
            initialized = false;
            // The field is nulled before the core is destroyed, so the instance never holds a
            // pointer to freed memory.
            CP5Base* core = GloveCore;
            GloveCore = null;
            // Bit 0 of the flags value 1 makes DeletingDestructor free the memory as well as
            // destroy the object.
            if (core != null)
                Module.DeletingDestructor(core, 1U);
        }

        /// <summary>
        /// Hands the core to the native Process routine; does nothing when uninitialized.
        /// </summary>
        public unsafe void Process()
        {
            if (!initialized)
                return;
            Module.Process(GloveCore);
        }

        /// <summary>
        /// Maps the control's client area onto the tracking region; the client rectangle starts at
        /// 0, 0.
        /// </summary>
        public void SetClipRegion(System.Windows.Forms.Control control)
        {
            if (!initialized)
                return;
            var clientRectangle = control.ClientRectangle;
            // Y and Z share the vertical range: a 640 by 480 client area gives x 0 to 640, y 0 to
            // 480 and z 0 to 480.
            SetClipRegion(clientRectangle.Left, clientRectangle.Right, clientRectangle.Top, clientRectangle.Bottom, clientRectangle.Top, clientRectangle.Bottom);
        }

        /// <summary>
        /// Passes the six bounds to native code unchanged, in x, y, z order.
        /// </summary>
        public unsafe void SetClipRegion(int xStart, int xEnd, int yStart, int yEnd, int zStart, int zEnd)
        {
            if (!initialized)
                return;
            Module.SetClipRegion(GloveCore, xStart, xEnd, yStart, yEnd, zStart, zEnd);
        }

        /// <summary>
        /// Forwards the raw Fingers value and the sensitivity to native code; nothing here checks
        /// that f is a single finger flag.
        /// </summary>
        public unsafe void SetClickSensitivity(Fingers f, int val)
        {
            if (!initialized)
                return;
            Module.SetClickSensitivity(GloveCore, (int)f, val);
        }

        /// <summary>
        /// Suppresses finalization, closes the device when it is open and marks the instance as
        /// disposed.
        /// </summary>
        public virtual void Dispose()
        {
            // Runs first, so the finalizer is skipped even if Close throws.
            System.GC.SuppressFinalize(this);
            if (initialized)
                Close();
            Disposed = true;
        }

        /// <summary>
        /// Forwards to native code only when initialized.
        /// </summary>
        public unsafe void CalibrateSensors()
        {
            if (!initialized)
                return;
            Module.CalibrateSensors(GloveCore);
        }

        /// <summary>
        /// Forwards to native code only when initialized.
        /// </summary>
        public unsafe void CalibratePosition()
        {
            if (!initialized)
                return;
            Module.CalibratePosition(GloveCore);
        }

        /// <summary>
        /// Forwards to native code only when initialized.
        /// </summary>
        public unsafe void SaveSensors()
        {
            if (!initialized)
                return;
            Module.SaveSensors(GloveCore);
        }

        /// <summary>
        /// Removes the object from the finalization queue and then calls Finalize directly.
        /// </summary>
        public void __dtor()
        {
            System.GC.SuppressFinalize(this);
            Finalize();
        }
    }
}

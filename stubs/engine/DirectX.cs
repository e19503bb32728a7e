// Stand-in for Managed DirectX (math, Direct3D's Device, Mesh and Geometry) and for the DirectX
// sample framework's keyboard callback and first-person camera: only what Botica and the engine
// stand-in call. Matrices follow Direct3D: row vectors (v * M), translation in M41..M43.
// Nothing is rendered.
using System;
using N = System.Numerics;

namespace Microsoft.DirectX
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.X * f, v.Y * f, v.Z * f);

        public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>Scales to length 1; a zero vector stays zero.</summary>
        public void Normalize()
        {
            float length = Length();
            if (length > 0)
                this = this * (1 / length);
        }

        /// <summary>Transforms this point by m (v * m).</summary>
        public void TransformCoordinate(Matrix m)
        {
            var v = N.Vector3.Transform(new N.Vector3(X, Y, Z), m.ToNumerics());
            X = v.X; Y = v.Y; Z = v.Z;
        }

        public override string ToString() => FormattableString.Invariant($"({X:0.###}, {Y:0.###}, {Z:0.###})");
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public static Matrix Identity => FromNumerics(N.Matrix4x4.Identity);

        public static Matrix operator *(Matrix a, Matrix b) => FromNumerics(a.ToNumerics() * b.ToNumerics());

        internal N.Matrix4x4 ToNumerics() =>
            new N.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);

        internal static Matrix FromNumerics(N.Matrix4x4 m) => new Matrix
        {
            M11 = m.M11, M12 = m.M12, M13 = m.M13, M14 = m.M14, M21 = m.M21, M22 = m.M22, M23 = m.M23, M24 = m.M24,
            M31 = m.M31, M32 = m.M32, M33 = m.M33, M34 = m.M34, M41 = m.M41, M42 = m.M42, M43 = m.M43, M44 = m.M44
        };
    }
}

namespace Microsoft.DirectX.Direct3D
{
    /// <summary>The rendering device: nothing is rendered, so it holds nothing.</summary>
    public class Device
    {
    }

    /// <summary>A mesh; its geometry is not kept, since nothing is rendered.</summary>
    public class Mesh : IDisposable
    {
        public static Mesh Cylinder(Device device, float radius1, float radius2, float length, int slices, int stacks) => new Mesh();

        public void Dispose()
        {
        }
    }

    public static class Geometry
    {
        public static float DegreeToRadian(float degree) => degree * (float)Math.PI / 180f;
    }
}

namespace Microsoft.Samples.DirectX.UtilityToolkit
{
    using Microsoft.DirectX;

    public delegate void KeyboardCallback(System.Windows.Forms.Keys key, bool isKeyDown, bool isKeyUp);

    public class FirstPersonCamera
    {
        /// <summary>The camera's pose in the world: at the eye, +Z toward lookAt, up +Y.</summary>
        public Matrix WorldMatrix { get; private set; } = Matrix.Identity;

        public void SetViewParameters(Vector3 eye, Vector3 lookAt)
        {
            var z = N.Vector3.Normalize(new N.Vector3(lookAt.X - eye.X, lookAt.Y - eye.Y, lookAt.Z - eye.Z));
            var x = N.Vector3.Normalize(N.Vector3.Cross(N.Vector3.UnitY, z));
            var y = N.Vector3.Cross(z, x);
            WorldMatrix = Matrix.FromNumerics(new N.Matrix4x4(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, eye.X, eye.Y, eye.Z, 1));
        }
    }
}

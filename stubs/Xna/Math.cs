// Stand-in for the XNA Framework: the math types the game calls (row vectors, v * M, right-handed).
using System;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public static float ToRadians(float degrees)
        {
            return degrees * (float)(Math.PI / 180.0);
        }
        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }
    }

    public struct Point
    {
        public int X;
        public int Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
        public float LengthSquared()
        {
            return X * X + Y * Y;
        }
        public float Length()
        {
            return (float)Math.Sqrt(LengthSquared());
        }
        public void Normalize()
        {
            float inv = 1.0f / Length();
            X *= inv;
            Y *= inv;
        }
        public static float Dot(Vector2 a, Vector2 b)
        {
            return a.X * b.X + a.Y * b.Y;
        }
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            return a + (b - a) * t;
        }
        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X + b.X, a.Y + b.Y);
        }
        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X - b.X, a.Y - b.Y);
        }
        public static Vector2 operator -(Vector2 a)
        {
            return new Vector2(-a.X, -a.Y);
        }
        public static Vector2 operator *(Vector2 a, float s)
        {
            return new Vector2(a.X * s, a.Y * s);
        }
        public static Vector2 operator *(float s, Vector2 a)
        {
            return a * s;
        }
        public static Vector2 operator /(Vector2 a, float s)
        {
            return a * (1.0f / s);
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public static readonly Vector3 Zero = new Vector3(0, 0, 0);
        public static readonly Vector3 UnitY = new Vector3(0, 1, 0);

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
        public float LengthSquared()
        {
            return X * X + Y * Y + Z * Z;
        }
        public float Length()
        {
            return (float)Math.Sqrt(LengthSquared());
        }
        public void Normalize()
        {
            float inv = 1.0f / Length();
            X *= inv;
            Y *= inv;
            Z *= inv;
        }
        public static Vector3 Normalize(Vector3 v)
        {
            v.Normalize();
            return v;
        }
        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }
        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }
        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }
        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }
        public static Vector3 operator -(Vector3 a)
        {
            return new Vector3(-a.X, -a.Y, -a.Z);
        }
        public static Vector3 operator *(Vector3 a, float s)
        {
            return new Vector3(a.X * s, a.Y * s, a.Z * s);
        }
        public static Vector3 operator *(float s, Vector3 a)
        {
            return a * s;
        }
        public static Vector3 operator *(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        }
        public static Vector3 operator /(Vector3 a, float s)
        {
            return a * (1.0f / s);
        }
    }

    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
        public Vector4(Vector3 v, float w) : this(v.X, v.Y, v.Z, w)
        {
        }
        public static Vector4 Transform(Vector4 v, Matrix m)
        {
            return new Vector4(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + v.W * m.M41,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + v.W * m.M42,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + v.W * m.M43,
                v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + v.W * m.M44);
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get
            {
                Matrix m = new Matrix();
                m.M11 = m.M22 = m.M33 = m.M44 = 1;
                return m;
            }
        }

        public static Matrix CreateTranslation(Vector3 t)
        {
            Matrix m = Identity;
            m.M41 = t.X;
            m.M42 = t.Y;
            m.M43 = t.Z;
            return m;
        }
        public static Matrix CreateTranslation(float x, float y, float z)
        {
            return CreateTranslation(new Vector3(x, y, z));
        }
        public static Matrix CreateScale(float s)
        {
            Matrix m = Identity;
            m.M11 = m.M22 = m.M33 = s;
            return m;
        }
        public static Matrix CreateRotationX(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M22 = c;
            m.M23 = s;
            m.M32 = -s;
            m.M33 = c;
            return m;
        }
        public static Matrix CreateRotationY(float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            Matrix m = Identity;
            m.M11 = c;
            m.M13 = -s;
            m.M31 = s;
            m.M33 = c;
            return m;
        }
        // View matrix: the camera looks down its -Z axis; rows of the rotation are the camera axes'
        // components (columns x, y, z), then the translation moves the eye to the origin.
        public static Matrix CreateLookAt(Vector3 eye, Vector3 target, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(eye - target);
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            Matrix m = Identity;
            m.M11 = x.X; m.M12 = y.X; m.M13 = z.X;
            m.M21 = x.Y; m.M22 = y.Y; m.M23 = z.Y;
            m.M31 = x.Z; m.M32 = y.Z; m.M33 = z.Z;
            m.M41 = -Vector3.Dot(x, eye);
            m.M42 = -Vector3.Dot(y, eye);
            m.M43 = -Vector3.Dot(z, eye);
            return m;
        }
        // Maps view-space depth -near..-far to 0..1 after the divide by w = -z.
        public static Matrix CreatePerspectiveFieldOfView(float fov, float aspect, float near, float far)
        {
            // XNA throws ArgumentOutOfRangeException when fov is not between 0 and pi, when near
            // or far is not positive, or when near is not below far. This stub checks none of
            // these and returns whatever the formulas give.
            float ys = 1.0f / (float)Math.Tan(fov * 0.5f);
            Matrix m = new Matrix();
            m.M11 = ys / aspect;
            m.M22 = ys;
            m.M33 = far / (near - far);
            m.M34 = -1;
            m.M43 = near * far / (near - far);
            return m;
        }
        public static Matrix Transpose(Matrix m)
        {
            Matrix r = new Matrix();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    r[i, j] = m[j, i];
                }
            }
            return r;
        }
        // Gauss-Jordan elimination with partial pivoting.
        public static Matrix Invert(Matrix m)
        {
            Matrix r = Identity;
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int i = c + 1; i < 4; i++)
                {
                    if (Math.Abs(m[i, c]) > Math.Abs(m[p, c])) p = i;
                }
                for (int j = 0; j < 4; j++)
                {
                    float t = m[c, j]; m[c, j] = m[p, j]; m[p, j] = t;
                    t = r[c, j]; r[c, j] = r[p, j]; r[p, j] = t;
                }
                float inv = 1.0f / m[c, c];
                for (int j = 0; j < 4; j++)
                {
                    m[c, j] *= inv;
                    r[c, j] *= inv;
                }
                for (int i = 0; i < 4; i++)
                {
                    if (i == c) continue;
                    float f = m[i, c];
                    for (int j = 0; j < 4; j++)
                    {
                        m[i, j] -= f * m[c, j];
                        r[i, j] -= f * r[c, j];
                    }
                }
            }
            return r;
        }
        public static Matrix operator *(Matrix a, Matrix b)
        {
            Matrix r = new Matrix();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
                }
            }
            return r;
        }

        private float this[int row, int col]
        {
            get
            {
                switch (row * 4 + col)
                {
                    case 0: return M11; case 1: return M12; case 2: return M13; case 3: return M14;
                    case 4: return M21; case 5: return M22; case 6: return M23; case 7: return M24;
                    case 8: return M31; case 9: return M32; case 10: return M33; case 11: return M34;
                    case 12: return M41; case 13: return M42; case 14: return M43; default: return M44;
                }
            }
            set
            {
                switch (row * 4 + col)
                {
                    case 0: M11 = value; break; case 1: M12 = value; break; case 2: M13 = value; break; case 3: M14 = value; break;
                    case 4: M21 = value; break; case 5: M22 = value; break; case 6: M23 = value; break; case 7: M24 = value; break;
                    case 8: M31 = value; break; case 9: M32 = value; break; case 10: M33 = value; break; case 11: M34 = value; break;
                    case 12: M41 = value; break; case 13: M42 = value; break; case 14: M43 = value; break; default: M44 = value; break;
                }
            }
        }
    }

    public struct BoundingBox
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }
    }

    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(byte r, byte g, byte b) : this(r, g, b, 255)
        {
        }
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
        public Color(Vector3 v) : this(ToByte(v.X), ToByte(v.Y), ToByte(v.Z), 255)
        {
        }
        private static byte ToByte(float f)
        {
            return (byte)(MathHelper.Clamp(f, 0, 1) * 255.0f + 0.5f);
        }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color LightGray { get { return new Color(211, 211, 211); } }
        public static Color LightBlue { get { return new Color(173, 216, 230); } }
        public static Color YellowGreen { get { return new Color(154, 205, 50); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }
    }
}

// Stand-in for the Media3D part of WPF's PresentationCore (run time under Mono only): the 3-D
// point, vector and axis-angle rotation types with the members the program calls, doing the
// plain vector math (angles in degrees).
namespace System.Windows.Media.Media3D
{
    public struct Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Read-only here, while WPF lets X, Y and Z be set.
        /// </summary>
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static Point3D operator +(Point3D p, Vector3D v) => new Point3D(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Vector3D operator -(Point3D a, Point3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public struct Vector3D
    {
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double LengthSquared => X * X + Y * Y + Z * Z;
        public double Length => Math.Sqrt(LengthSquared);

        public void Normalize()
        {
            double length = Length;
            X /= length;
            Y /= length;
            Z /= length;
        }

        public void Negate()
        {
            X = -X;
            Y = -Y;
            Z = -Z;
        }

        public static double DotProduct(Vector3D a, Vector3D b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector3D CrossProduct(Vector3D a, Vector3D b) =>
            new Vector3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        /// <summary>
        /// Angle in degrees (0 to 180) between the two directions.
        /// </summary>
        public static double AngleBetween(Vector3D a, Vector3D b)
        {
            a.Normalize();
            b.Normalize();
            double cos = Math.Max(-1.0, Math.Min(1.0, DotProduct(a, b)));
            double sin = CrossProduct(a, b).Length;
            return Math.Atan2(sin, cos) * 180.0 / Math.PI;
        }

        public static Vector3D operator +(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3D operator -(Vector3D a, Vector3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3D operator -(Vector3D v) => new Vector3D(-v.X, -v.Y, -v.Z);
        public static Vector3D operator *(Vector3D v, double s) => new Vector3D(v.X * s, v.Y * s, v.Z * s);
        public static bool operator ==(Vector3D a, Vector3D b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3D a, Vector3D b) => !(a == b);
        public override bool Equals(object o) => o is Vector3D v && this == v;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
    }

    /// <summary>
    /// 3x3 part of WPF's affine 3-D matrix (row vectors: v' = v * M); the translation row is not needed.
    /// </summary>
    public struct Matrix3D
    {
        /// <summary>
        /// Unlike WPF, where a default Matrix3D is the identity, a default value here has all nine
        /// entries zero, so its Transform maps every vector to the zero vector.
        /// </summary>
        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M13 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double M23 { get; set; }
        public double M31 { get; set; }
        public double M32 { get; set; }
        public double M33 { get; set; }

        public Vector3D Transform(Vector3D v) =>
            new Vector3D(v.X * M11 + v.Y * M21 + v.Z * M31, v.X * M12 + v.Y * M22 + v.Z * M32, v.X * M13 + v.Y * M23 + v.Z * M33);
    }

    public abstract class Rotation3D
    {
        internal abstract Vector3D Rotate(Vector3D v);
    }

    /// <summary>
    /// Right-handed rotation by Angle degrees about Axis.
    /// </summary>
    public class AxisAngleRotation3D : Rotation3D
    {
        public AxisAngleRotation3D(Vector3D axis, double angle)
        {
            Axis = axis;
            Angle = angle;
        }

        /// <summary>
        /// Read-only here, while WPF lets Axis be set after construction.
        /// </summary>
        public Vector3D Axis { get; }

        public double Angle { get; set; }

        internal override Vector3D Rotate(Vector3D v)
        {
            Vector3D k = Axis;
            k.Normalize();
            double rad = Angle * Math.PI / 180.0;
            double cos = Math.Cos(rad);
            double sin = Math.Sin(rad);
            // Rodrigues: v cos + (k x v) sin + k (k . v)(1 - cos)
            return v * cos + Vector3D.CrossProduct(k, v) * sin + k * (Vector3D.DotProduct(k, v) * (1 - cos));
        }
    }

    public abstract class Transform3D
    {
        public abstract Vector3D Transform(Vector3D vector);

        public abstract Matrix3D Value { get; }
    }

    public class RotateTransform3D : Transform3D
    {
        public RotateTransform3D(Rotation3D rotation)
        {
            Rotation = rotation;
        }

        public Rotation3D Rotation { get; }

        public override Vector3D Transform(Vector3D vector) => Rotation == null ? vector : Rotation.Rotate(vector);

        /// <summary>
        /// Rows are the images of the unit vectors, so v * Value equals Transform(v).
        /// </summary>
        public override Matrix3D Value
        {
            get
            {
                Vector3D x = Transform(new Vector3D(1, 0, 0));
                Vector3D y = Transform(new Vector3D(0, 1, 0));
                Vector3D z = Transform(new Vector3D(0, 0, 1));
                return new Matrix3D { M11 = x.X, M12 = x.Y, M13 = x.Z, M21 = y.X, M22 = y.Y, M23 = y.Z, M31 = z.X, M32 = z.Y, M33 = z.Z };
            }
        }
    }
}

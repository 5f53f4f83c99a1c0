/*
 * Rotates a 3D vector about an axis through the origin by an angle in degrees. It multiplies a 4x4
 * homogeneous rotation matrix by the vector held as a 4x1 column. The static Transform builds a
 * fresh instance for each call, loads the vector with w = 1, runs Test to fill the matrix and
 * multiply, and reads X, Y and Z from the result. Each instance holds its matrices as mutable
 * fields, so X, Y and Z carry a result only after Test has run.
 */
using System;
using System.Windows.Media.Media3D;

namespace PeripherieBus.Contract.MakroBefehle
{
    public class KRotateTransform3D
    {
        /// <summary>
        /// Jagged arrays: the rotation is 4x4, and input and output are 4x1 columns, all sized in
        /// the parameterless constructor.
        /// </summary>
        private readonly double[][] _rotationMatrix = new double[4][];
        private readonly double[][] _inputMatrix = new double[4][];
        private readonly double[][] _outputMatrix = new double[4][];

        public static Vector3D Transform(Vector3D axis, double angle, Vector3D startVector)
        {
            var matrix = new KRotateTransform3D(startVector.X, startVector.Y, startVector.Z);
            matrix.Test(angle, axis.X, axis.Y, axis.Z);
            return new Vector3D(matrix.X, matrix.Y, matrix.Z);
        }

        public KRotateTransform3D()
        {
            _rotationMatrix[0] = new double[4];
            _rotationMatrix[1] = new double[4];
            _rotationMatrix[2] = new double[4];
            _rotationMatrix[3] = new double[4];

            _inputMatrix[0] = new double[1];
            _inputMatrix[1] = new double[1];
            _inputMatrix[2] = new double[1];
            _inputMatrix[3] = new double[1];

            _outputMatrix[0] = new double[1];
            _outputMatrix[1] = new double[1];
            _outputMatrix[2] = new double[1];
            _outputMatrix[3] = new double[1];
        }

        /// <summary>
        /// The fourth input component is set to 1.0, so the vector is treated as a point in
        /// homogeneous coordinates.
        /// </summary>
        public KRotateTransform3D(double vecX, double vecY, double vecZ)
            : this()
        {
            _inputMatrix[0][0] = vecX;
            _inputMatrix[1][0] = vecY;
            _inputMatrix[2][0] = vecZ;
            _inputMatrix[3][0] = 1.0;
        }

        public double X
        {
            get { return _outputMatrix[0][0]; }
        }

        public double Y
        {
            get { return _outputMatrix[1][0]; }
        }

        public double Z
        {
            get { return _outputMatrix[2][0]; }
        }

        /// <summary>
        /// Returns the homogeneous fourth component, which is 1.0 after Test because the last
        /// matrix row is 0, 0, 0, 1.
        /// </summary>
        public double GetLength()
        {
            return _outputMatrix[3][0];
        }

        /// <summary>
        /// Computes the matrix product output = rotation * input; the inner j loop covers the
        /// single column.
        /// </summary>
        private void MultiplyMatrix()
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 1; j++)
                {
                    _outputMatrix[i][j] = 0.0;
                    for (int k = 0; k < 4; k++)
                    {
                        _outputMatrix[i][j] += _rotationMatrix[i][k] * _inputMatrix[k][j];
                    }
                }
            }
        }

        private void SetUpRotationMatrix(double angle, double u, double v, double w)
        {
            // L is the squared axis length. Dividing by L and by sqrt(L) normalises the axis, so
            // (0, 0, 2) rotates the same way as (0, 0, 1). A zero axis makes L zero, so the first
            // three rows are NaN.
            double L = (u * u + v * v + w * w);
            angle = angle * Math.PI / 180.0; //converting to radian value
            double u2 = u * u;
            double v2 = v * v;
            double w2 = w * w;

            // Example: 90 degrees about (0, 0, 1) gives rows (0, -1, 0) and (1, 0, 0), so (1, 0,
            // 0) becomes (0, 1, 0), a counterclockwise turn seen from the positive axis.
            _rotationMatrix[0][0] = (u2 + (v2 + w2) * Math.Cos(angle)) / L;
            _rotationMatrix[0][1] = (u * v * (1 - Math.Cos(angle)) - w * Math.Sqrt(L) * Math.Sin(angle)) / L;
            _rotationMatrix[0][2] = (u * w * (1 - Math.Cos(angle)) + v * Math.Sqrt(L) * Math.Sin(angle)) / L;
            _rotationMatrix[0][3] = 0;

            _rotationMatrix[1][0] = (u * v * (1 - Math.Cos(angle)) + w * Math.Sqrt(L) * Math.Sin(angle)) / L;
            _rotationMatrix[1][1] = (v2 + (u2 + w2) * Math.Cos(angle)) / L;
            _rotationMatrix[1][2] = (v * w * (1 - Math.Cos(angle)) - u * Math.Sqrt(L) * Math.Sin(angle)) / L;
            _rotationMatrix[1][3] = 0;

            _rotationMatrix[2][0] = (u * w * (1 - Math.Cos(angle)) - v * Math.Sqrt(L) * Math.Sin(angle)) / L;
            _rotationMatrix[2][1] = (v * w * (1 - Math.Cos(angle)) + u * Math.Sqrt(L) * Math.Sin(angle)) / L;
            _rotationMatrix[2][2] = (w2 + (u2 + v2) * Math.Cos(angle)) / L;
            _rotationMatrix[2][3] = 0;

            _rotationMatrix[3][0] = 0;
            _rotationMatrix[3][1] = 0;
            _rotationMatrix[3][2] = 0;
            _rotationMatrix[3][3] = 1;

        }

        /// <summary>
        /// Must run before X, Y and Z are read. Each call overwrites the matrix and the output from
        /// the stored input vector, so repeated calls rotate the original vector, not the last
        /// result.
        /// </summary>
        public void Test(double angle, double axisX, double axisY, double axisZ)
        {
            SetUpRotationMatrix(angle, axisX, axisY, axisZ);
            MultiplyMatrix();
        }
    }
}

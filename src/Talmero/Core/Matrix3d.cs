using System;

namespace Talmero.Core
{
    /// <summary>
    /// 3x3 double matrix stored as three rows: volume directions.
    /// </summary>
    [Serializable]
    public struct Matrix3d
    {
        public Vector3d Row0;
        public Vector3d Row1;
        public Vector3d Row2;

        /// <summary>
        /// Nine values in row-major order.
        /// </summary>
        public Matrix3d(double[] values)
        {
            Row0 = new Vector3d(values[0], values[1], values[2]);
            Row1 = new Vector3d(values[3], values[4], values[5]);
            Row2 = new Vector3d(values[6], values[7], values[8]);
        }
    }
}

/*
 * Scales coordinates by 100 in place, for one value, one point or a flat array of points, and can
 * also rotate the axis order of each 3D point. The 3D methods read x, y and z into temporaries
 * before writing, so no component is overwritten before it is used.
 */
using Inventor;
using System.Runtime.CompilerServices;

namespace CyreNix
{
    public static class ObjectFactoryHelper
    {
        /// <summary>
        /// ref is needed because a double is a value type; the array methods change elements in
        /// place through the array reference.
        /// </summary>
        public static void correctDouble(ref double v)
        {
            v *= 100;
        }

        public static void correctPoint3D(ref double[] v, bool useYAsUpVector)
        {
            // With useYAsUpVector the result is (y, z, x) times 100, so (1, 2, 3) becomes (200,
            // 300, 100).
            if (useYAsUpVector)
            {
                double tmp0 = v[1] * 100;
                double tmp1 = v[2] * 100;
                double tmp2 = v[0] * 100;
                v[0] = tmp0;
                v[1] = tmp1;
                v[2] = tmp2;
            }
            else
            {
                double tmp0 = v[0] * 100;
                double tmp1 = v[1] * 100;
                double tmp2 = v[2] * 100;
                v[0] = tmp0;
                v[1] = tmp1;
                v[2] = tmp2;
            }
        }

        /// <summary>
        /// vertex3DArray must hold at least 3 * nrPoints values. Each triplet is handled as in
        /// correctPoint3D.
        /// </summary>
        public static void correctPoint3DArray(uint nrPoints, ref double[] vertex3DArray, bool useYAsUpVector)
        {
            for (uint i = 0; i < nrPoints; i++)
            {
                uint ix = 3 * i + 0;
                uint iy = 3 * i + 1;
                uint iz = 3 * i + 2;

                if (useYAsUpVector)
                {
                    double tmp0 = vertex3DArray[iy] * 100;
                    double tmp1 = vertex3DArray[iz] * 100;
                    double tmp2 = vertex3DArray[ix] * 100;
                    vertex3DArray[ix] = tmp0;
                    vertex3DArray[iy] = tmp1;
                    vertex3DArray[iz] = tmp2;
                }
                else
                {
                    double tmp0 = vertex3DArray[ix] * 100;
                    double tmp1 = vertex3DArray[iy] * 100;
                    double tmp2 = vertex3DArray[iz] * 100;
                    vertex3DArray[ix] = tmp0;
                    vertex3DArray[iy] = tmp1;
                    vertex3DArray[iz] = tmp2;
                }
            }
        }

        /// <summary>
        /// Scales every element, with no point count and no axis change.
        /// </summary>
        public static void correctPoint2DArray(ref double[] vertex2DArray)
        {
            for (uint i = 0; i < vertex2DArray.Length; i++)
            {
                vertex2DArray[i] = vertex2DArray[i] * 100;
            }
        }
    }
}

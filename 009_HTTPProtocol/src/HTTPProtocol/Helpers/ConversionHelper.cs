/*
 * Angle conversion is done in double and then cast to float; for example, Math.PI radians gives
 * 180 degrees.
 */
using System;

namespace HTTPProtocol.Helpers
{
    public static class ConversionHelper
    {
        public static float RadianToDegree(float radian) => (float)(radian * 180.0 / Math.PI);

        public static float DegreeToRadian(float degree) => (float)(degree * Math.PI / 180.0);
    }
}

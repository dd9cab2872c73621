/*
 * Converts JSON tokens into the engine's matrices, vectors, quaternions and enums, and filters
 * per-tooth vertex tables. The geometric converters mirror the Z axis as they read: positions
 * negate z, rotations negate their x and y parts, and matrices negate the cells that mix z with
 * another axis. The Euler converters read raw angles through ConvertVector3d with the mirror off,
 * then apply the rotation form of it themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talmero.Core;
using Newtonsoft.Json.Linq;

namespace Talmero.App
{
    public static class LoaderHelper
    {
        public static Matrix4x4d ConvertMatrix4x4d(JObject token)
        {
            Matrix4x4d matrix = Matrix4x4d.Identity;
            // Both 1-based keys (m11..m44) and 0-based keys (m00..m33) are accepted, chosen by
            // whether m00 exists. A missing cell throws rather than keeping its identity value.
            if (!token.ContainsKey("m00"))
            {
                // Cells with exactly one index on the third axis are negated, which equals S·M·S
                // with S = diag(1,1,-1,1); m33 and m44 keep their sign.
                matrix.m11 = token["m11"].ToObject<double>();
                matrix.m12 = token["m12"].ToObject<double>();
                matrix.m13 = -token["m13"].ToObject<double>();
                matrix.m14 = token["m14"].ToObject<double>();
                matrix.m21 = token["m21"].ToObject<double>();
                matrix.m22 = token["m22"].ToObject<double>();
                matrix.m23 = -token["m23"].ToObject<double>();
                matrix.m24 = token["m24"].ToObject<double>();
                matrix.m31 = -token["m31"].ToObject<double>();
                matrix.m32 = -token["m32"].ToObject<double>();
                matrix.m33 = token["m33"].ToObject<double>();
                matrix.m34 = -token["m34"].ToObject<double>();
                matrix.m41 = token["m41"].ToObject<double>();
                matrix.m42 = token["m42"].ToObject<double>();
                matrix.m43 = -token["m43"].ToObject<double>();
                matrix.m44 = token["m44"].ToObject<double>();
            }
            else
            {
                // Same mapping with indices shifted by one, so a 0-based m23 of 5 ends up as m34 =
                // -5.
                matrix.m11 = token["m00"].ToObject<double>();
                matrix.m12 = token["m01"].ToObject<double>();
                matrix.m13 = -token["m02"].ToObject<double>();
                matrix.m14 = token["m03"].ToObject<double>();
                matrix.m21 = token["m10"].ToObject<double>();
                matrix.m22 = token["m11"].ToObject<double>();
                matrix.m23 = -token["m12"].ToObject<double>();
                matrix.m24 = token["m13"].ToObject<double>();
                matrix.m31 = -token["m20"].ToObject<double>();
                matrix.m32 = -token["m21"].ToObject<double>();
                matrix.m33 = token["m22"].ToObject<double>();
                matrix.m34 = -token["m23"].ToObject<double>();
                matrix.m41 = token["m30"].ToObject<double>();
                matrix.m42 = token["m31"].ToObject<double>();
                matrix.m43 = -token["m32"].ToObject<double>();
                matrix.m44 = token["m33"].ToObject<double>();
            }
            return matrix;
        }
        
        public static Vector3d ConvertVector3d(JObject token, bool coordinateChange = true)
        {
            // With the default true, (1,2,3) reads as (1,2,-3); false returns the raw components.
            if (coordinateChange)
                return new Vector3d(token["x"].ToObject<double>(), token["y"].ToObject<double>(), -token["z"].ToObject<double>());
            else
                return new Vector3d(token["x"].ToObject<double>(), token["y"].ToObject<double>(), token["z"].ToObject<double>());
        }
        
        public static Vector3d ConvertVector3dEuler(JObject token)
        {
            Vector3d euler = ConvertVector3d(token, coordinateChange: false);
            // Mirroring z reverses the sense of rotations about x and y, so angles (10,20,30)
            // become (-10,-20,30).
            return new Vector3d(-euler.x, -euler.y, euler.z);
        }
        
        public static Quaterniond ConvertEulerQuaternion(JObject token)
        {
            // The quaternion is built from unmirrored angles, then its x and y are negated, the
            // same mirror ConvertQuaterniond applies.
            Quaterniond euler = Quaterniond.EulerAngles(ConvertVector3d(token, coordinateChange: false));
            return new Quaterniond(-euler.x, -euler.y, euler.z, euler.w);
        }
        
        public static Quaterniond ConvertQuaterniond(JObject token)
        {
            return new Quaterniond(-token["x"].ToObject<double>(), -token["y"].ToObject<double>(), token["z"].ToObject<double>(), token["w"].ToObject<double>());
        }
        
        public static T ReadEnum<T>(JToken token) where T : struct, Enum
        {
            try
            {
                // 如果 id 是数字格式
                if (token.Type == JTokenType.Integer)
                {
                    // Enum.ToObject does not check that the number names a member, so an unknown
                    // number comes back as an undefined value.
                    int enumValue = Convert.ToInt32(token);
                    return (T)Enum.ToObject(typeof(T), enumValue);
                }
                // 如果 id 是枚举字符串格式
                else if (token.Type == JTokenType.String && Enum.TryParse<T>(token.ToString(), out T parsedEnum) == true)
                {
                    return parsedEnum;
                }
                // Other token types, or strings TryParse rejects, yield default without a warning;
                // only exceptions are logged.
                return default;
            }
            catch
            {
                TalmeroDebug.LogWarning($"LoaderHelper: Failed to parse enum value: {token}");
                return default;
            }
        }
        
        public static Dictionary<ToothId, VertId[]> GetToothInfo(Dictionary<ToothId, VertId[]> origin, Dictionary<ToothId, TreatmentToothInfo> stepInfo, 
                                                                        ModelType type)
        {
            // Keeps an entry only when its tooth is on the requested jaw and also appears in
            // stepInfo. An empty origin gives an empty dictionary.
            return origin.Where(item => item.Key.Jaw == type && stepInfo.ContainsKey(item.Key))
                         .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }
    }
}

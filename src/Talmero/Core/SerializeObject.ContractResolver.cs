using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Talmero.Core
{
    /// <summary>
    /// TalmeroSerializer 전용 계약 해결자.
    /// 1. [TalmeroIgnore]가 붙은 멤버를 직렬화에서 제외
    /// 2. [TalmeroSerializable]이 붙은 private/protected 멤버를 직렬화 대상에 포함
    /// </summary>
    internal class TalmeroJsonContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// The base list holds only public members; non-public fields and properties are added here
        /// when they carry [TalmeroSerializable].
        /// </summary>
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var list = base.GetSerializableMembers(objectType);

            // 1. [TalmeroSerializable]이 붙은 private/protected **필드** 추가
            var customPrivateFields = objectType
                .GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => f.GetCustomAttribute<TalmeroSerializableAttribute>(true) != null)
                .Cast<MemberInfo>();

            // 2. [TalmeroSerializable]이 붙은 private/protected **프로퍼티** 추가
            var customPrivateProps = objectType
                .GetProperties(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(p => p.GetCustomAttribute<TalmeroSerializableAttribute>(true) != null)
                .Cast<MemberInfo>();

            foreach (var member in customPrivateFields.Concat(customPrivateProps))
            {
                // Skips any member the base list already holds, so a member is never serialized
                // twice.
                if (!list.Contains(member)) list.Add(member);
            }

            return list;
        }

        /// <summary>
        /// 개별 멤버(필드/프로퍼티)의 직렬화 여부를 최종 결정
        /// </summary>
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            // [안전장치] C#의 자동 프로퍼티({ get; }) 등 쓰기 불가능한 멤버가 제외되었는지 최종 확인
            if (!property.Ignored)
            {
                // Members lacking a setter or a getter are dropped, so a round trip never writes a
                // value that cannot be read back.
                property.Ignored = !property.Writable || !property.Readable;
            }

            if (property.AttributeProvider != null)
            {
                // 1. [TalmeroIgnore] 체크
                if (property.AttributeProvider.GetAttributes(typeof(TalmeroIgnoreAttribute), true).Count > 0)
                {
                    // [TalmeroIgnore] is checked before [TalmeroSerializable], so a member
                    // carrying both is still serialized.
                    property.Ignored = true;
                }

                // 2. [TalmeroSerializable] 체크 및 설정
                var talmeroAttr = property.AttributeProvider.GetAttributes(typeof(TalmeroSerializableAttribute), true)
                    .OfType<TalmeroSerializableAttribute>()
                    .FirstOrDefault();

                if (talmeroAttr != null)
                {
                    // 강제로 읽기/쓰기 활성화
                    if (member is FieldInfo) // 필드인 경우
                    {
                        // Fields can always be read and written through reflection, so they are
                        // forced on.
                        property.Writable = true;
                        property.Readable = true;
                        property.Ignored = false;
                    }
                    else if (member is PropertyInfo p)
                    {
                        // 프로퍼티인 경우에도 Getter와 Setter가 실제 존재하는지 확인하여 강제 활성화
                        bool canUse = p.CanRead && p.CanWrite;
                        // A property without both accessors stays unreadable and unwritable even
                        // with the attribute.
                        property.Readable = canUse;
                        property.Writable = canUse;
                        property.Ignored = false;
                    }

                    // An empty name keeps the JSON key given by the member name.
                    if (!string.IsNullOrEmpty(talmeroAttr.PropertyName))
                    {
                        property.PropertyName = talmeroAttr.PropertyName;
                    }
                }
            }

            return property;
        }
    }
}

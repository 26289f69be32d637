/*
 * Builds Newtonsoft serializer settings for reading model classes whose properties have non-public
 * setters. Its resolver marks such properties writable, and the settings also allow non-public
 * parameterless constructors.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace RalreLin.Common.Helpers
{
    public static class JsonSettings
    {
        /// <summary>
        /// Settings that fill properties with private setters and use non-public constructors, so
        /// read-only model classes can be read from JSON.
        /// </summary>
        public static JsonSerializerSettings CreateNonPublicJsonSettings()
        {
            return new JsonSerializerSettings
            {
                ContractResolver = new NonPublicPropertiesResolver(),
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
            };
        }

        private class NonPublicPropertiesResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);

                // The base resolver treats a property with a private setter as read-only;
                // GetSetMethod(true) also finds non-public setters, while get-only properties
                // without any setter stay read-only.
                if (!property.Writable && member is PropertyInfo propertyInfo)
                {
                    property.Writable = propertyInfo.GetSetMethod(true) != null;
                }

                return property;
            }
        }
    }
}

// Stand-in of Unity (UnityEngine.JsonUtility), handed on to Newtonsoft.Json with Unity's rules:
// compact JSON of the serialized fields only (public ones and those marked [SerializeField], of the
// class and its bases), objects made without a constructor where none is parameterless, lists
// replaced, ISerializationCallbackReceiver called, dictionaries written as plain objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, settings); }

        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }

        class UnityFieldsResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                JsonContract contract = typeof(IDictionary).IsAssignableFrom(objectType) ? CreateObjectContract(objectType) : base.CreateContract(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                if (contract is JsonObjectContract created && created.DefaultCreator == null)
                {
                    created.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                    created.DefaultCreatorNonPublic = false;
                }
                return contract;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> fields = new List<MemberInfo>();
                for (Type t = objectType; t != null; t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Any field type passes and public readonly fields are taken too in this
                        // stub, unlike Unity, which skips readonly fields and fields whose type it
                        // cannot serialize, such as a class not marked [Serializable].
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField))) fields.Add(f);
                    }
                }
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }
    }
}

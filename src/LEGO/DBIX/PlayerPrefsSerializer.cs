using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace LEGO.DBIX
{
    /// <summary>
    /// Stores progress and settings objects in PlayerPrefs as JSON, one key each. As with the
    /// engine's serializer, only public fields that are not [NonSerialized] are stored, and a
    /// class without a parameterless constructor is read back without running a constructor.
    /// </summary>
    public static class PlayerPrefsSerializer
    {
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ContractResolver = new PublicFieldsResolver()
        };

        /// <summary>
        /// Returns null (the default) when nothing is stored under the key.
        /// </summary>
        public static T Load<T>(string path)
        {
            if (!PlayerPrefs.HasKey(path))
                return default(T);

            return JsonConvert.DeserializeObject<T>(PlayerPrefs.GetString(path), _settings);
        }

        /// <summary>
        /// Stores the object's own fields, those of a subclass included, and writes PlayerPrefs out.
        /// </summary>
        public static void Save<T>(string path, T settings)
        {
            PlayerPrefs.SetString(path, JsonConvert.SerializeObject(settings, _settings));
            PlayerPrefs.Save();
        }

        private class PublicFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                foreach (FieldInfo field in objectType.GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (!field.IsDefined(typeof(NonSerializedAttribute), false))
                        members.Add(field);
                }
                return members;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (objectType.GetConstructor(Type.EmptyTypes) == null)
                {
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                return contract;
            }
        }
    }
}

// Stand-in for the UnitySerializer asset: JSON of an object's public read-write properties and back,
// through Newtonsoft.Json, keeping references so objects that point at each other survive.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Serialization
{
	public static class UnitySerializer
	{
		class ReadWriteProperties : DefaultContractResolver
		{
			protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
			{
				return base.CreateProperties(type, memberSerialization).Where(p => p.Readable && p.Writable).ToList();
			}
		}

		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			PreserveReferencesHandling = PreserveReferencesHandling.Objects,
			ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
			ContractResolver = new ReadWriteProperties()
		};

		public static string JSONSerialize(object obj) { return JsonConvert.SerializeObject(obj, settings); }
		public static T JSONDeserialize<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }
	}
}

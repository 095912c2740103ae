/*
 * Converts between JSON text and objects with DataContractJsonSerializer, using UTF-8 in both
 * directions; stringify serializes by the object's runtime type.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Kingdee.DRAVEZA.MobWeb.AcctManager
{
	public static class JSON
	{
		public static T parse<T>(string jsonString)
		{
			using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString)))
			{
				DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
				return (T)ser.ReadObject(stream);
			}
		}
		
		public static string stringify(object jsonObject)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				DataContractJsonSerializer ser = new DataContractJsonSerializer(jsonObject.GetType());
				ser.WriteObject(stream, jsonObject);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}
	}
}

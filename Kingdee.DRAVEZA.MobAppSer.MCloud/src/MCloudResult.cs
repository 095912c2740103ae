using System;
using Kingdee.DRAVEZA.MobAppSer.Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.DRAVEZA.MobAppSer.MCloud
{
  public  class MCloudResult
    {
      private JObject jObj = null;
      public MCloudResult(string  mCloudResult)
      {
          // The reply must be a JSON object. An array or scalar fails this cast, and invalid JSON
          // throws in the parser. A null jObj makes every getter return its fallback.
          jObj = (JObject)JsonConvert.DeserializeObject(mCloudResult);     
      }

      public bool Success()
      {
          if (jObj == null)return false;
          // Throws if "success" is missing. Its text must parse as a bool ("True"/"False").
          return Convert.ToBoolean(jObj["success"].ToString());
      }
      public string  GetErrorCode()
      {
          if (jObj == null) return "";
          return Convert.ToString(GFunction.RNull(jObj["errorCode"], "0"));
      }
      public string GetError()
      {
          if (jObj == null) return "网络连接不正常，请检查！";
          return Convert.ToString(GFunction.RNull(jObj["error"],""));
      }
      public JObject GetDataObj()
      {
          if (jObj == null) return null;
          return (JObject)jObj["data"];
      }

      public JArray GetDataArray()
      {
          if (jObj == null) return null;
          // Throws InvalidCastException when "data" is an object rather than an array.
          return (JArray)jObj["data"];
      }
    }
}

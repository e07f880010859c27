// Replacement of MiniJSON's Json.Deserialize: hands the text on to the framework's JavaScriptSerializer,
// which gives a JSON object as Dictionary<string, object>; text that is not JSON gives null.
using System;
using System.Web.Script.Serialization;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            try
            {
                return new JavaScriptSerializer().DeserializeObject(json);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}

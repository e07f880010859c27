// Replacement of MiniJSON's Json.Deserialize: hands the text on to the framework's JavaScriptSerializer,
// which gives a JSON object as Dictionary<string, object>.
using System.Web.Script.Serialization;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            return new JavaScriptSerializer().DeserializeObject(json);
        }
    }
}

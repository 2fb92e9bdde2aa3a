// Stand-in for the outside library Lostinet (Lostinet.JSON.Serialization.JavaScriptSerializer),
// written from what the program calls. It hands on to System.Web.Extensions' serializer.
namespace Lostinet.JSON.Serialization
{
    /// <summary>
    /// JSON text to and from objects. DeserializeObject gives Dictionary&lt;string, object&gt; for
    /// objects, object[] for arrays and int, long, decimal, bool or string for values.
    /// </summary>
    public class JavaScriptSerializer
    {
        private readonly System.Web.Script.Serialization.JavaScriptSerializer inner =
            new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public string Serialize(object obj)
        {
            return inner.Serialize(obj);
        }

        public object DeserializeObject(string input)
        {
            return inner.DeserializeObject(input);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Lostinet.JSON.Serialization;

namespace Front.utils
{
    /// <summary>
    /// The HTTPS JSON client of the cloud API. Every answer is {"code","msg","data"}; code 0 means
    /// success.
    /// </summary>
    public class RemoteApiService
    {
        /// <summary>
        /// Base address ending with "/", e.g. "https://127.0.0.1:5443/".
        /// </summary>
        public static string serverHost;
        /// <summary>
        /// Set by the sign-in; sent as a Bearer token when not empty.
        /// </summary>
        public static string token;

        private JavaScriptSerializer jsonSerial = new JavaScriptSerializer();

        /// <summary>
        /// POSTs body as JSON to serverHost + path and returns the answer's data. An error answer
        /// throws with the server's msg; a failed request throws with its message.
        /// </summary>
        public object post(string path, Dictionary<string, object> body)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(serverHost.TrimEnd('/') + "/" + path.TrimStart('/'));
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            request.Timeout = 30000;
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers["Authorization"] = "Bearer " + token;
            }
            byte[] data = Encoding.UTF8.GetBytes(jsonSerial.Serialize(body));
            string text;
            try
            {
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (WebResponse response = request.GetResponse())
                {
                    text = readText(response);
                }
            }
            catch (WebException e)
            {
                // An HTTP error status may still carry the server's {"code","msg"} answer.
                if (e.Response == null)
                {
                    throw new Exception(e.Message, e);
                }
                using (WebResponse response = e.Response)
                {
                    text = readText(response);
                }
            }
            Dictionary<string, object> answer;
            try
            {
                answer = jsonSerial.DeserializeObject(text) as Dictionary<string, object>;
            }
            catch (Exception e)
            {
                throw new Exception("Bad answer from " + path + ": " + text, e);
            }
            if (answer == null || !answer.ContainsKey("code"))
            {
                throw new Exception("Bad answer from " + path + ": " + text);
            }
            if (Convert.ToInt32(answer["code"]) != 0)
            {
                throw new Exception(Convert.ToString(answer.ContainsKey("msg") ? answer["msg"] : null));
            }
            return answer.ContainsKey("data") ? answer["data"] : null;
        }

        private static string readText(WebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

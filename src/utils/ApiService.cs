/*
 * Turns each cloud call into one POST. Each method builds a dictionary body, sends it with
 * remote.post to a path relative to the API host, and either converts the returned dictionaries
 * and object arrays into entities or hands them back as they are. login is the only call that
 * changes shared state, by setting the static RemoteApiService.token. Any response that is not an
 * array is read as an empty one by asArray.
 */
using System;
using System.Collections.Generic;
using Front.utils.entity;

namespace Front.utils
{
    /// <summary>
    /// The cloud API calls. Each is one request through RemoteApiService and throws as it does.
    /// </summary>
    public class ApiService
    {
        private RemoteApiService remote = new RemoteApiService();

        /// <summary>
        /// Path of the WebSocket on the API host.
        /// </summary>
        public string WebSocketUrl
        {
            // A fixed path that does not include the host.
            get { return "/ws"; }
        }

        /// <summary>
        /// Signs in, keeps the token in RemoteApiService.token and returns the account's stores.
        /// </summary>
        public List<MerchantEntity> login(string account, string password)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("account", account);
            body.Add("password", password);
            // The response must be a dictionary holding merchantList and token; otherwise the
            // indexers throw and the token is left unchanged.
            Dictionary<string, object> data = remote.post("api/login", body) as Dictionary<string, object>;
            List<MerchantEntity> list = new List<MerchantEntity>();
            foreach (object o in asArray(data["merchantList"]))
            {
                Dictionary<string, object> m = (Dictionary<string, object>)o;
                MerchantEntity merchant = new MerchantEntity();
                // merchantId is required for each store; the text fields fall back to an empty
                // string when missing or null.
                merchant.merchantId = Convert.ToInt64(m["merchantId"]);
                merchant.merchantName = text(m, "merchantName");
                merchant.logo = text(m, "logo");
                merchant.address = text(m, "address");
                merchant.concatMobile = text(m, "concatMobile");
                list.Add(merchant);
            }
            // Set only after every store has been read, so a bad entry leaves the previous token
            // in place.
            RemoteApiService.token = Convert.ToString(data["token"]);
            return list;
        }

        public List<LanguageEntity> getLanguageList(long merchantId)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("merchantId", merchantId);
            List<LanguageEntity> list = new List<LanguageEntity>();
            // Each element must be a dictionary with an id; code may be missing.
            foreach (object o in asArray(remote.post("api/merchant/languages", body)))
            {
                Dictionary<string, object> l = (Dictionary<string, object>)o;
                LanguageEntity language = new LanguageEntity();
                language.id = Convert.ToInt64(l["id"]);
                language.code = text(l, "code");
                list.Add(language);
            }
            return list;
        }

        public void ticketPrintLogCreate(long orderId, string orderSn, string printerIp, int orderType, int schemeId, string schemeName, int orderChannel, long createTime)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("orderId", orderId);
            body.Add("orderSn", orderSn);
            body.Add("printerIp", printerIp);
            body.Add("orderType", orderType);
            body.Add("schemeId", schemeId);
            body.Add("schemeName", schemeName);
            body.Add("orderChannel", orderChannel);
            body.Add("createTime", createTime);
            // The response is not read; only a thrown error reports failure.
            remote.post("api/ticket/printLog", body);
        }

        /// <summary>
        /// The print schemes (printInfo dictionaries: id, name, printerIp, ...) of the order.
        /// </summary>
        public object[] getReprintTask(long orderId)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("orderId", orderId);
            // A response that is not an array gives an empty array.
            return asArray(remote.post("api/ticket/reprintTask", body));
        }

        /// <summary>
        /// One {schemeId, printerIp, commandByteStrList} per scheme; the list holds Base64 command
        /// bytes and is empty for a scheme that is rendered locally.
        /// </summary>
        public object[] getReprintCommand(long orderId, long[] schemeIds)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("orderId", orderId);
            body.Add("schemeIds", schemeIds);
            return asArray(remote.post("api/ticket/reprintCommand", body));
        }

        public void orderDoPay(long orderId)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("orderId", orderId);
            remote.post("api/order/pay", body);
        }

        public void doUploadLog(List<LogEntity> logs)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("logs", logs);
            remote.post("api/log/upload", body);
        }

        public Dictionary<string, object> getOrderInfo(long merchantId, long orderId)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body.Add("merchantId", merchantId);
            body.Add("orderId", orderId);
            // Null when the response is not a dictionary.
            return remote.post("api/order/info", body) as Dictionary<string, object>;
        }

        private static object[] asArray(object data)
        {
            object[] array = data as object[];
            // Null and non-array data both give an empty array, so callers can loop without a null
            // check.
            return array == null ? new object[0] : array;
        }

        private static string text(Dictionary<string, object> d, string key)
        {
            // A missing key or null value gives an empty string; any other value uses ToString.
            return d.ContainsKey(key) && d[key] != null ? d[key].ToString() : "";
        }
    }
}

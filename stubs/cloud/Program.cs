// Stand-in for the store's cloud service: the HTTPS JSON API at program_set.ini api/remote_host that
// ApiService calls, and the secure WebSocket ("wss" + host + ApiService.WebSocketUrl) that MainForm
// keeps open. Every answer is computed from the data file (stubs/cloud/data.json) and the requests;
// what the client reports is kept in memory and can be read at GET /debug/state.
// Start from the repository root (after stubs/cert/make-cert.sh):
//   dotnet run --project stubs/cloud -- [--port 5443] [--data stubs/cloud/data.json] [--cert stubs/cert/out]
// or build it (dotnet build stubs/cloud -c Release) and run dotnet stubs/cloud/bin/Release/net10.0/CloudStub.dll
// with the same options (or the environment variables CLOUD_PORT, CLOUD_DATA, CLOUD_CERT_DIR).
// Listens on 127.0.0.1 only.
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;

int port = int.Parse(Setting(args, "port", "CLOUD_PORT", "5443"));
string dataPath = Setting(args, "data", "CLOUD_DATA", "stubs/cloud/data.json");
string certDir = Setting(args, "cert", "CLOUD_CERT_DIR", "stubs/cert/out");

Cloud cloud = new Cloud(JsonNode.Parse(File.ReadAllText(dataPath)).AsObject());

WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = new string[0] });
builder.Logging.SetMinimumLevel(LogLevel.Warning);
X509Certificate2 certificate = X509Certificate2.CreateFromPemFile(Path.Combine(certDir, "server.crt"), Path.Combine(certDir, "server.key"));
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(certificate)));
WebApplication app = builder.Build();
// Mono's SslStream has no BeginRead/BeginWrite of its own, so the client's (WebSocket4Net) pending
// read holds back its writes until a frame arrives; a keep-alive frame every second lets them through.
app.UseWebSockets(new WebSocketOptions { KeepAliveInterval = TimeSpan.FromSeconds(1) });

// Every /api/ route except the sign-in needs the Bearer token handed out by the sign-in.
app.Use(async (ctx, next) =>
{
    string path = ctx.Request.Path.Value ?? "";
    if (path.StartsWith("/api/") && path != "/api/login" && !cloud.HasToken(ctx.Request.Headers.Authorization.ToString()))
    {
        ctx.Response.StatusCode = 401;
        await Cloud.WriteJson(ctx, new JsonObject { ["code"] = 401, ["msg"] = "not signed in", ["data"] = null });
        return;
    }
    await next();
});

Api("/api/login", cloud.Login);
Api("/api/merchant/languages", b => cloud.Languages(Cloud.Long(b["merchantId"])));
Api("/api/order/info", b => cloud.OrderOf(Cloud.Long(b["merchantId"]), Cloud.Long(b["orderId"])));
Api("/api/ticket/printLog", cloud.PrintLog);
Api("/api/ticket/reprintTask", b => cloud.ReprintTask(Cloud.Long(b["orderId"])));
Api("/api/ticket/reprintCommand", b => cloud.ReprintCommand(Cloud.Long(b["orderId"]), b["schemeIds"] as JsonArray));
Api("/api/order/pay", b => cloud.Pay(Cloud.Long(b["orderId"])));
Api("/api/log/upload", cloud.UploadLogs);
app.MapGet("/debug/state", ctx => Cloud.WriteJson(ctx, cloud.State()));
Api("/debug/order", cloud.AddOrder);
app.Map("/ws", cloud.WebSocketSession);

Console.WriteLine("cloud stand-in on https://127.0.0.1:" + port + "/ (data " + dataPath + ")");
app.Run();

// POST route answering {"code":0,"msg":"ok","data":...}; an error becomes code 1 with its message.
void Api(string path, Func<JsonObject, JsonNode> handler)
{
    app.MapPost(path, async ctx =>
    {
        JsonObject answer;
        try
        {
            JsonObject body = (await JsonNode.ParseAsync(ctx.Request.Body)) as JsonObject ?? new JsonObject();
            answer = new JsonObject { ["code"] = 0, ["msg"] = "ok", ["data"] = handler(body) };
        }
        catch (Exception e)
        {
            answer = new JsonObject { ["code"] = 1, ["msg"] = e.Message, ["data"] = null };
        }
        Console.WriteLine(path + " -> " + answer["code"] + " " + answer["msg"]);
        await Cloud.WriteJson(ctx, answer);
    });
}

static string Setting(string[] args, string name, string env, string fallback)
{
    int i = Array.IndexOf(args, "--" + name);
    if (i >= 0 && i + 1 < args.Length)
    {
        return args[i + 1];
    }
    return Environment.GetEnvironmentVariable(env) ?? fallback;
}

class CloudError : Exception
{
    public CloudError(string message) : base(message) { }
}

/// <summary>A print task: one order printed by one print scheme, known by its score.</summary>
class PrintTask
{
    public long Score;
    public long MerchantId;
    public JsonObject Order;
    public JsonObject Scheme;
    public bool Acked;
}

/// <summary>One open WebSocket; messages go out in order through Outbox.</summary>
class Client
{
    public long MerchantId;
    public Channel<string> Outbox = Channel.CreateUnbounded<string>();
}

class Cloud
{
    static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    readonly object sync = new object();
    readonly JsonObject account;
    readonly List<JsonObject> merchants = new List<JsonObject>();
    readonly List<JsonObject> orders = new List<JsonObject>();
    readonly HashSet<long> ackedOrderIds = new HashSet<long>();
    readonly List<PrintTask> tasks = new List<PrintTask>();
    readonly HashSet<string> tokens = new HashSet<string>();
    readonly List<Client> clients = new List<Client>();
    readonly JsonArray paidOrderIds = new JsonArray();
    readonly JsonArray printLogs = new JsonArray();
    readonly JsonArray ackedScores = new JsonArray();
    readonly JsonArray uploadedLogs = new JsonArray();
    long nextScore = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public Cloud(JsonObject data)
    {
        account = data["account"].AsObject();
        foreach (JsonNode m in data["merchants"].AsArray())
        {
            merchants.Add(m.AsObject());
        }
        foreach (JsonNode o in data["orders"].AsArray())
        {
            orders.Add(o.AsObject());
        }
    }

    public static long Long(JsonNode node)
    {
        if (node == null)
        {
            throw new CloudError("a number is missing");
        }
        return node.GetValueKind() == JsonValueKind.String ? long.Parse(node.GetValue<string>()) : node.GetValue<long>();
    }

    static string Text(JsonNode node)
    {
        return node == null ? "" : node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
    }

    static long Now()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public static Task WriteJson(HttpContext ctx, JsonNode node)
    {
        ctx.Response.ContentType = "application/json; charset=utf-8";
        return ctx.Response.WriteAsync(node.ToJsonString(Json));
    }

    public bool HasToken(string authorization)
    {
        lock (sync)
        {
            return authorization.StartsWith("Bearer ") && tokens.Contains(authorization.Substring(7).Trim());
        }
    }

    // ---- data look-ups (callers hold sync) ----

    JsonObject Merchant(long merchantId)
    {
        JsonObject m = merchants.FirstOrDefault(x => Long(x["merchantId"]) == merchantId);
        if (m == null)
        {
            throw new CloudError("store " + merchantId + " not found");
        }
        return m;
    }

    JsonObject Order(long orderId)
    {
        JsonObject o = orders.FirstOrDefault(x => Long(x["orderId"]) == orderId);
        if (o == null)
        {
            throw new CloudError("order " + orderId + " not found");
        }
        return o;
    }

    /// <summary>The schemes of the order's store whose id appears in a meal's mealPrintingSchemeIds.</summary>
    List<JsonObject> SchemesOf(JsonObject order)
    {
        HashSet<long> used = new HashSet<long>();
        foreach (JsonNode meal in order["orderMealInfoVOList"]?.AsArray() ?? new JsonArray())
        {
            foreach (JsonNode id in meal["mealPrintingSchemeIds"]?.AsArray() ?? new JsonArray())
            {
                used.Add(Long(id));
            }
        }
        return Merchant(Long(order["merchantId"]))["printSchemes"].AsArray().Select(s => s.AsObject()).Where(s => used.Contains(Long(s["id"]))).ToList();
    }

    /// <summary>The scheme as PrintTaskJob reads it: the data's fields plus languageCodeByIdMap.</summary>
    JsonObject PrintInfo(JsonObject scheme, long merchantId)
    {
        JsonObject info = scheme.DeepClone().AsObject();
        info.Remove("serverCommand");
        JsonObject map = new JsonObject();
        foreach (JsonNode l in Merchant(merchantId)["languages"].AsArray())
        {
            map[Long(l["id"]).ToString()] = Text(l["code"]).Replace("-", "_");
        }
        info["languageCodeByIdMap"] = map;
        return info;
    }

    /// <summary>{schemeId, printerIp, commandByteStrList}: Base64 ESC/POS bytes for a scheme marked
    /// serverCommand, an empty list for a scheme printed locally.</summary>
    JsonObject Command(JsonObject order, JsonObject scheme)
    {
        JsonArray list = new JsonArray();
        if (scheme["serverCommand"]?.GetValue<bool>() == true)
        {
            foreach (byte[] bytes in EscPos(order, scheme))
            {
                list.Add(Convert.ToBase64String(bytes));
            }
        }
        return new JsonObject { ["schemeId"] = Long(scheme["id"]), ["printerIp"] = Text(scheme["printerIp"]), ["commandByteStrList"] = list };
    }

    /// <summary>A plain text ticket: ESC @, scheme name, big ticket number, the scheme's meals, then
    /// feed and cut (ESC d 4, GS V 66 0).</summary>
    List<byte[]> EscPos(JsonObject order, JsonObject scheme)
    {
        long schemeId = Long(scheme["id"]);
        JsonObject merchant = Merchant(Long(order["merchantId"]));
        string enId = merchant["languages"].AsArray().Where(l => Text(l["code"]) == "en").Select(l => Long(l["id"]).ToString()).FirstOrDefault() ?? "";
        MemoryStream ticket = new MemoryStream();
        void Bytes(params byte[] b) => ticket.Write(b, 0, b.Length);
        void Line(string s) => Bytes(Encoding.ASCII.GetBytes(s + "\n"));
        Bytes(0x1B, 0x40);
        Bytes(0x1B, 0x61, 1);
        Line(Text(merchant["merchantName"]) + " - " + Text(scheme["name"]));
        Bytes(0x1D, 0x21, 0x11);
        Line("#" + Text(order["ticketNum"]));
        Bytes(0x1D, 0x21, 0x00);
        Bytes(0x1B, 0x61, 0);
        Line("Order " + Text(order["orderSn"]));
        Line(DateTimeOffset.FromUnixTimeMilliseconds(Long(order["createTime"])).ToLocalTime().ToString("yyyy-MM-dd HH:mm"));
        Line(new string('-', 32));
        foreach (JsonNode meal in order["orderMealInfoVOList"]?.AsArray() ?? new JsonArray())
        {
            if (!(meal["mealPrintingSchemeIds"]?.AsArray() ?? new JsonArray()).Any(id => Long(id) == schemeId))
            {
                continue;
            }
            string name = Text(meal["mealNameLanguages"]?[enId]);
            Line(Text(meal["quantity"]) + " x " + (name.Length > 0 ? name : Text(meal["mealName"])));
            foreach (JsonNode modifier in meal["orderModifierInfoVOList"]?.AsArray() ?? new JsonArray())
            {
                Line("    + " + Text(modifier["modifierName"]));
            }
            if (Text(meal["note"]).Length > 0)
            {
                Line("    Note: " + Text(meal["note"]));
            }
        }
        Line(new string('-', 32));
        if (Text(order["note"]).Length > 0)
        {
            Line("Note: " + Text(order["note"]));
        }
        return new List<byte[]> { ticket.ToArray(), new byte[] { 0x1B, 0x64, 4, 0x1D, 0x56, 66, 0 } };
    }

    // ---- HTTP API ----

    public JsonNode Login(JsonObject body)
    {
        lock (sync)
        {
            if (Text(body["account"]) != Text(account["account"]) || Text(body["password"]) != Text(account["password"]))
            {
                throw new CloudError("account or password is wrong");
            }
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLower();
            tokens.Add(token);
            JsonArray list = new JsonArray();
            foreach (JsonNode id in account["merchantIds"].AsArray())
            {
                JsonObject m = Merchant(Long(id));
                list.Add(new JsonObject
                {
                    ["merchantId"] = Long(m["merchantId"]),
                    ["merchantName"] = Text(m["merchantName"]),
                    ["logo"] = Text(m["logo"]),
                    ["address"] = Text(m["address"]),
                    ["concatMobile"] = Text(m["concatMobile"])
                });
            }
            return new JsonObject { ["token"] = token, ["merchantList"] = list };
        }
    }

    public JsonNode Languages(long merchantId)
    {
        lock (sync)
        {
            return Merchant(merchantId)["languages"].DeepClone();
        }
    }

    public JsonNode OrderOf(long merchantId, long orderId)
    {
        lock (sync)
        {
            JsonObject order = Order(orderId);
            if (Long(order["merchantId"]) != merchantId)
            {
                throw new CloudError("order " + orderId + " is not of store " + merchantId);
            }
            return order.DeepClone();
        }
    }

    public JsonNode PrintLog(JsonObject body)
    {
        lock (sync)
        {
            Order(Long(body["orderId"]));
            printLogs.Add(body.DeepClone());
            return null;
        }
    }

    public JsonNode ReprintTask(long orderId)
    {
        lock (sync)
        {
            JsonObject order = Order(orderId);
            return new JsonArray(SchemesOf(order).Select(s => (JsonNode)PrintInfo(s, Long(order["merchantId"]))).ToArray());
        }
    }

    public JsonNode ReprintCommand(long orderId, JsonArray schemeIds)
    {
        lock (sync)
        {
            JsonObject order = Order(orderId);
            JsonArray schemes = Merchant(Long(order["merchantId"]))["printSchemes"].AsArray();
            JsonArray list = new JsonArray();
            foreach (JsonNode id in schemeIds ?? new JsonArray())
            {
                JsonNode scheme = schemes.FirstOrDefault(s => Long(s["id"]) == Long(id));
                if (scheme == null)
                {
                    throw new CloudError("print scheme " + Long(id) + " not found for order " + orderId);
                }
                list.Add(Command(order, scheme.AsObject()));
            }
            return list;
        }
    }

    public JsonNode Pay(long orderId)
    {
        lock (sync)
        {
            Order(orderId)["payStatus"] = "2";
            paidOrderIds.Add(orderId);
            return null;
        }
    }

    public JsonNode UploadLogs(JsonObject body)
    {
        lock (sync)
        {
            foreach (JsonNode log in body["logs"]?.AsArray() ?? new JsonArray())
            {
                uploadedLogs.Add(log.DeepClone());
            }
            return null;
        }
    }

    public JsonObject State()
    {
        lock (sync)
        {
            return new JsonObject
            {
                ["paidOrderIds"] = paidOrderIds.DeepClone(),
                ["printLogs"] = printLogs.DeepClone(),
                ["ackedScores"] = ackedScores.DeepClone(),
                ["uploadedLogs"] = uploadedLogs.DeepClone(),
                ["ackedOrderIds"] = new JsonArray(ackedOrderIds.Select(id => (JsonNode)id).ToArray()),
                ["printTasks"] = new JsonArray(tasks.Select(t => (JsonNode)new JsonObject
                {
                    ["score"] = t.Score,
                    ["orderId"] = Long(t.Order["orderId"]),
                    ["schemeId"] = Long(t.Scheme["id"]),
                    ["acked"] = t.Acked
                }).ToArray()),
                ["sockets"] = clients.Count
            };
        }
    }

    /// <summary>Adds an order (orderId given or the next free one) and announces it with a 9.</summary>
    public JsonNode AddOrder(JsonObject order)
    {
        long merchantId;
        long orderId;
        lock (sync)
        {
            merchantId = Long(order["merchantId"]);
            Merchant(merchantId);
            orderId = order["orderId"] == null ? orders.Max(o => Long(o["orderId"])) + 1 : Long(order["orderId"]);
            if (orders.Any(o => Long(o["orderId"]) == orderId))
            {
                throw new CloudError("order " + orderId + " exists");
            }
            order["orderId"] = orderId;
            orders.Add(order);
        }
        Send(merchantId, new JsonObject { ["type"] = 9, ["orderVO"] = new JsonObject { ["orderId"] = orderId } });
        return new JsonObject { ["orderId"] = orderId };
    }

    // ---- WebSocket ----

    void Send(long merchantId, JsonNode message)
    {
        string text = message.ToJsonString(Json);
        lock (sync)
        {
            foreach (Client c in clients.Where(c => c.MerchantId == merchantId))
            {
                c.Outbox.Writer.TryWrite(text);
            }
        }
    }

    JsonObject OrderList(IEnumerable<JsonObject> list)
    {
        return new JsonObject
        {
            ["type"] = 101,
            ["list"] = new JsonArray(list.Select(o => o.DeepClone()).ToArray()),
            ["time"] = Now().ToString()
        };
    }

    public async Task WebSocketSession(HttpContext ctx)
    {
        long merchantId;
        if (!ctx.WebSockets.IsWebSocketRequest || !long.TryParse(ctx.Request.Query["merchantId"], out merchantId))
        {
            ctx.Response.StatusCode = 400;
            return;
        }
        lock (sync)
        {
            if (!merchants.Any(m => Long(m["merchantId"]) == merchantId))
            {
                ctx.Response.StatusCode = 404;
                return;
            }
        }
        WebSocket ws = await ctx.WebSockets.AcceptWebSocketAsync();
        Client client = new Client { MerchantId = merchantId };
        lock (sync)
        {
            clients.Add(client);
        }
        Console.WriteLine("ws open: store " + merchantId + " " + ctx.Request.QueryString);
        Task writer = Task.Run(async () =>
        {
            await foreach (string text in client.Outbox.Reader.ReadAllAsync())
            {
                Console.WriteLine("ws -> " + merchantId + ": " + (text.Length > 300 ? text.Substring(0, 300) + "..." : text));
                await ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
        });
        try
        {
            byte[] buffer = new byte[65536];
            MemoryStream message = new MemoryStream();
            while (ws.State == WebSocketState.Open)
            {
                WebSocketReceiveResult r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    break;
                }
                message.Write(buffer, 0, r.Count);
                if (r.EndOfMessage)
                {
                    string text = Encoding.UTF8.GetString(message.ToArray());
                    message.SetLength(0);
                    Console.WriteLine("ws <- " + merchantId + ": " + text);
                    try
                    {
                        Handle(client, JsonNode.Parse(text) as JsonObject);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ws message not handled: " + e.Message);
                    }
                }
            }
        }
        catch (Exception e) when (e is WebSocketException || e is IOException || e is OperationCanceledException)
        {
        }
        finally
        {
            lock (sync)
            {
                clients.Remove(client);
            }
            client.Outbox.Writer.TryComplete();
            try
            {
                await writer;
            }
            catch (Exception)
            {
            }
            Console.WriteLine("ws closed: store " + merchantId);
        }
    }

    /// <summary>One client message, by ImReceiveType.</summary>
    void Handle(Client client, JsonObject msg)
    {
        if (msg == null || msg["ImReceiveType"] == null)
        {
            return;
        }
        long merchantId = client.MerchantId;
        List<JsonNode> replies = new List<JsonNode>();
        bool announce = false;
        lock (sync)
        {
            switch (Long(msg["ImReceiveType"]))
            {
                case 1:
                    // Opened: tell the client if print tasks wait.
                    announce = tasks.Any(t => t.MerchantId == merchantId && !t.Acked);
                    break;
                case 4:
                    // Heartbeat: the server time as a bare number.
                    client.Outbox.Writer.TryWrite(Now().ToString());
                    break;
                case 100:
                    // Pull: what came after the cursor ("time", seconds; "0" is the start).
                    long after = msg["time"] == null ? 0 : Long(msg["time"]) * 1000;
                    replies.Add(OrderList(orders
                        .Where(o => Long(o["merchantId"]) == merchantId && !ackedOrderIds.Contains(Long(o["orderId"])) && Long(o["createTime"]) > after)
                        .OrderBy(o => Long(o["createTime"])).ThenBy(o => Long(o["orderId"])).Take(10)));
                    break;
                case 110:
                    HashSet<long> wanted = new HashSet<long>((msg["orderIds"]?.AsArray() ?? new JsonArray()).Select(Long));
                    replies.Add(OrderList(orders.Where(o => Long(o["merchantId"]) == merchantId && wanted.Contains(Long(o["orderId"])))));
                    break;
                case 105:
                    // Received: an order acknowledged the first time gets one task per scheme it uses.
                    foreach (JsonNode id in msg["orderIds"]?.AsArray() ?? new JsonArray())
                    {
                        JsonObject order = orders.FirstOrDefault(o => Long(o["orderId"]) == Long(id) && Long(o["merchantId"]) == merchantId);
                        if (order != null && ackedOrderIds.Add(Long(id)))
                        {
                            foreach (JsonObject scheme in SchemesOf(order))
                            {
                                tasks.Add(new PrintTask { Score = ++nextScore, MerchantId = merchantId, Order = order, Scheme = scheme });
                                announce = true;
                            }
                        }
                    }
                    break;
                case 2:
                    List<PrintTask> waiting = tasks.Where(t => t.MerchantId == merchantId && !t.Acked).ToList();
                    for (int i = 0; i < waiting.Count; i++)
                    {
                        PrintTask t = waiting[i];
                        JsonObject body = new JsonObject
                        {
                            ["orderId"] = Long(t.Order["orderId"]),
                            ["score"] = t.Score,
                            ["schemeId"] = Long(t.Scheme["id"]),
                            ["isLast"] = i == waiting.Count - 1,
                            ["type"] = 0,
                            ["orderInfo"] = t.Order.ToJsonString(Json),
                            ["printInfo"] = PrintInfo(t.Scheme, merchantId).ToJsonString(Json)
                        };
                        if (t.Scheme["serverCommand"]?.GetValue<bool>() == true)
                        {
                            JsonObject command = Command(t.Order, t.Scheme);
                            command.Remove("schemeId");
                            body["orderTicketPrinterCommand"] = command;
                        }
                        replies.Add(new JsonObject { ["type"] = 12, ["imBody"] = body.ToJsonString(Json) });
                    }
                    break;
                case 3:
                    long score = Long(msg["score"]);
                    foreach (PrintTask t in tasks.Where(t => t.Score == score && !t.Acked))
                    {
                        t.Acked = true;
                        ackedScores.Add(score);
                    }
                    break;
            }
            foreach (JsonNode reply in replies)
            {
                client.Outbox.Writer.TryWrite(reply.ToJsonString(Json));
            }
        }
        if (announce)
        {
            string printIp;
            lock (sync)
            {
                printIp = tasks.Where(t => t.MerchantId == merchantId && !t.Acked).Select(t => Text(t.Scheme["printerIp"])).FirstOrDefault() ?? "";
            }
            Send(merchantId, new JsonObject { ["type"] = 8, ["printIp"] = printIp });
        }
    }
}

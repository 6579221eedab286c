// Stand-in for the book store's server: a small HTTP service on 127.0.0.1 that serves the
// catalogue, images, book zips and banners, and answers the account calls.
//
// Run: dotnet run --project stubs/BookStoreService -- --port 8085 [--data <dir>]
//   --data keeps the accounts in <dir>/state.json (loaded at start, written after each call).
// In-process: var s = new Service(); string url = s.Start(0); ... s.Stop();
//   url is "http://127.0.0.1:<port>" (ScenesManager.Url; storeName "store"; the banner server
//   is url + "/").
//
// STATIC CONTENT (GET and HEAD; "Range: bytes=a-b" gives 206 with "Content-Range: bytes a-b/total";
// queries such as ?t= and ?index= are ignored, and runs of slashes count as one)
//   /store/data.time                          text, a hash of data/catalogue.json
//   /store/data.bor                           the catalogue (data/catalogue.json) in BOR
//   /store/covers/<lang>/<key>[@2x].jpg       64x64 (128x128) placeholder JPEG
//   /store/screens/<lang>/<key>-<i>[@2x].jpg  128x72 (256x144) placeholder JPEG, i < screens_count
//   /store/books/<token>/[<prefix>-]<lang>-lowres.zip   the book's zip; <token> comes from books/link.
//                                             A book is converted from data/books/<key>, or from the
//                                             folder that the catalogue's "book_sources" names for it.
//                                             It is sent at a phone network's pace, Service.Pace bytes
//                                             a second (2 KB: a sample book takes a few seconds)
//   /adv/m4_ar/BannerConfig.plist             XML plist made from data/banners.json
//   /adv/m4_ar/<id>/<imageNormal>[@2x].png    128x64 (256x128) placeholder PNG
//
// ACCOUNT CALLS: JSON-RPC 2.0 over HTTP POST to /store/api. The body is one request
//   {"jsonrpc": "2.0", "method": "user/info", "params": {...}, "id": 1}
// or an array of them (answered by an array in the same order). Each answer is
//   {"jsonrpc": "2.0", "id": 1, "result": {...}}  or  {"jsonrpc": "2.0", "id": 1, "error": {"code": -32005, "message": "authorization_required"}}
// Every method except user/device needs the header "Authorization: Bearer <user_key>", the key
// that user/device, user/signup or user/signin returned. Times are Unix seconds (UTC).
//
//   user/device   {device_id}          -> account: {user_key, user_id, email, signed_in, coins, app_versions}
//                 restores the account last used on that device, or creates one (0 coins).
//                 app_versions: the catalogue's "app_versions" (or Service.AppVersions), [{platform,
//                 version}], the lowest app version accepted on each platform (AppVersion entries).
//   user/info     {}                   -> account
//   user/signup   {email, password}    -> account. Gives the caller's account this e-mail and
//                 password; a caller that already has an e-mail gets a new account. E-mail in use: -32010.
//   user/signin   {email, password}    -> the account of that e-mail (the device now restores it).
//                 Unknown e-mail: -32011. Wrong password: -32012.
//   user/forgot   {email}              -> {email}. Unknown e-mail: -32011.
//   user/data     {}                   -> {coins, books: [{key, rate (float, mean of all users),
//                 user_rate (int, -1 if none), purchased, favorite, free, [expires_at]}]}
//                 (the array Data.UpdateBooksData reads; expires_at only while a book's
//                 "temp_free_hours" since account creation last).
//   bonuses/all   {platform}           -> {available_bonuses: the catalogue's "bonuses" ({<key>: [{once,
//                 purchasable, interval}]}), user_bonuses: {<key>: {time}} for each bonus the user took}
//   bonuses/action {platform, action, time (seconds since local midnight)}
//                 -> {coins_added, coins}. Credits the coins of the bonus' purchasable in-app.
//                 A "once" bonus is taken once; another is taken again when now >= time + interval,
//                 where time is the local midnight of the last take (now - the sent time); asked
//                 sooner (a device date ahead), it answers coins_added 0 and credits nothing.
//                 "register" needs an e-mail. Unknown action: -32020. Not available: -32021.
//                 Both bonuses calls keep their platform as the account's Platform.
//   books/link    {key}                -> {key, link: "/books/<token>/"}; the client downloads
//                 <store url> + link + "android-<lang>-lowres.zip". Only for free books, books the
//                 user bought, and temp-free books. Unknown book: -32030. Not open: -32031.
//   books/rate    {key, rate (int)}    -> {key, rate, user_rate}
//   books/favorite {key, favorite}     -> {key, favorite}
//   purchases/receipt {product, receipt} -> {receipt_id, product, coins_added, coins}. product: a
//                 "consumable" in-app id; receipt: the IAP receipt's Payload, a JSON string
//                 {"productId": <in-app id or one of its platform ids>, "transactionId": "..."}.
//                 Each transaction credits the in-app's coins once (a repeat adds 0).
//                 Not a consumable in-app: -32040. Bad receipt: -32041.
//   purchases/coins {product}          -> {receipt_id, product, books: [keys], coins}. Buys the
//                 books whose "inapp" is product for that in-app's coins (nothing is charged
//                 when they are all bought already). No such book: -32040. Short of coins: -32042.
//   events/sync   {events: {<guid>: event}} -> {synced: {<guid>: true}} (stores the events;
//                 pass "synced" to UserPreferences.RemoveSyncedEvents).
//
// Errors: -32700 parse_error, -32600 invalid_request, -32601 method_not_found,
//   -32602 invalid_params, -32005 authorization_required (no or unknown user key), and the
//   codes above. Messages are snake_case words; a client that reports a failure as
//   "<message> (<code>)" lets Registration find "-32005" and the error table match the message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace BookStoreService
{
    public class User
    {
        public string Id, Key, Device, Email, Password;
        public int Coins;
        public string Platform;   // the "platform" of its last bonuses call
        public long Created;
        public Dictionary<string, long> Bonuses = new Dictionary<string, long>();
        public Dictionary<string, int> Rates = new Dictionary<string, int>();
        public HashSet<string> Purchased = new HashSet<string>(), Favorites = new HashSet<string>();
        public Dictionary<string, JsonNode> Events = new Dictionary<string, JsonNode>();
    }

    public class State
    {
        public int LastUser, LastReceipt;
        public Dictionary<string, User> Users = new Dictionary<string, User>();      // by user key
        public Dictionary<string, string> Devices = new Dictionary<string, string>(); // device -> user key
        public Dictionary<string, int> Receipts = new Dictionary<string, int>();     // transaction -> receipt id
        public Dictionary<string, string> Links = new Dictionary<string, string>();  // token -> book key
    }

    class RpcError : Exception
    {
        public int Code;
        public RpcError(int code, string message) : base(message) { Code = code; }
    }

    public class Service
    {
        public const string StoreName = "store";
        public State State = new State();
        public Func<long> Clock = () => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        /// <summary>The accounts' "app_versions": the catalogue's at start, an in-process caller may set others.</summary>
        public JsonNode AppVersions;
        /// <summary>Bytes a second a book's zip is sent at, a tenth at a time (0: at once); read as it is sent.</summary>
        public int Pace = PhonePace;
        public const int PhonePace = 2048;

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        readonly string stateFile, dataTime;
        readonly byte[] dataBor, bannerPlist;
        readonly JsonObject catalogue;
        readonly Dictionary<string, JsonObject> books = new Dictionary<string, JsonObject>();
        readonly Dictionary<string, int> screens = new Dictionary<string, int>();   // "<lang>/<key>" -> screens_count
        readonly Dictionary<string, byte[]> zips = new Dictionary<string, byte[]>();
        readonly HashSet<string> bannerImages = new HashSet<string>();
        HttpListener listener;

        public Service(string stateDir = null)
        {
            string dataDir = Path.Combine(AppContext.BaseDirectory, "data");
            byte[] source = File.ReadAllBytes(Path.Combine(dataDir, "catalogue.json"));
            catalogue = JsonNode.Parse(source).AsObject();
            dataTime = Convert.ToHexString(SHA256.HashData(source)).Substring(0, 16);
            dataBor = Bor.Encode(Bor.FromJson(catalogue));
            AppVersions = catalogue["app_versions"];
            foreach (var locale in catalogue["locales"].AsObject())
                foreach (JsonObject book in locale.Value["books"].AsArray())
                {
                    string key = (string)book["key"];
                    screens[locale.Key + "/" + key] = (int?)book["screens_count"] ?? 0;
                    if (!books.ContainsKey(key)) books[key] = book;
                }
            foreach (string key in books.Keys)
                zips[key] = Content.Zip(Path.Combine(dataDir, "books", (string)catalogue["book_sources"]?[key] ?? key), key);
            JsonNode banners = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "banners.json")));
            bannerPlist = Content.Plist(banners);
            foreach (var list in banners.AsObject())
                foreach (JsonNode b in list.Value.AsArray())
                    bannerImages.Add(b["id"] + "/" + b["imageNormal"]);
            if (stateDir != null)
            {
                Directory.CreateDirectory(stateDir);
                stateFile = Path.Combine(stateDir, "state.json");
                if (File.Exists(stateFile)) State = JsonSerializer.Deserialize<State>(File.ReadAllText(stateFile), Options);
            }
        }

        /// <summary>Listens on 127.0.0.1:port (a free port when 0) and returns "http://127.0.0.1:port".</summary>
        public string Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            string url = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
            return url;
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>The account with this user id, or null.</summary>
        public User FindUser(string userId)
        {
            lock (State) return State.Users.Values.FirstOrDefault(u => u.Id == userId);
        }

        static void Main(string[] args)
        {
            int port = 8085;
            string stateDir = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") stateDir = args[i + 1];
            string url = new Service(stateDir).Start(port);
            Console.WriteLine("Book store service: " + url + "/" + StoreName + " (banners: " + url + "/)");
            Thread.Sleep(Timeout.Infinite);
        }

        void Handle(HttpListenerContext c)
        {
            try
            {
                string path = Regex.Replace(c.Request.RawUrl.Split('?')[0], "/+", "/");
                if (c.Request.HttpMethod == "POST" && path == "/" + StoreName + "/api")
                {
                    string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    string auth = c.Request.Headers["Authorization"];
                    Send(c, Encoding.UTF8.GetBytes(Api(body, auth != null && auth.StartsWith("Bearer ") ? auth.Substring(7) : null)), "application/json");
                    return;
                }
                string type;
                byte[] data = Static(path, out type);
                if (data == null) { c.Response.StatusCode = 404; c.Response.Close(); }
                else Send(c, data, type, path.EndsWith(".zip"));
            }
            catch (Exception e)
            {
                // A client that stops reading (a paused download) is no fault.
                if (!(e is HttpListenerException)) Console.Error.WriteLine(e);
                c.Response.Abort();
            }
        }

        byte[] Static(string path, out string type)
        {
            string s = "/" + StoreName;
            Match m;
            type = "image/jpeg";
            if ((m = Regex.Match(path, "^" + s + "/covers/([^/]+)/([^/]+?)(@2x)?\\.jpg$")).Success && screens.ContainsKey(m.Groups[1] + "/" + m.Groups[2]))
                return Content.Jpeg(m.Groups[3].Success ? 128 : 64, m.Groups[3].Success ? 128 : 64);
            if ((m = Regex.Match(path, "^" + s + "/screens/([^/]+)/([^/]+)-(\\d+)(@2x)?\\.jpg$")).Success
                && screens.TryGetValue(m.Groups[1] + "/" + m.Groups[2], out int count) && int.Parse(m.Groups[3].Value) < count)
                return Content.Jpeg(m.Groups[4].Success ? 256 : 128, m.Groups[4].Success ? 144 : 72);
            type = "image/png";
            if ((m = Regex.Match(path, "^/adv/m4_ar/([^/]+)/([^/]+?)(@2x)?\\.png$")).Success && bannerImages.Contains(m.Groups[1] + "/" + m.Groups[2]))
                return Content.Png(m.Groups[3].Success ? 256 : 128, m.Groups[3].Success ? 128 : 64);
            type = "application/octet-stream";
            if (path == s + "/data.bor") return dataBor;
            if ((m = Regex.Match(path, "^" + s + "/books/([^/]+)/(?:.*-)?([^-/]+)-lowres\\.zip$")).Success)
                lock (State)
                    if (State.Links.TryGetValue(m.Groups[1].Value, out string key) && screens.ContainsKey(m.Groups[2] + "/" + key))
                        return zips[key];
            type = "text/plain";
            if (path == s + "/data.time") return Encoding.UTF8.GetBytes(dataTime);
            type = "application/x-plist";
            return path == "/adv/m4_ar/BannerConfig.plist" ? bannerPlist : null;
        }

        void Send(HttpListenerContext c, byte[] body, string type, bool paced = false)
        {
            long from = 0, to = body.Length - 1;
            Match m = Regex.Match(c.Request.Headers["Range"] ?? "", "^bytes=(\\d+)-(\\d*)$");
            if (m.Success)
            {
                from = long.Parse(m.Groups[1].Value);
                if (m.Groups[2].Value != "") to = Math.Min(to, long.Parse(m.Groups[2].Value));
                if (from > to)
                {
                    c.Response.StatusCode = 416;
                    c.Response.AddHeader("Content-Range", "bytes */" + body.Length);
                    c.Response.Close();
                    return;
                }
                c.Response.StatusCode = 206;
                c.Response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + body.Length);
            }
            c.Response.ContentType = type;
            c.Response.ContentLength64 = to - from + 1;
            for (long at = from; at <= to && c.Request.HttpMethod != "HEAD"; )
            {
                int n = (int)Math.Min(to - at + 1, paced && Pace > 0 ? Pace / 10 : int.MaxValue);
                c.Response.OutputStream.Write(body, (int)at, n);
                at += n;
                if (paced && at <= to) Thread.Sleep(100);
            }
            c.Response.Close();
        }

        string Api(string body, string userKey)
        {
            JsonNode request;
            try { request = JsonNode.Parse(body); }
            catch (JsonException) { return Answer(null, null, new RpcError(-32700, "parse_error")).ToJsonString(); }
            lock (State)
            {
                JsonNode answer = request is JsonArray batch ? new JsonArray(batch.Select(r => Call(r, userKey)).ToArray()) : Call(request, userKey);
                if (stateFile != null) File.WriteAllText(stateFile, JsonSerializer.Serialize(State, Options));
                return answer.ToJsonString();
            }
        }

        static JsonObject Answer(JsonNode id, JsonNode result, RpcError error)
        {
            var answer = new JsonObject { ["jsonrpc"] = "2.0", ["id"] = id == null ? null : id.DeepClone() };
            if (error == null) answer["result"] = result;
            else answer["error"] = new JsonObject { ["code"] = error.Code, ["message"] = error.Message };
            return answer;
        }

        JsonNode Call(JsonNode request, string userKey)
        {
            var r = request as JsonObject;
            if (r == null || !(r["method"] is JsonValue)) return Answer(null, null, new RpcError(-32600, "invalid_request"));
            try
            {
                return Answer(r["id"], Run((string)r["method"], r["params"] as JsonObject ?? new JsonObject(), userKey), null);
            }
            catch (RpcError e) { return Answer(r["id"], null, e); }
            catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is NullReferenceException)
            {
                return Answer(r["id"], null, new RpcError(-32602, "invalid_params"));
            }
        }

        static string Text(JsonObject p, string name)
        {
            string value = (string)p[name];
            if (string.IsNullOrEmpty(value)) throw new RpcError(-32602, "invalid_params");
            return value;
        }

        static string Hash(string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
        }

        JsonObject Book(string key)
        {
            JsonObject book;
            if (!books.TryGetValue(key, out book)) throw new RpcError(-32030, "unknown_book");
            return book;
        }

        int InAppCoins(string id)
        {
            return (int?)catalogue["inapps"][id ?? ""]?["coins"] ?? 0;
        }

        long TempFreeUntil(User u, JsonObject book)
        {
            int? hours = (int?)book["temp_free_hours"];
            return hours == null ? 0 : u.Created + hours.Value * 3600L;
        }

        User NewUser(string device)
        {
            var u = new User { Id = (++State.LastUser).ToString(), Key = Guid.NewGuid().ToString("N"), Device = device, Created = Clock() };
            State.Users[u.Key] = u;
            State.Devices[device] = u.Key;
            return u;
        }

        JsonObject Account(User u)
        {
            return new JsonObject { ["user_key"] = u.Key, ["user_id"] = u.Id, ["email"] = u.Email, ["signed_in"] = u.Email != null, ["coins"] = u.Coins,
                ["app_versions"] = AppVersions?.DeepClone() };
        }

        // The mean of all users' rates of a book (0 when none).
        float Rate(string key)
        {
            var rates = State.Users.Values.Where(x => x.Rates.ContainsKey(key)).Select(x => x.Rates[key]).ToList();
            return rates.Count == 0 ? 0f : (float)rates.Average();
        }

        JsonObject BookState(User u, string key)
        {
            int userRate;
            var state = new JsonObject
            {
                ["key"] = key,
                ["rate"] = Rate(key),
                ["user_rate"] = u.Rates.TryGetValue(key, out userRate) ? userRate : -1,
                ["purchased"] = u.Purchased.Contains(key),
                ["favorite"] = u.Favorites.Contains(key),
                ["free"] = (bool?)books[key]["is_free"] ?? false,
            };
            long until = TempFreeUntil(u, books[key]);
            if (until > Clock()) state["expires_at"] = until;
            return state;
        }

        JsonNode Run(string method, JsonObject p, string userKey)
        {
            User u;
            if (method == "user/device")
            {
                string device = Text(p, "device_id");
                string key;
                return Account(State.Devices.TryGetValue(device, out key) ? State.Users[key] : NewUser(device));
            }
            if (userKey == null || !State.Users.TryGetValue(userKey, out u)) throw new RpcError(-32005, "authorization_required");
            long now = Clock();
            if (method.StartsWith("bonuses/")) u.Platform = (string)p["platform"];
            switch (method)
            {
                case "user/info":
                    return Account(u);
                case "user/signup":
                case "user/signin":
                case "user/forgot":
                {
                    string email = Text(p, "email").Trim().ToLowerInvariant();
                    User owner = State.Users.Values.FirstOrDefault(x => x.Email == email);
                    if (method == "user/signup")
                    {
                        if (owner != null) throw new RpcError(-32010, "email_exists");
                        string password = Text(p, "password");
                        if (u.Email != null) u = NewUser(u.Device);
                        u.Email = email;
                        u.Password = Hash(password);
                        return Account(u);
                    }
                    if (owner == null) throw new RpcError(-32011, "user_not_found");
                    if (method == "user/forgot") return new JsonObject { ["email"] = email };
                    if (owner.Password != Hash(Text(p, "password"))) throw new RpcError(-32012, "wrong_password");
                    State.Devices[u.Device] = owner.Key;
                    return Account(owner);
                }
                case "user/data":
                    return new JsonObject { ["coins"] = u.Coins, ["books"] = new JsonArray(books.Keys.Select(k => (JsonNode)BookState(u, k)).ToArray()) };
                case "bonuses/all":
                {
                    var taken = new JsonObject();
                    foreach (var b in u.Bonuses) taken[b.Key] = new JsonObject { ["time"] = b.Value };
                    return new JsonObject { ["available_bonuses"] = catalogue["bonuses"].DeepClone(), ["user_bonuses"] = taken };
                }
                case "bonuses/action":
                {
                    string action = Text(p, "action");
                    JsonNode bonus = catalogue["bonuses"][action]?[0];
                    if (bonus == null) throw new RpcError(-32020, "unknown_bonus");
                    bool once = (bool?)bonus["once"] ?? true;
                    long last;
                    bool taken = u.Bonuses.TryGetValue(action, out last);
                    if ((once && taken) || (action == "register" && u.Email == null))
                        throw new RpcError(-32021, "bonus_not_available");
                    // A repeated bonus asked for too soon (the device's date is ahead) credits nothing.
                    if (!once && taken && now < last + ((int?)bonus["interval"] ?? 0))
                        return new JsonObject { ["coins_added"] = 0, ["coins"] = u.Coins };
                    int coins = InAppCoins((string)bonus["purchasable"]);
                    u.Coins += coins;
                    u.Bonuses[action] = once ? now : now - ((int?)p["time"] ?? 0);
                    return new JsonObject { ["coins_added"] = coins, ["coins"] = u.Coins };
                }
                case "books/link":
                {
                    string key = Text(p, "key");
                    JsonObject book = Book(key);
                    if (!((bool?)book["is_free"] ?? false) && !u.Purchased.Contains(key) && TempFreeUntil(u, book) <= now)
                        throw new RpcError(-32031, "book_not_purchased");
                    string token = Guid.NewGuid().ToString("N");
                    State.Links[token] = key;
                    return new JsonObject { ["key"] = key, ["link"] = "/books/" + token + "/" };
                }
                case "books/rate":
                {
                    string key = Text(p, "key");
                    Book(key);
                    u.Rates[key] = (int)p["rate"];
                    return new JsonObject { ["key"] = key, ["rate"] = Rate(key), ["user_rate"] = u.Rates[key] };
                }
                case "books/favorite":
                {
                    string key = Text(p, "key");
                    Book(key);
                    if ((bool)p["favorite"]) u.Favorites.Add(key); else u.Favorites.Remove(key);
                    return new JsonObject { ["key"] = key, ["favorite"] = u.Favorites.Contains(key) };
                }
                case "purchases/receipt":
                {
                    string product = Text(p, "product");
                    JsonNode inapp = catalogue["inapps"][product];
                    if (inapp == null || (string)inapp["type"] != "consumable") throw new RpcError(-32040, "unknown_product");
                    JsonObject receipt;
                    try { receipt = JsonNode.Parse(Text(p, "receipt")) as JsonObject; } catch (JsonException) { receipt = null; }
                    string productId = (string)receipt?["productId"], transaction = (string)receipt?["transactionId"];
                    if (string.IsNullOrEmpty(transaction) || (productId != product && !inapp["platforms"].AsObject().Any(kv => (string)kv.Value == productId)))
                        throw new RpcError(-32041, "invalid_receipt");
                    int added = 0;
                    if (!State.Receipts.ContainsKey(transaction))
                    {
                        State.Receipts[transaction] = ++State.LastReceipt;
                        u.Coins += added = (int)inapp["coins"];
                    }
                    return new JsonObject { ["receipt_id"] = State.Receipts[transaction], ["product"] = product, ["coins_added"] = added, ["coins"] = u.Coins };
                }
                case "purchases/coins":
                {
                    string product = Text(p, "product");
                    var keys = books.Where(b => (string)b.Value["inapp"] == product).Select(b => b.Key).ToList();
                    if (keys.Count == 0) throw new RpcError(-32040, "unknown_product");
                    if (!keys.All(u.Purchased.Contains))
                    {
                        int price = InAppCoins(product);
                        if (u.Coins < price) throw new RpcError(-32042, "not_enough_coins");
                        u.Coins -= price;
                        u.Purchased.UnionWith(keys);
                    }
                    return new JsonObject { ["receipt_id"] = ++State.LastReceipt, ["product"] = product, ["books"] = new JsonArray(keys.Select(k => (JsonNode)k).ToArray()), ["coins"] = u.Coins };
                }
                case "events/sync":
                {
                    var synced = new JsonObject();
                    foreach (var e in p["events"].AsObject())
                    {
                        u.Events[e.Key] = e.Value == null ? null : e.Value.DeepClone();
                        synced[e.Key] = true;
                    }
                    return new JsonObject { ["synced"] = synced };
                }
            }
            throw new RpcError(-32601, "method_not_found");
        }
    }
}

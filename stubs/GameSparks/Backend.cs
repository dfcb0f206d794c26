// Stand-in for the game's backend service (the server behind the GameSparks SDK). In-process, it
// answers each request on a later frame (UnityEngine.Engine.OnFrame) from one JSON document and
// the request itself. It is not the game's server: it plays no turns and matches no players.
//
// Hooks (namespace GameSparks, static class Backend):
//   Load(path) / LoadJson(json)  the document; also resets the SDK (queue, listeners, session).
//   Deliver(type, json)          a push message (class name in GameSparks.Api.Messages, e.g.
//                                "ChallengeIssuedMessage") to its static Listener on a later frame.
//   Requests / TakeSent()        every request as one JSON line ({"request":"LogEventRequest",...}).
//   SignedInUserId               the signed-in account's userId (null = nobody).
// The document:
//   deviceId     this device's id (default "device-1"): DeviceAuthenticationRequest signs in its account.
//   signedIn     userId signed in at the first start (null = nobody). After that the session is
//                kept in <persistentDataPath>/backend-session.txt, so a restart finds it.
//   properties   { shortCode: value }, e.g. GAME_SETTINGS.
//   accounts     [ { userId, userName, password, displayName, deviceId, externalIds, achievements,
//                    boards {daily, weekly, monthly, yearly}, scriptData {the profile: email, ...} } ]
//   newAccount   { boards, scriptData }: what a new account starts with (the request's scriptData
//                is merged into it; "full" sets fullRegistered).
//   events       { eventKey: answer } for LogEventRequest / LogChallengeEventRequest; an answer is
//                {"scriptData": {...}} or {"error": {...}}; a key with no entry answers a plain
//                success. Answered from the accounts and the request instead: getPicture,
//                searchFriends, changeUsername (renames unless taken), challengeFriend's "data"
//                (the opponent's language and push token), getChallengemessages (the challenge's
//                chat); takeTurn's newTilePlacement is the request's usedInvPlacement and
//                updateProfile's Return.action the request's action; updatePicture stores the
//                profile picture; updateGameWarning stores the opponent's warning in the challenge.
//   challenges   [ { challengeId, state, nextPlayer, accepted [{id, name}], chat [{playerId,
//                    message}], scriptData } ]: ListChallengeRequest answers the RUNNING ones the
//                signed-in player has accepted.
//   leaderboards { shortCode: [ {rank, userId, userName, country, score} ] }; a key also answers
//                short codes that add a period suffix (key + ".2024...").
//   pictures     { uploadId: base64 image }, served with uploads at http://127.0.0.1:<port>/pictures/<id>
//   Any string "$now", "$now-2h", "$now+30m", "$now-1d" is that UTC time as yyyyMMddHHmm at Load.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GameSparks.Api.Messages;
using GameSparks.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameSparks
{
    /// <summary>
    /// Unlike the GameSparks service, requests are answered from the loaded document with no
    /// network round trip, so a request never times out or fails to connect.
    /// </summary>
    public static class Backend
    {
        static JObject doc = new JObject();
        static readonly List<Action> queue = new List<Action>();
        static readonly Dictionary<string, byte[]> pictures = new Dictionary<string, byte[]>();
        static bool sessionResolved, connected, announced;
        static int sentIndex, uploads;
        static HttpListener http;
        static string baseUrl;

        public static readonly List<string> Requests = new List<string>();
        public static string SignedInUserId { get; private set; }
        static string DeviceId { get { return (string)doc["deviceId"] ?? "device-1"; } }

        public static void Load(string path) { LoadJson(File.ReadAllText(path)); }

        public static void LoadJson(string json)
        {
            doc = JObject.Parse(json);
            foreach (JValue v in doc.Descendants().OfType<JValue>().Where(v => v.Type == JTokenType.String && ((string)v).StartsWith("$now")).ToList())
                v.Value = Now((string)v);
            lock (queue) queue.Clear();
            Requests.Clear();
            sentIndex = 0;
            sessionResolved = connected = announced = false;
            SignedInUserId = null;
            GS.ClearListeners();
            foreach (Type t in typeof(GSMessage).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(GSMessage))))
                t.GetField("Listener").SetValue(null, null);
            lock (pictures)
            {
                pictures.Clear();
                foreach (JProperty p in Obj(doc, "pictures").Properties()) pictures[p.Name] = Convert.FromBase64String((string)p.Value);
            }
            Hook();
        }

        // "$now", "$now-2h", "$now+30m", "$now-3d": that UTC time as yyyyMMddHHmm (the games' nextTurn).
        static string Now(string spec)
        {
            DateTime t = DateTime.UtcNow;
            if (spec.Length > 4)
            {
                double n = double.Parse(spec.Substring(4, spec.Length - 5), System.Globalization.CultureInfo.InvariantCulture);
                char unit = spec[spec.Length - 1];
                t = unit == 'd' ? t.AddDays(n) : unit == 'h' ? t.AddHours(n) : t.AddMinutes(n);
            }
            return t.ToString("yyyyMMddHHmm");
        }

        public static List<string> TakeSent()
        {
            List<string> sent = Requests.Skip(sentIndex).ToList();
            sentIndex = Requests.Count;
            return sent;
        }

        public static void Deliver(string messageType, string json)
        {
            Type type = typeof(GSMessage).Assembly.GetType("GameSparks.Api.Messages." + messageType);
            if (type == null || !type.IsSubclassOf(typeof(GSMessage))) throw new ArgumentException("no message type " + messageType);
            GSData data = new GSData(string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json));
            Later(() =>
            {
                Delegate listener = (Delegate)type.GetField("Listener").GetValue(null);
                if (listener != null) listener.DynamicInvoke(Activator.CreateInstance(type, data));
            });
        }

        internal static void Hook()
        {
            Engine.OnFrame -= Tick;
            Engine.OnFrame += Tick;
        }

        internal static void Submit(JObject request, Action<GSData> answer)
        {
            Hook();
            Requests.Add(request.ToString(Formatting.None));
            JObject req = (JObject)request.DeepClone();
            Later(() => answer(new GSData(Answer(req))));
        }

        internal static void ResetSession()
        {
            SignIn(null);
            connected = announced = false;
            Later(() => GS.RaiseAvailable(false));
        }

        static void Later(Action a) { lock (queue) queue.Add(a); }

        static void Tick()
        {
            if (!sessionResolved)
            {
                sessionResolved = true;
                string file = SessionFile();
                SignedInUserId = File.Exists(file) ? File.ReadAllText(file).Trim() : (string)doc["signedIn"];
                if (SignedInUserId == string.Empty) SignedInUserId = null;
            }
            List<Action> now;
            lock (queue) { now = new List<Action>(queue); queue.Clear(); }
            foreach (Action a in now) Engine.Guard(a);
            if (!connected) connected = true;
            else if (!announced && GS.HasListener) { announced = true; GS.RaiseAvailable(true); }
        }

        static string SessionFile() { return Path.Combine(Application.persistentDataPath ?? string.Empty, "backend-session.txt"); }

        static void SignIn(JObject account)
        {
            SignedInUserId = account == null ? null : (string)account["userId"];
            sessionResolved = true;
            File.WriteAllText(SessionFile(), SignedInUserId ?? string.Empty);
        }

        // ---- the document ----

        static JObject Obj(JObject o, string key)
        {
            return o == null ? new JObject() : (o[key] as JObject ?? new JObject());
        }

        static IEnumerable<JObject> Accounts { get { return (doc["accounts"] as JArray ?? new JArray()).OfType<JObject>(); } }

        static JObject Account(string userId) { return Accounts.FirstOrDefault(a => (string)a["userId"] == userId); }

        static IEnumerable<JObject> Challenges { get { return (doc["challenges"] as JArray ?? new JArray()).OfType<JObject>(); } }

        static JObject Challenge(string challengeId) { return Challenges.FirstOrDefault(c => (string)c["challengeId"] == challengeId); }

        static JObject Me { get { return SignedInUserId == null ? null : Account(SignedInUserId); } }

        static JObject Named(string key, string name, JObject except)
        {
            return Accounts.FirstOrDefault(a => a != except && string.Equals((string)a[key], name, StringComparison.OrdinalIgnoreCase));
        }

        static JObject Error(string key, string value) { return new JObject { ["error"] = new JObject { [key] = value } }; }

        static JObject Profile(JObject account) { return (JObject)Obj(account, "scriptData").DeepClone(); }

        static JObject SignedInAnswer(JObject account, JObject scriptData)
        {
            return new JObject { ["userId"] = account["userId"], ["displayName"] = account["displayName"], ["scriptData"] = scriptData };
        }

        static JObject NewAccount(string userName, string password, string displayName, JObject requestData)
        {
            JObject template = (JObject)Obj(doc, "newAccount").DeepClone();
            JObject profile = Obj(template, "scriptData");
            foreach (JProperty p in requestData.Properties()) profile[p.Name] = p.Value;
            if (requestData["full"] != null) profile["fullRegistered"] = requestData["full"];
            int n = Accounts.Count() + 1;
            while (Account("u" + n) != null) n++;
            JObject account = new JObject
            {
                ["userId"] = "u" + n, ["userName"] = userName, ["password"] = password, ["displayName"] = displayName,
                ["externalIds"] = new JObject(), ["achievements"] = new JArray(),
                ["boards"] = Obj(template, "boards"), ["scriptData"] = profile
            };
            if (doc["accounts"] == null) doc["accounts"] = new JArray();
            ((JArray)doc["accounts"]).Add(account);
            return account;
        }

        // ---- the answers ----

        static JObject Answer(JObject req)
        {
            JObject sd = Obj(req, "scriptData");
            switch ((string)req["request"])
            {
                case "GetPropertyRequest":
                    JToken property = Obj(doc, "properties")[(string)req["propertyShortCode"] ?? string.Empty];
                    return property == null ? Error("propertyShortCode", "INVALID") : new JObject { ["property"] = property.DeepClone() };

                case "DeviceAuthenticationRequest":
                {
                    string name = (string)req["displayName"];
                    // The request's own deviceId is ignored: the account is found by the
                    // document's deviceId, where GameSparks matches the id the request carries.
                    // The answer also carries no newPlayer flag.
                    JObject account = Accounts.FirstOrDefault(a => (string)a["deviceId"] == DeviceId);
                    bool taken = Named("displayName", name, account) != null;
                    if (account == null)
                    {
                        account = NewAccount(null, null, taken ? string.Empty : name, sd);
                        account["deviceId"] = DeviceId;
                    }
                    else if (!taken) account["displayName"] = name;
                    SignIn(account);
                    JObject script = new JObject { ["RegOpt"] = new JObject { ["scriptData"] = Profile(account) }, ["Boards"] = account["boards"] };
                    if (taken)
                    {
                        int n = 1;
                        while (Named("displayName", name + n, null) != null) n++;
                        script["DisplayNameTaken"] = true;
                        script["DisplayNameSuggest"] = name + n;
                    }
                    return SignedInAnswer(account, script);
                }

                case "RegistrationRequest":
                {
                    if (Named("userName", (string)req["userName"], null) != null) return Error("USERNAME", "TAKEN");
                    JObject account = NewAccount((string)req["userName"], (string)req["password"], (string)req["displayName"], sd);
                    SignIn(account);
                    return SignedInAnswer(account, null);
                }

                case "AuthenticationRequest":
                {
                    if ((string)sd["action"] == "passwordRecoveryRequest")
                    {
                        JObject owner = Accounts.FirstOrDefault(a => (string)Obj(a, "scriptData")["email"] == (string)sd["email"] && !string.IsNullOrEmpty((string)sd["email"]));
                        if (owner == null) return Error("action", "noAccount");
                        owner["resetToken"] = new System.Random().Next(100000, 1000000).ToString();
                        Engine.Log("backend: password recovery mail to " + sd["email"] + " (token " + owner["resetToken"] + ")");
                        return Error("action", "complete");
                    }
                    if ((string)sd["action"] == "resetPassword")
                    {
                        JObject owner = Accounts.FirstOrDefault(a => a["resetToken"] != null && (string)a["resetToken"] == (string)sd["token"]);
                        if (owner == null) return Error("action", "invalidToken");
                        owner["password"] = sd["password"];
                        owner.Remove("resetToken");
                        return Error("action", "complete");
                    }
                    JObject account = Named("userName", (string)req["userName"], null);
                    if (account == null || (string)account["password"] != (string)req["password"]) return Error("DETAILS", "UNRECOGNISED");
                    SignIn(account);
                    return SignedInAnswer(account, new JObject { ["RegOpt"] = new JObject { ["scriptData"] = Profile(account) }, ["Boards"] = account["boards"] });
                }

                case "AccountDetailsRequest":
                {
                    JObject me = Me;
                    if (me == null) return Error("authentication", "NOTAUTHORIZED");
                    JObject script = Profile(me);
                    script["Boards"] = me["boards"];
                    JObject answer = SignedInAnswer(me, script);
                    answer["externalIds"] = Obj(me, "externalIds").DeepClone();
                    answer["achievements"] = me["achievements"] ?? new JArray();
                    return answer;
                }

                case "EndSessionRequest":
                    SignIn(null);
                    return new JObject();

                case "ListChallengeRequest":
                {
                    int count = (int?)req["entryCount"] ?? 50;
                    // Only challenges that list the signed-in player as accepted are returned. A
                    // challenge the player was issued but has not accepted never appears, unlike
                    // GameSparks, which can list those too. The request's shortCode is ignored,
                    // and a challenge with no state passes any state filter.
                    JArray found = new JArray(Challenges
                        .Where(c => (req["state"] == null || c["state"] == null || (string)c["state"] == (string)req["state"])
                                    && (c["accepted"] as JArray ?? new JArray()).Any(p => (string)p["id"] == SignedInUserId))
                        .Take(count).Select(c => c.DeepClone()));
                    return new JObject { ["challengeInstances"] = found };
                }

                case "AcceptChallengeRequest":
                case "DeclineChallengeRequest":
                    // Accepting or declining changes nothing in the document: the challenge's
                    // accepted list and state stay as loaded, unlike GameSparks, which adds the
                    // player to the accepted players or declines the challenge.
                    return new JObject { ["challengeInstanceId"] = req["challengeInstanceId"] };

                case "GetUploadUrlRequest":
                    // The URL points at this process's loopback listener rather than the
                    // GameSparks upload service; its last path segment becomes the uploadId of the
                    // upload's completion message.
                    return new JObject { ["url"] = BaseUrl() + "upload/upload-" + Interlocked.Increment(ref uploads) + "-" + DateTime.Now.Ticks };

                case "AroundMeLeaderboardRequest":
                case "LeaderboardDataRequest":
                {
                    string code = (string)req["leaderboardShortCode"] ?? string.Empty;
                    JProperty board = Obj(doc, "leaderboards").Properties().FirstOrDefault(p => code == p.Name || code.StartsWith(p.Name + "."));
                    if (board == null) return Error("leaderboardShortCode", "INVALID");
                    List<JToken> rows = (board.Value as JArray ?? new JArray()).ToList();
                    // The request's offset is ignored; rows come from the document in stored
                    // order. AroundMe centres on the signed-in player's row, or starts at the top
                    // when the player has no row.
                    int count = (int?)req["entryCount"] ?? rows.Count;
                    int start = 0;
                    if ((string)req["request"] == "AroundMeLeaderboardRequest")
                        start = Math.Max(0, rows.FindIndex(r => (string)r["userId"] == SignedInUserId) - count / 2);
                    return new JObject { ["data"] = new JArray(rows.Skip(start).Take(count).Select(r => r.DeepClone())) };
                }

                case "LogEventRequest":
                case "LogChallengeEventRequest":
                    return EventAnswer(req);
            }
            // Any request type not handled above answers with this error, even where GameSparks
            // would serve it.
            return Error("request", "UNKNOWN");
        }

        static JObject EventAnswer(JObject req)
        {
            string key = (string)req["eventKey"] ?? string.Empty;
            JObject answer = (JObject)Obj(doc, "events")[key]?.DeepClone() ?? new JObject();
            JObject me = Me;
            switch (key)
            {
                case "getPicture":
                {
                    string picture = (string)Obj(Account((string)req["thisPlayerId"]), "scriptData")["profileImage"];
                    JObject ret = new JObject();
                    bool stored;
                    lock (pictures) stored = picture != null && pictures.ContainsKey(picture);
                    if (stored) ret["url"] = BaseUrl() + "pictures/" + picture;
                    return new JObject { ["scriptData"] = new JObject { ["pictureReturn"] = ret } };
                }
                case "getChallengemessages":
                {
                    JObject challenge = Challenge((string)req["challengeId"]);
                    JObject script = new JObject();
                    if (challenge != null && challenge["chat"] != null) script["thisChat"] = new JObject { ["messages"] = challenge["chat"].DeepClone() };
                    return new JObject { ["scriptData"] = script };
                }
                case "updateProfile":
                {
                    JObject ret = Obj(answer["scriptData"] as JObject, "Return");
                    if (ret.Parent != null) ret["action"] = Obj(req, "json")["action"];
                    break;
                }
                case "updatePicture":
                    if (me != null) Obj(me, "scriptData")["profileImage"] = req["picture"];
                    break;
                case "updateGameWarning":
                {
                    JObject json = Obj(req, "json");
                    JObject challenge = Challenge((string)json["challengeId"]);
                    foreach (JProperty p in Obj(Obj(challenge, "scriptData"), "playerStats").Properties().Where(p => p.Name != SignedInUserId))
                        if (p.Value is JObject stats) stats["warning"] = json["warning"];
                    break;
                }
                case "searchFriends":
                {
                    string q = (string)req["q"] ?? string.Empty;
                    JArray rows = new JArray(Accounts.Where(a => a != me && ((string)a["displayName"] ?? string.Empty).IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)
                        .Select(a =>
                        {
                            JObject p = Obj(a, "scriptData");
                            return new JObject
                            {
                                ["friendId"] = a["userId"], ["friendName"] = a["displayName"], ["friendPic"] = p["profileImage"],
                                ["friendToken"] = p["pushToken"], ["friendLang"] = p["language"], ["friendCountry"] = p["country"]
                            };
                        }));
                    return new JObject { ["scriptData"] = new JObject { ["friendsReturn"] = rows } };
                }
                case "changeUsername":
                {
                    string name = (string)req["uname"];
                    bool taken = Named("displayName", name, me) != null;
                    if (!taken && me != null) me["displayName"] = name;
                    return new JObject { ["scriptData"] = new JObject { ["response"] = new JObject { ["isTaken"] = taken } } };
                }
                case "challengeFriend":
                {
                    JObject opp = Account((string)req["oppId"]);
                    if (opp != null && answer["error"] == null)
                    {
                        JObject script = answer["scriptData"] as JObject ?? new JObject();
                        script["data"] = new JObject { ["oppLang"] = Obj(opp, "scriptData")["language"], ["pushToken"] = Obj(opp, "scriptData")["pushToken"] };
                        answer["scriptData"] = script;
                    }
                    break;
                }
                case "takeTurn":
                {
                    JObject ret = Obj(answer["scriptData"] as JObject, "TakeTurnReturn");
                    JObject data = req["data"] as JObject;
                    if (ret.Parent != null && data != null && data["usedInvPlacement"] != null) ret["newTilePlacement"] = data["usedInvPlacement"];
                    break;
                }
            }
            return answer;
        }

        // ---- the loopback HTTP listener: uploads and stored pictures ----

        static string BaseUrl()
        {
            if (http != null) return baseUrl;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            baseUrl = "http://127.0.0.1:" + port + "/";
            http = new HttpListener();
            http.Prefixes.Add(baseUrl);
            http.Start();
            Thread thread = new Thread(Serve) { IsBackground = true, Name = "backend stand-in http" };
            thread.Start();
            return baseUrl;
        }

        static void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx = http.GetContext();
                string[] path = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
                byte[] reply = new byte[0];
                ctx.Response.StatusCode = 404;
                if (path.Length == 2 && path[0] == "upload" && ctx.Request.HttpMethod == "POST")
                {
                    MemoryStream body = new MemoryStream();
                    ctx.Request.InputStream.CopyTo(body);
                    string uploadId = path[1];
                    lock (pictures) pictures[uploadId] = FilePart(body.ToArray(), ctx.Request.ContentType);
                    // The message carries only uploadId, without the uploadData that GameSparks
                    // includes in it.
                    Deliver("UploadCompleteMessage", new JObject { ["uploadId"] = uploadId }.ToString());
                    ctx.Response.StatusCode = 200;
                }
                else if (path.Length == 2 && path[0] == "pictures")
                {
                    lock (pictures)
                    {
                        if (pictures.TryGetValue(path[1], out byte[] bytes)) { reply = bytes; ctx.Response.StatusCode = 200; }
                    }
                }
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                ctx.Response.Close();
            }
        }

        // The first part's content of a multipart/form-data body (the whole body otherwise).
        static byte[] FilePart(byte[] body, string contentType)
        {
            int b = contentType == null ? -1 : contentType.IndexOf("boundary=", StringComparison.Ordinal);
            if (b < 0) return body;
            byte[] boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(b + 9).Trim('"'));
            byte[] headEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
            int start = IndexOf(body, headEnd, IndexOf(body, boundary, 0));
            if (start < 0) return body;
            start += headEnd.Length;
            int end = IndexOf(body, boundary, start);
            if (end < 0) return body;
            end -= 2;
            return body.Skip(start).Take(end - start).ToArray();
        }

        static int IndexOf(byte[] hay, byte[] needle, int from)
        {
            if (from < 0) return -1;
            for (int i = from; i <= hay.Length - needle.Length; i++)
            {
                int j = 0;
                while (j < needle.Length && hay[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }
    }
}

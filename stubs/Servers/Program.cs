// Stand-in for the service's servers: the server list, the HQ login, the NX server (login, pages,
// messages), the push and message servers and the web sites the app opens. One server answers each
// URL by Host and path, computed from the request and the data files (--data DIR, default ./data),
// which are read on every request. The app reaches it through http_proxy.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

var app = WebApplication.CreateBuilder(args).Build();
string dataDir = app.Configuration["data"] ?? Path.Combine(Directory.GetCurrentDirectory(), "data");
var sessions = new ConcurrentDictionary<string, (string Name, string NetKey, string UserId, string Auth)>();

string[] Lines(string file) => File.ReadAllLines(Path.Combine(dataDir, file), Encoding.UTF8)
    .Where(l => l.Trim() != "" && !l.StartsWith("#")).ToArray();
Dictionary<string, string> Settings() => Lines("serverlist.txt").ToDictionary(l => l.Split('=', 2)[0], l => l.Split('=', 2)[1]);
string[] User(string name) => Lines("users.txt").Select(l => l.Split('|')).FirstOrDefault(u => u[0].Equals(name, StringComparison.OrdinalIgnoreCase));
bool HostIn(Dictionary<string, string> settings, string key, string host) => settings[key].Split(',').Any(s => new Uri(s.Split('|')[1]).Host.Equals(host, StringComparison.OrdinalIgnoreCase));
string Page(string title, string body) => "<html><head><title>" + title + "</title></head><body>" + body + "</body></html>";
string Link(string href, string text) => "<a href=\"" + href + "\">" + text + "</a> ";

app.Run(async context =>
{
    var request = context.Request;
    string host = request.Host.Host.ToLowerInvariant(), path = request.Path.Value.ToLowerInvariant();
    string url = request.Scheme + "://" + request.Host + request.Path + request.QueryString;
    var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
    var settings = Settings();
    string answer;
    if (host == "www.serverlist.example" && path == "/ylwebsetnx.htm")
        answer = ServerList(settings, request.Query["version"]);
    else if (path.EndsWith("/xlogin.aspx") && HostIn(settings, "hqserver", host))
        answer = HqLogin(form);
    else if (path == "/xlogin.aspx" && HostIn(settings, "nxserver", host))
        answer = NxLogin(context, form);
    else if (HostIn(settings, "nxserver", host))
        answer = NxPage(context, host, path);
    else if ((host == "push.example" || host == "msg.news.example") && path == "/ylhttp/ylmessage.aspx")
        answer = PushMessages(request.Query);
    else
        answer = WebSite(host, path, request, url);
    context.Response.ContentType = "text/html; charset=utf-8";
    await context.Response.WriteAsync(answer);
});
app.Run();

string ServerList(Dictionary<string, string> s, string clientVersion)
{
    string update = Version.TryParse(clientVersion, out var client) && client < Version.Parse(s["version"])
        ? "<div id=\"update_url\">" + s["update_url"] + "</div>" : "";
    return Page("server list", "<nxserver>" + s["nxserver"] + "</nxserver><hqserver>" + s["hqserver"] + "</hqserver>" + update +
        "<div id=\"parament\"><showrgst>" + s["showrgst"] + "</showrgst><showvippage>" + s["showvippage"] + "</showvippage></div>");
}

// The password comes enciphered as the app's ClsCrypto.EncryptUser makes it.
bool PasswordRight(string[] user, string enciphered) => user != null && Decrypt(enciphered ?? "", "ValtaZo.UserConfig") == user[1];

string HqLogin(IFormCollection form)
{
    var user = User(form?["userid"].ToString() ?? "");
    string result = user == null ? "用户不存在" : PasswordRight(user, form["en_psw"]) ? "sucess" : "密码错误";
    return Page("hq login", "<div id=\"result\">" + result + "</div>");
}

string NxLogin(HttpContext context, IFormCollection form)
{
    // A session cookie and a forms-auth cookie: the NX pages and messages need both.
    string sessionId = Convert.ToHexString(RandomNumberGenerator.GetBytes(12)), auth = Convert.ToHexString(RandomNumberGenerator.GetBytes(12));
    context.Response.Cookies.Append("ASP.NET_SessionId", sessionId, new CookieOptions { Path = "/" });
    // ASP.NET forms authentication puts an encrypted ticket in the .ASPXAUTH cookie, but here the
    // value is just 12 random bytes in hex, checked only by being equal to the one stored with the
    // session.
    context.Response.Cookies.Append(".ASPXAUTH", auth, new CookieOptions { Path = "/" });
    var user = User(form?["txuserid"].ToString() ?? "");
    string message = user == null ? "用户不存在，" : !PasswordRight(user, form["txpassword"]) ? "密码错误，" : null;
    string netKey = "", userId = "";
    if (message == null)
    {
        netKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(6));
        userId = user[2];
        sessions[sessionId] = (user[0], netKey, userId, auth);
    }
    return Page("nx login", "<div id=\"divnetkey\">" + netKey + "</div><div id=\"divuserid\">" + userId + "</div><div id=\"divmsg\">" + (message ?? "") + "</div>");
}

string NxPage(HttpContext context, string host, string path)
{
    bool known = sessions.TryGetValue(context.Request.Cookies["ASP.NET_SessionId"] ?? "", out var session)
        && context.Request.Cookies[".ASPXAUTH"] == session.Auth && context.Request.Headers["netkey"] == session.NetKey;
    if (path == "/messageget.aspx")
    {
        long.TryParse(context.Request.Query["lastmsgid"], out long last);
        var items = known ? Lines("nxmessages.txt").Select(l => l.Split('|', 5)).Where(m => long.Parse(m[0]) > last) : Enumerable.Empty<string[]>();
        return Page("messages", "<div id=\"msglist\">" + string.Concat(items.Select(m => "<messageid>" + m[0] + "</messageid><message>" + m[4] +
            "</message><showpara>" + m[3] + "</showpara><createtime>" + m[1] + "</createtime><prdcatid>" + m[2] + "</prdcatid>")) + "</div>");
    }
    string content = known ? Encrypt("<h3>内线 " + path + "</h3><p>会员 " + session.Name + " 的内线内容</p>", EncryptPwd(session.NetKey, session.UserId)) : "";
    string nx = "http://" + host;
    return Page("内线 " + path, "<div id=\"lbcontent\">" + content + "</div>" +
        Link(nx + "/vip2008.aspx", "内线首页") + Link(nx + "/vipnews.aspx?catid=1", "内线资讯") + Link(nx + "/viptrade.aspx", "内线交易") +
        Link("http://quote.zendelor.cn/quote_600036.html", "招商银行") + Link("winform:refresh", "刷新") + Link("winform:goback", "返回") +
        Link("winform:other:jump:nothing:http://www.news.example/newspage.aspx?id=7", "新闻") + Link("winform:relogin", "重新登陆"));
}

// As UserInfo.GetEncryptPwd: the year's last digit, netkey and userid characters, the month's first digit.
string EncryptPwd(string netKey, string userId) => DateTime.Now.ToString("yyyy").Substring(3, 1) + netKey[0] + userId[1] + netKey[2] + userId[3] +
    netKey[4] + userId[5] + netKey[6] + userId[7] + netKey[8] + DateTime.Now.Month.ToString().Substring(0, 1);

string PushMessages(IQueryCollection query)
{
    if (!Regex.IsMatch(query["psw"].ToString(), "^[0-9A-F]{32}$")) return "<msglist></msglist>";
    var all = Lines("pushmessages.txt").Select(l => l.Split('|', 5)).ToList();
    if (query["getlastmessageid"] == "true") return "<msglist>" + (all.Count > 0 ? all[^1][0] : "0") + "</msglist>";
    IEnumerable<string[]> items = query.ContainsKey("msgid") ? all.Where(m => m[0] == query["msgid"])
        : all.Where(m => long.Parse(m[0]) > (long.TryParse(query["lastmsgid"], out long last) ? last : 0));
    return "<msglist>" + string.Join("|", items.Select(m => "<messageid>" + m[0] + "</messageid><showtype>" + m[1] + "</showtype><showpara>" + m[2] +
        "</showpara><message>" + m[4] + "</message><createtime>" + m[3] + "</createtime><prdcatid>0</prdcatid>")) + "</msglist>";
}

string WebSite(string host, string path, HttpRequest request, string url)
{
    if (host == "zendelor.cn" && path == "/bca0a4127a5531.html")
        return Page("zendelor home", "<h1>ZENDELOR 首页</h1>" + Link("http://quote.zendelor.cn/quote_600000.html", "浦发银行") +
            Link("http://quote.zendelor.cn/quote.aspx?stockid=2", "上证指数") + Link("http://quote.zendelor.cn/quote.aspx?stockcode=000001", "平安银行") +
            Link("http://data.zendelor.cn/cfidata.aspx?stockcode=600519", "贵州茅台") + Link("http://vip.zendelor.cn/indexvip.aspx", "VIP") +
            Link("http://www.zendelor.cn/news/20261201.html", "要闻") + Link("winform:refresh", "刷新"));
    if (host == "quote.zendelor.cn" && path == "/quote.aspx")
        return Page("quote", "<h1>行情 " + WebUtility.HtmlEncode(request.Query["stockid"] + request.Query["stockcode"]) + "</h1><p>client " +
            WebUtility.HtmlEncode(request.Query["client"]) + "</p>");
    if (path == "/newspage.aspx")
    {
        var news = Lines("pushmessages.txt").Select(l => l.Split('|', 5)).FirstOrDefault(m => m[2] == request.Query["id"]);
        return Page("news", "<h1>新闻 " + WebUtility.HtmlEncode(request.Query["id"]) + "</h1><p>" + (news?[4] ?? "") + "</p>");
    }
    return Page(host, "<h1>" + WebUtility.HtmlEncode(url) + "</h1>" + Link("http://zendelor.cn/bcA0A4127A5531.html", "首页"));
}

// The content and password cipher of the app's ClsCrypto: AES under SHA-256 of the password, the
// random IV before the cipher text, all as hex digits.
string Encrypt(string text, string password)
{
    using var aes = Aes.Create();
    aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(password));
    byte[] plain = Encoding.UTF8.GetBytes(text);
    return Convert.ToHexString(aes.IV) + Convert.ToHexString(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
}

string Decrypt(string hex, string password)
{
    try
    {
        byte[] data = Convert.FromHexString(hex.Trim());
        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(password));
        aes.IV = data[..16];
        return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
    }
    catch (Exception) { return null; }
}

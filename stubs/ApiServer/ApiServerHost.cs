// Stands in for the service's API server (api.kidsvideo.example) and its support site: every
// address the client calls, answered from data.json and the state kept in ApiState.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ApiServer
{
    public sealed class ApiServerHost : IDisposable
    {
        static readonly JsonSerializerOptions Json = new() { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public WebApplication App { get; private set; }
        public ApiState State { get; private set; }
        /// <summary>The bound address, e.g. http://127.0.0.1:40123 (port 0 picks a free one).</summary>
        public string Address { get; private set; }

        public static ApiServerHost Start(string url)
        {
            var dir = AppContext.BaseDirectory;
            var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(dir, "data.json")), Json);
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var host = new ApiServerHost { App = builder.Build(), State = new ApiState(data) };
            host.Routes(File.ReadAllText(Path.Combine(dir, "support.html")));
            host.App.StartAsync().GetAwaiter().GetResult();
            host.Address = host.App.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return host;
        }

        public void Dispose()
        {
            App.StopAsync().GetAwaiter().GetResult();
            App.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        sealed class Req
        {
            public HttpContext C;
            public Profile P;
            public JsonNode Body;
            public string Base => C.Request.Scheme + "://" + C.Request.Host + C.Request.PathBase;
            public string Arg(string name) => C.GetRouteValue(name)?.ToString() ?? C.Request.Query[name].FirstOrDefault();
            public int Int(string name, int fallback = 0) => int.TryParse(Arg(name), out var v) ? v : fallback;
            public string Text(string name) => (Body as JsonObject)?[name]?.ToString();
            public int BodyInt(string name) => int.TryParse(Text(name), out var v) ? v : 0;
        }

        // Serialized at once, inside the state lock, on one line.
        static IResult J(object o, int status = 200) =>
            Results.Text(JsonSerializer.Serialize(o, Json), "application/json; charset=utf-8", null, status);
        static IResult Fail(int status, string detail) => J(new { detail }, status);
        static JsonNode N(object o) => JsonSerializer.SerializeToNode(o, Json);

        /// <summary>"Authorization: token T": an unknown T is refused (401) everywhere; a missing one
        /// only where a signed-in user is needed.</summary>
        void Map(string method, string pattern, bool login, Func<Req, IResult> handler)
        {
            App.MapMethods(pattern, new[] { method }, async (HttpContext c) =>
            {
                var r = new Req { C = c };
                if (method != "GET")
                {
                    string text = await new StreamReader(c.Request.Body).ReadToEndAsync();
                    try { r.Body = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text); } catch (JsonException) { }
                }
                string auth = c.Request.Headers.Authorization;
                lock (State)
                {
                    if (!string.IsNullOrEmpty(auth))
                    {
                        r.P = State.ProfileOf(auth.StartsWith("token ") ? auth.Substring(6) : null);
                        if (r.P == null) return Fail(401, "Invalid token.");
                    }
                    if (login && r.P == null) return Fail(401, "Authentication credentials were not provided.");
                    return handler(r);
                }
            });
        }

        static object Pics(string b, string name, bool gif) => new
        {
            hdpi = $"{b}/media/img/{name}_hdpi.{(gif ? "gif" : "png")}",
            xhdpi = $"{b}/media/img/{name}_xhdpi.png",
        };

        object Categories(Product p) => State.Data.categories.Where(c => p.categories.Contains(c.id)).Select(c => new { c.id, c.title }).ToList();

        object Item(Product p, string b) => new
        {
            p.id, p.name, p.name_english, p.product_type, p.price, p.short_description, p.rank, p.total_view,
            avatar = Pics(b, "p" + p.id + "_avatar", false),
            feature_avatar = Pics(b, "p" + p.id + "_feature", p.gif),
            categories = Categories(p),
            file_type = p.files.LastOrDefault()?.file_type ?? "",
        };

        List<object> Items(IEnumerable<Product> list, string b) => list.Select(p => Item(p, b)).ToList();
        List<object> Items(IEnumerable<int> ids, string b) => Items(ids.Select(State.Product).Where(p => p != null), b);

        object Detail(Product p, Req r)
        {
            string b = r.Base;
            bool link = State.MayWatch(p, r.P);
            var last = r.P != null && r.P.LastFile.TryGetValue(p.id, out var l) ? new { id = l.File, watch_length = l.Length } : null;
            var o = N(Item(p, b)).AsObject();
            o["description"] = p.description;
            o["category_model"] = N(Categories(p));
            o["files"] = N(p.files.Select(f => new { f.id, f.name, f.file_type, f.duration, file = link ? Media.Link(b, f, null) : "" }));
            o["is_bookmarked"] = r.P != null && r.P.Bookmarks.Contains(p.id);
            o["last_watched_file"] = N(last);
            o["promotions"] = N(Enumerable.Range(1, p.promotions).Select(i => new
            {
                img = $"{b}/media/img/p{p.id}_promo{i}.png",
                video = i == 1 && p.trailer > 0 ? $"{b}/media/stream/t{p.id}.mp4" : null,
            }));
            o["comments_summery"] = N(new[] { 5, 3, 1 }.Select(s => new { score = s, count = State.Comments(p.id).Count(c => c.score == s) }));
            if (p.isp != null) o["isp"] = N(new { p.isp.name, icon = $"{b}/media/img/{p.isp.icon}", p.isp.net_rate });
            if (p.product_type == "3") o["products"] = N(Items(p.products, b));
            return o;
        }

        object HomeRow(Row row, Req r, int age, bool own)
        {
            var products = row.products.Select(State.Product).Where(p => p != null && p.age <= age);
            if (row.row_type == "custom_user")
            {
                // "For you": the profile's latest watched titles first, then the row's own picks.
                if (r.P != null) products = r.P.Watched.Select(State.Product).Where(p => p.age <= age).Concat(products).Distinct();
                if (!own)
                    return new { row.id, row.title, row.row_mode, row.row_type, url_data = $"{r.Base}/api/v3/home/8/row/{row.id}?limit_age={age}" };
            }
            return new
            {
                row.id, row.title, row.row_mode, row.row_type,
                products = Items(products, r.Base),
                banner = row.banner == null ? null : new { bg_img = $"{r.Base}/media/img/{row.banner}", url = $"{r.Base}/support" },
            };
        }

        int Age(Req r) => State.Data.age_limits.Any(a => a.id == r.Int("limit_age")) ? r.Int("limit_age") : r.P?.Age ?? State.Data.default_age;

        void Routes(string supportHtml)
        {
            var s = State;
            var d = s.Data;
            // The client's category address has a doubled slash ("//category/8/69"): read it as sent.
            App.Use((c, next) =>
            {
                if (c.Request.Path.Value.Contains("//")) c.Request.Path = Regex.Replace(c.Request.Path.Value, "/{2,}", "/");
                return next(c);
            });
            App.UseRouting();

            App.MapGet("/", () => J(new { status = "ok" }));

            Map("POST", "/mobile_login_step1/8", false, r =>
            {
                string mobile = r.Text("mobile") ?? "";
                if (!Regex.IsMatch(mobile, "^09[0-9]{9}$")) return J(new { error = 1, message = "Invalid mobile number." });
                Console.WriteLine($"code for {mobile}: {s.NewCode(mobile)}");
                return J(new { error = 0 });
            });
            Map("POST", "/mobile_login_step2/8", false, r =>
            {
                string token = s.SignIn(r.Text("mobile") ?? "", r.Text("verification_code"));
                return token == null ? J(new { error = 1, message = "Wrong code." }) : J(new { error = 0, token });
            });
            Map("GET", "/get-children-list", true, r =>
                J(d.children.Select(c => new { c.id, nickname = c.title, avatar = $"{r.Base}/media/img/child{c.id}.png" })));
            Map("GET", "/get-token-user/", true, r =>
            {
                var child = d.children.FirstOrDefault(c => c.id == r.Int("user_id", -1));
                return child == null ? J(new { error = 1, message = "No such child." }) : J(new { error = 0, token = s.Token(r.P.Mobile, child) });
            });
            Map("GET", "/profile", true, r => J(new
            {
                nickname = r.P.Child?.title ?? "",
                mobile = r.P.Mobile,
                avatar = $"{r.Base}/media/img/" + (r.P.Child == null ? "parent.png" : $"child{r.P.Child.id}.png"),
            }));
            Map("GET", "/user_avatars/", false, r => J(Enumerable.Range(1, 3).Select(i => new { id = i, avatar = $"{r.Base}/media/img/avatar{i}.png" })));
            Map("GET", "/check-exist-password", true, r => J(new { exist = false }));
            Map("POST", "/check-password/", true, r => J(new { error = 1, message = "No password has been set." }));
            Map("GET", "/provinces/", false, r => J(d.provinces.Select(p => new { p.id, name = p.title })));
            Map("GET", "/user/update-activity/", true, r => J(new { error = 0 }));
            Map("POST", "/user/update-activity/", true, r => J(new { error = 0 }));

            Map("GET", "/api/v3/user-active-subs/", true, r => J(new
            {
                active_subs = s.Subs(r.P.Mobile).Select(x => new
                {
                    title = x.Title, price = x.Price,
                    date_added = x.Added.ToString("yyyy-MM-ddTHH:mm:ss"), date_expire = x.Expire.ToString("yyyy-MM-ddTHH:mm:ss"),
                }),
            }));
            // Billing is not part of this server: every voucher is refused; an unknown one is not found.
            Map("GET", "/voucher/get_voucher/{code?}", true, r =>
            {
                string message = s.Subscribed(r.P) ? "You already have it"
                    : d.used_vouchers.Contains(r.Arg("code")) ? "This code was used one time before" : null;
                return message == null ? Fail(404, "Voucher not found.") : J(new { success = false, message });
            });
            Map("GET", "/store_operator/8/PC/", false, r => J(new { url = $"{r.Base}/store" }));
            App.MapGet("/store", () => Results.Text("Subscriptions cannot be bought here.", "text/plain; charset=utf-8"));

            Map("GET", "/user/user_limit_age/", true, r => J(d.age_limits.Select(a => new { a.id, a.title, is_set = a.id == r.P.Age })));
            Map("POST", "/user/user_limit_age/{id}", true, r =>
            {
                if (!d.age_limits.Any(a => a.id == r.Int("id"))) return J(new { error = 1, message = "No such age limit." }, 400);
                r.P.Age = r.Int("id");
                return J(new { error = 0 });
            });

            Map("GET", "/get_lock_product/", true, r => J(Items(r.P.Locks, r.Base)));
            Map("POST", "/get_lock_product/{id}", true, r =>
                s.Product(r.Int("id")) == null ? Fail(404, "Not found.") : J(new { error = 0, locked = r.P.Locks.Add(r.Int("id")) }));
            Map("DELETE", "/get_lock_product/{id}", true, r =>
                r.P.Locks.Remove(r.Int("id")) ? J(new { error = 0 }) : Fail(404, "Not locked."));

            Map("GET", "/api/v3/home/8/", false, r =>
            {
                int age = Age(r), size = Math.Max(1, r.Int("limit", 5)), page = Math.Max(1, r.Int("page", 1));
                var rows = d.rows.Skip((page - 1) * size).Take(size).Select(row => HomeRow(row, r, age, false)).ToList();
                string next = page * size < d.rows.Count ? $"{r.Base}/api/v3/home/8/?limit={size}&page={page + 1}&limit_age={age}" : null;
                return J(new { count = d.rows.Count, next, results = rows });
            });
            Map("GET", "/api/v3/home/8/row/{id}", false, r =>
            {
                var row = d.rows.FirstOrDefault(x => x.id == r.Int("id"));
                return row == null ? Fail(404, "Not found.") : J(HomeRow(row, r, Age(r), true));
            });
            Map("GET", "/category/8/69", false, r => J(d.categories.Select(c => new { c.id, c.title })));
            Map("GET", "/listproducts/{id}", false, r => J(Items(s.InCategory(r.Int("id")).Take(r.Int("limit", 20)), r.Base)));
            Map("POST", "/search/8", false, r => J(Items(s.Search(r.Text("q")), r.Base)));

            Map("GET", "/api/v3/product/{id}", false, r =>
            {
                var p = s.Product(r.Int("id"));
                if (p == null) return Fail(404, "Not found.");
                if (p.restricted) return Fail(451, "This title is not available.");
                if (r.P != null && r.P.Locks.Contains(p.id)) return Fail(423, "This title is locked.");
                return J(Detail(p, r));
            });
            Map("GET", "/related_products/{id}", false, r =>
            {
                var p = s.Product(r.Int("id"));
                return p == null ? Fail(404, "Not found.") : J(Items(s.Related(p), r.Base));
            });

            Map("POST", "/update_bookmark_product/{id}", true, r =>
            {
                int id = r.Int("id");
                if (s.Product(id) == null) return Fail(404, "Not found.");
                if (!r.P.Bookmarks.Contains(id)) r.P.Bookmarks.Insert(0, id);
                return J(new { error = 0, is_bookmarked = true });
            });
            Map("DELETE", "/update_bookmark_product/{id}", true, r =>
            {
                r.P.Bookmarks.Remove(r.Int("id"));
                return J(new { error = 0, is_bookmarked = false });
            });
            Map("GET", "/get_bookmark_products", true, r => J(Items(r.P.Bookmarks, r.Base)));
            Map("GET", "/user/watched_history", true, r =>
            {
                var ids = r.P.Watched.Skip(r.Int("offset")).Take(r.Int("limit", 20));
                return J(new { count = r.P.Watched.Count, results = Items(ids, r.Base) });
            });

            Map("GET", "/comment/{id}", false, r => J(s.Comments(r.Int("id")).Where(c => !c.pending && c.text != "").Select(c => new
            {
                c.user, comment_text = c.text, user_avatar = $"{r.Base}/media/img/{c.avatar}", c.score,
            })));
            // A posted comment waits for review: it counts in the title's summary but is not listed.
            Map("POST", "/comment/{id}", true, r =>
            {
                int id = r.Int("id"), score = r.BodyInt("score");
                if (s.Product(id) == null) return Fail(404, "Not found.");
                if (score < 1 || score > 5) return J(new { error = 1, message = "Score must be 1 to 5." }, 400);
                string text = r.Text("comment_text") ?? "";
                d.comments.Add(new Review { product = id, score = score, text = text, user = r.P.Child?.title ?? r.P.Mobile, avatar = "parent.png", pending = true });
                return J(new { error = 0, status = text == "" ? "rated" : "pending" });
            });

            Map("GET", "/api/v3/download/{id}", true, r =>
            {
                var (p, f) = s.File(r.Int("id"));
                if (f == null) return Fail(404, "Not found.");
                if (p.restricted) return Fail(451, "This title is not available.");
                r.P.Today();
                if (r.P.WatchSeconds >= s.DailyWatchLimit) return Fail(423, "Today's watching time is used up.");
                if (!s.MayWatch(p, r.P)) return Fail(403, "An active subscription is needed.");
                if (f.qualities.Count == 0) return J(Array.Empty<object>());
                if (r.P.Downloads >= s.DailyDownloadLimit)
                    return Fail(429, $"Request was throttled. Expected available in {(int)(DateTime.Today.AddDays(1) - DateTime.Now).TotalSeconds} seconds.");
                r.P.Downloads++;
                return J(f.qualities.Select(q => new { path = Media.Link(r.Base, f, q), quality = q, size = Media.Length(f, q) }));
            });
            Map("POST", "/logger/avfile_audit/av/{id}", true, r =>
            {
                int id = r.Int("id"), seconds = r.BodyInt("watch_length");
                if (s.File(id).File == null) return Fail(404, "Not found.");
                s.Watched(r.P, id, seconds);
                s.Reports.Enqueue(new Report("watch", id.ToString(), seconds));
                return J(new { error = 0 });
            });
            Map("POST", "/finish_download/{id}", true, r =>
            {
                if (s.File(r.Int("id")).File == null) return Fail(404, "Not found.");
                s.Reports.Enqueue(new Report("finish", r.Arg("id"), 0));
                return J(new { error = 0 });
            });
            foreach (var (path, kind) in new[] { ("/related-response/", "related"), ("/search-response/", "search") })
                Map("POST", path, false, r =>
                {
                    int id = r.BodyInt("product");
                    if (s.Product(id) == null) return Fail(400, "No such product.");
                    s.Reports.Enqueue(new Report(kind, id.ToString(), r.BodyInt("position")));
                    return J(new { error = 0 });
                });

            App.MapGet("/support", () => Results.Content(supportHtml, "text/html; charset=utf-8"));
            App.MapGet("/support/{*file}", (string file) => Image(file));
            App.MapGet("/media/img/{name}", (string name) => Image(name));
            foreach (var kind in new[] { "stream", "dl" })
                App.MapMethods($"/media/{kind}/{{name}}", new[] { "GET", "HEAD" }, (HttpContext c, string name) => Video(c, kind, name));
        }

        /// <summary>stream/ID.mp4 (or .mp3), stream/tPRODUCT.mp4 (a trailer), dl/ID_QUALITY.mp4 (or .mp3).</summary>
        Task Video(HttpContext c, string kind, string name)
        {
            var m = Regex.Match(name, @"^(t?)(\d+)(?:_(\w+))?\.(mp4|mp3)$");
            string q = m.Groups[3].Success ? m.Groups[3].Value : null;
            AvFile f = null;
            if (m.Success && (kind == "dl") == (q != null))
                lock (State)
                {
                    int id = int.Parse(m.Groups[2].Value);
                    f = m.Groups[1].Length == 0 ? State.File(id).File
                        : State.Product(id) is { trailer: > 0 } p ? new AvFile { id = id, duration = p.trailer, file_type = "2" } : null;
                }
            bool mp3 = m.Groups[4].Value == "mp3";
            if (f == null || mp3 != (f.file_type == "3") || (q != null && !f.qualities.Contains(q)))
            {
                c.Response.StatusCode = 404;
                return Task.CompletedTask;
            }
            return Media.Serve(c, Media.File(name, f, q), mp3 ? "audio/mpeg" : "video/mp4", State.BytesPerSecond);
        }

        IResult Image(string name)
        {
            lock (State)
                if (State.MissingImages.Contains(name)) return Results.NotFound();
            return name.EndsWith(".gif") ? Results.Bytes(Media.Gif, "image/gif")
                : Regex.IsMatch(name, @"\.(png|jpe?g)$") ? Results.Bytes(Media.Png, "image/png") : Results.NotFound();
        }
    }
}

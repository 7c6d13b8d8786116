// Stands in for the service's back end state (accounts, sign-in codes, tokens, child profiles,
// bookmarks, comments, watch history, locks, subscriptions), kept in memory over data.json.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace ApiServer
{
    public sealed class Data
    {
        public List<Named> age_limits = new(), categories = new(), children = new(), provinces = new();
        public int default_age, daily_download_limit, daily_watch_limit;
        public List<string> used_vouchers = new();
        public List<int> locked = new();
        public List<Product> products = new();
        public List<Row> rows = new();
        public List<Review> comments = new();
    }

    public sealed class Named { public int id; public string title; }

    public sealed class Product
    {
        public int id, age, total_view, promotions, trailer;
        public string name, name_english, price, product_type, description, short_description;
        public double rank;
        public bool restricted, gif;
        public List<int> categories = new(), products = new();
        public List<AvFile> files = new();
        public Isp isp;
    }

    public sealed class AvFile { public int id, duration; public string name, file_type; public List<string> qualities = new(); }
    public sealed class Isp { public string name, icon, net_rate; }
    public sealed class Row { public int id; public string title, row_mode, row_type, banner; public List<int> products = new(); }
    public sealed class Review { public int product, score; public string user, avatar, text; public bool pending; }
    public sealed record Report(string Kind, string Id, int Value);
    public sealed record Subscription(string Title, string Price, DateTime Added, DateTime Expire);

    public sealed class Profile
    {
        public string Mobile;
        public Named Child;
        public int Age;
        public List<int> Bookmarks = new(), Watched = new();
        public Dictionary<int, (int File, int Length)> LastFile = new();
        public HashSet<int> Locks;
        public DateTime Day;
        public int Downloads, WatchSeconds;

        public void Today()
        {
            if (Day == DateTime.Today) return;
            Day = DateTime.Today;
            Downloads = WatchSeconds = 0;
        }
    }

    public sealed class ApiState
    {
        public readonly Data Data;
        public readonly ConcurrentQueue<Report> Reports = new();
        public int DailyDownloadLimit, DailyWatchLimit, BytesPerSecond = 1_500_000;
        /// <summary>Image names whose files are gone from the server: answered 404.</summary>
        public readonly HashSet<string> MissingImages = new();
        readonly Dictionary<string, string> codes = new(), tokens = new();
        readonly Dictionary<string, Profile> profiles = new();
        readonly Dictionary<string, List<Subscription>> subs = new();

        public ApiState(Data data)
        {
            Data = data;
            DailyDownloadLimit = data.daily_download_limit;
            DailyWatchLimit = data.daily_watch_limit;
        }

        public string CodeFor(string mobile) { lock (this) return codes.GetValueOrDefault(mobile); }

        /// <summary>Gives the account behind a mobile number or a token a subscription of that many days.</summary>
        public void GiveSubscription(string mobileOrToken, int days = 30)
        {
            lock (this)
            {
                string mobile = tokens.TryGetValue(mobileOrToken, out var key) ? profiles[key].Mobile : mobileOrToken;
                Subs(mobile).Add(new Subscription("اشتراک " + days + " روزه", (days * 1000).ToString(), DateTime.Now, DateTime.Now.AddDays(days)));
            }
        }

        public List<Subscription> Subs(string mobile)
        {
            if (!subs.TryGetValue(mobile, out var list)) subs[mobile] = list = new List<Subscription>();
            list.RemoveAll(s => s.Expire <= DateTime.Now);
            return list;
        }

        public bool Subscribed(Profile p) => p != null && Subs(p.Mobile).Count > 0;

        public string NewCode(string mobile) => codes[mobile] = RandomNumberGenerator.GetInt32(10000, 100000).ToString();

        public string SignIn(string mobile, string code)
        {
            if (code == null || codes.GetValueOrDefault(mobile) != code) return null;
            codes.Remove(mobile);
            return Token(mobile, null);
        }

        public string Token(string mobile, Named child)
        {
            string key = mobile + "/" + child?.id;
            if (!profiles.ContainsKey(key))
                profiles[key] = new Profile { Mobile = mobile, Child = child, Age = Data.default_age, Locks = new HashSet<int>(Data.locked) };
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
            tokens[token] = key;
            return token;
        }

        public Profile ProfileOf(string token) => token != null && tokens.TryGetValue(token, out var key) ? profiles[key] : null;

        public Product Product(int id) => Data.products.FirstOrDefault(p => p.id == id);

        public (Product Product, AvFile File) File(int id)
        {
            foreach (var p in Data.products)
                foreach (var f in p.files)
                    if (f.id == id) return (p, f);
            return (null, null);
        }

        /// <summary>A paid title's links are given to a subscriber, or to anyone when a partner ISP carries it.</summary>
        public bool MayWatch(Product p, Profile user) => p.price == "0" || p.isp != null || Subscribed(user);

        public void Watched(Profile p, int fileId, int seconds)
        {
            var (product, _) = File(fileId);
            p.Today();
            p.WatchSeconds += seconds;
            p.Watched.Remove(product.id);
            p.Watched.Insert(0, product.id);
            p.LastFile[product.id] = (fileId, seconds);
        }

        public IEnumerable<Review> Comments(int product) => Data.comments.Where(c => c.product == product);

        public IEnumerable<Product> Search(string q)
        {
            q = Fold(q);
            if (q.Length == 0) return Enumerable.Empty<Product>();
            return Data.products.Where(p => Fold(p.name).Contains(q) || Fold(p.name_english).Contains(q));
        }

        // Arabic and Persian spellings of yeh and kaf are one letter to a searcher.
        static string Fold(string s) => (s ?? "").Replace("\u200B", "").Replace('ي', 'ی').Replace('ك', 'ک').Trim().ToLowerInvariant();

        public IEnumerable<Product> Related(Product p) =>
            Data.products.Where(o => o.id != p.id && !o.restricted && o.categories.Intersect(p.categories).Any()).Take(10);

        public IEnumerable<Product> InCategory(int id) => Data.products.Where(p => id == 69 || p.categories.Contains(id));
    }
}

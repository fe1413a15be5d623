// Stand-in for MyAnimeList's API on loopback: the anime ranking, read from ranking.tsv beside it, and
// a blank placeholder picture for every entry. Start it with its port as the only argument.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace MyAnimeListServer
{
    public static class Server
    {
        // A blank 1x1 PNG.
        static readonly byte[] Picture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg==");

        // The first row names the columns.
        static readonly string[][] Rows = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "ranking.tsv")).Select(line => line.Split('\t')).ToArray();

        static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine($"MyAnimeList stand-in listening on http://127.0.0.1:{args[0]}/v2");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    _ = Task.Run(() => Answer(context));
                }
            });
            return listener;
        }

        static void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var query = request.QueryString;
            var type = query["ranking_type"] ?? "all";
            var (status, body) = (200, Picture);
            // Any path under /images/ gets the same blank PNG whatever the id, unlike MyAnimeList,
            // whose entries have pictures of their own.
            if (!request.Url.AbsolutePath.StartsWith("/images/"))
            {
                context.Response.ContentType = "application/json";
                if (request.Url.AbsolutePath != "/v2/anime/ranking")
                {
                    (status, body) = (404, Encoding.UTF8.GetBytes("{\"error\":\"not_found\"}"));
                }
                else if (string.IsNullOrEmpty(request.Headers["X-MAL-CLIENT-ID"]))
                {
                    (status, body) = (401, Encoding.UTF8.GetBytes("{\"error\":\"invalid_token\"}"));
                }
                else if (!int.TryParse(query["limit"] ?? "100", out var limit) || limit < 1 || limit > 500 || type != "tv" && type != "all")
                {
                    (status, body) = (400, Encoding.UTF8.GetBytes("{\"error\":\"bad_request\"}"));
                }
                else
                {
                    body = Encoding.UTF8.GetBytes(Ranking(request, type, limit));
                }
            }
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }

        /// <summary>
        /// The entries of the ranking type, best mean score first; nodes hold id, title, main_picture
        /// and the fields asked for.
        /// </summary>
        static string Ranking(HttpListenerRequest request, string type, int limit)
        {
            var query = request.QueryString;
            var host = request.Url.GetLeftPart(UriPartial.Authority);
            var offset = int.TryParse(query["offset"], out var value) ? Math.Max(value, 0) : 0;
            var fields = (query["fields"] ?? "").Split(',');
            var ranked = Rows.Skip(1).Where(row => type == "all" || row[Column("media_type")] == type)
                .OrderByDescending(row => double.Parse(row[Column("mean")], CultureInfo.InvariantCulture)).ToArray();
            var data = new JsonArray();
            for (int i = offset; i < Math.Min(ranked.Length, offset + limit); i++)
            {
                var row = ranked[i];
                var picture = $"{host}/images/anime/{row[0]}";
                var node = new JsonObject
                {
                    ["id"] = int.Parse(row[0]),
                    ["title"] = row[1],
                    ["main_picture"] = new JsonObject { ["medium"] = picture + ".png", ["large"] = picture + "l.png" },
                };
                foreach (var field in fields.Where(f => f == "rank" || Column(f) > 1))
                {
                    node[field] = field == "rank" ? i + 1
                        : double.TryParse(row[Column(field)], NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : row[Column(field)];
                }
                data.Add(new JsonObject { ["node"] = node, ["ranking"] = new JsonObject { ["rank"] = i + 1 } });
            }
            var paging = new JsonObject();
            if (offset + limit < ranked.Length)
            {
                paging["next"] = $"{host}/v2/anime/ranking?ranking_type={type}&offset={offset + limit}&limit={limit}&fields={query["fields"]}";
            }
            return new JsonObject { ["data"] = data, ["paging"] = paging }.ToJsonString();
        }

        static int Column(string name)
        {
            return Array.IndexOf(Rows[0], name);
        }
    }
}

// Stand-in for the game's metaserver REST API (Laravel-style), not the real metaserver.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace GameServer
{
    /// <summary>
    /// Accounts with signed bearer tokens (a token names its account, so a token kept by the
    /// client outlives a restart of this process unless logged out; accounts and revoked tokens
    /// are kept in the storage file), locations, loadouts,
    /// matchmaking tickets, raid results, and the content files of <see cref="Content"/>.
    /// Replies wrap their data as {"data": ...}; errors are {"message": ...}.
    /// </summary>
    public sealed class Metaserver
    {
        private sealed class Account
        {
            public int Id;
            public string Email, PasswordHash, GamepushKey;
        }

        private sealed class Ticket
        {
            public string Slug;
            public int Polls;
        }

        private static readonly byte[] Secret = SHA256.HashData(Encoding.UTF8.GetBytes("metaserver stand-in token key"));
        private static readonly object[] Loadouts = { new { id = 1, name = "Стандарт" }, new { id = 2, name = "Налегке" }, new { id = 3, name = "Штурм" } };

        private readonly object gate = new object();
        private readonly Dictionary<int, Account> accounts;
        private readonly HashSet<string> revoked;
        private readonly Dictionary<int, Ticket> queue = new Dictionary<int, Ticket>();
        private readonly Content content;
        private readonly Realtime realtime;
        private readonly StorageFile file;

        public Metaserver(Content content, Realtime realtime, StorageFile file)
        {
            this.content = content;
            this.realtime = realtime;
            this.file = file;
            accounts = file.Load<Dictionary<int, Account>>("accounts");
            revoked = file.Load<HashSet<string>>("revoked");
        }

        public void Map(IEndpointRouteBuilder app)
        {
            app.MapPost("/auth/register", async (HttpContext ctx) =>
            {
                var body = await Program.Body(ctx);
                string email = Program.Str(body, "email")?.Trim();
                if (email?.Contains('@') != true)
                    return Invalid("email", "The email field must be a valid email address.");
                lock (gate)
                {
                    if (FindByEmail(email) != null)
                        return Invalid("email", "The email has already been taken.");
                    var account = Add(email);
                    account.PasswordHash = Hash(account.Id, Program.Str(body, "password"));
                    return SignedIn(201, account);
                }
            });

            app.MapPost("/auth/login", async (HttpContext ctx) =>
            {
                var body = await Program.Body(ctx);
                lock (gate)
                {
                    var account = FindByEmail(Program.Str(body, "email")?.Trim());
                    if (account?.PasswordHash == null || account.PasswordHash != Hash(account.Id, Program.Str(body, "password")))
                        return Program.Reply(401, new { message = "Invalid credentials." });
                    return SignedIn(200, account);
                }
            });

            app.MapPost("/auth/guest", () =>
            {
                lock (gate)
                    return SignedIn(201, Add(null));
            });

            app.MapPost("/auth/gamepush", async (HttpContext ctx) =>
            {
                var body = await Program.Body(ctx);
                var key = Program.Str(body, "platform") + ":" + Program.Str(body, "gamepush_token");
                lock (gate)
                {
                    var account = accounts.Values.FirstOrDefault(a => a.GamepushKey == key);
                    if (account != null)
                        return SignedIn(200, account);
                    account = Add(null);
                    account.GamepushKey = key;
                    return SignedIn(201, account);
                }
            });

            app.MapPost("/auth/refresh", (HttpContext ctx) => Authed(ctx, (account, jti) =>
            {
                revoked.Add(jti);
                file.Save("revoked", revoked);
                return SignedIn(200, account);
            }));

            app.MapPost("/auth/logout", (HttpContext ctx) => Authed(ctx, (account, jti) =>
            {
                revoked.Add(jti);
                file.Save("revoked", revoked);
                return Program.Reply(200, new { message = "Logged out." });
            }));

            app.MapGet("/locations", (HttpContext ctx) => Authed(ctx, (a, _) =>
                Program.Reply(200, new { data = Content.Maps.Select(Content.Location).ToArray() })));

            app.MapGet("/loadouts", (HttpContext ctx) => Authed(ctx, (a, _) => Program.Reply(200, new { data = Loadouts })));

            app.MapPost("/matchmaking/queue", async (HttpContext ctx) =>
            {
                var body = await Program.Body(ctx);
                return Authed(ctx, (account, _) =>
                {
                    var slug = Program.Str(body, "location_slug");
                    if (Content.Maps.FirstOrDefault(m => m.Slug == slug)?.Type != "raid")
                        return Invalid("location_slug", "The selected location slug is invalid.");
                    queue[account.Id] = new Ticket { Slug = slug };
                    return Program.Reply(200, new { data = new { status = "queued" } });
                });
            });

            app.MapGet("/matchmaking/status", (HttpContext ctx) => Authed(ctx, (account, _) =>
            {
                if (!queue.TryGetValue(account.Id, out var ticket))
                    return Program.Reply(200, new { data = new { status = "not_queued" } });
                ticket.Polls++;
                return Program.Reply(200, new { data = new { status = ticket.Polls >= 2 ? "ready" : "queued" } });
            }));

            app.MapPost("/matchmaking/accept", (HttpContext ctx) => Authed(ctx, (account, _) =>
            {
                if (!queue.TryGetValue(account.Id, out var ticket) || ticket.Polls < 2)
                    return Program.Reply(409, new { message = "No match is ready to accept." });
                queue.Remove(account.Id);
                var matchId = realtime.FindOrCreateMatch(ticket.Slug);
                var session = realtime.AddSession(matchId);
                return Program.Reply(200, new { data = new { nakama_match_id = matchId, session_token = session.Token, session_id = session.Id } });
            }));

            app.MapPost("/matchmaking/cancel", (HttpContext ctx) => Authed(ctx, (account, _) =>
            {
                queue.Remove(account.Id);
                return Program.Reply(200, new { data = new { status = "not_queued" } });
            }));

            app.MapGet("/results/{sessionId}", (HttpContext ctx, string sessionId) => Authed(ctx, (account, _) =>
            {
                var s = realtime.FindSession(sessionId);
                if (s == null)
                    return Program.Reply(404, new { message = "Raid session not found." });
                return Program.Reply(200, new
                {
                    data = new { outcome = s.Left ? "extracted" : "missing", coins_gained = s.Left ? 25 + 10 * s.ItemsFound : 0 }
                });
            }));

            app.MapGet("/content/catalog", (HttpContext ctx) => Authed(ctx, (a, _) =>
                Results.Text(content.CatalogJson, "application/json", Encoding.UTF8)));

            app.MapGet("/ui-theme", () => Results.Text(content.ThemeJson, "application/json", Encoding.UTF8));

            app.MapGet("/downloads/latest", () => Program.Reply(200, content.Latest()));

            app.MapGet("/{**path}", (HttpContext ctx) => content.Files.TryGetValue(ctx.Request.Path.Value ?? "", out var file)
                ? Results.Bytes(file.Bytes, file.Type)
                : Program.Reply(404, new { message = "Not Found." }));
        }

        private Account FindByEmail(string email) =>
            accounts.Values.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

        private Account Add(string email)
        {
            var account = new Account { Id = accounts.Count == 0 ? 1 : accounts.Keys.Max() + 1, Email = email };
            accounts[account.Id] = account;
            return account;
        }

        private static string Hash(int id, string password) =>
            Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(id + ":" + password)));

        private static IResult Invalid(string field, string message) =>
            Program.Reply(422, new { message, errors = new Dictionary<string, string[]> { [field] = new[] { message } } });

        /// <summary>Saves the accounts (register, guest and gamepush add or change one), then answers with a new token.</summary>
        private IResult SignedIn(int status, Account a)
        {
            file.Save("accounts", accounts);
            var claims = new JsonObject { ["uid"] = a.Id, ["email"] = a.Email, ["jti"] = Guid.NewGuid().ToString("N") };
            var payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(claims.ToJsonString()));
            var token = payload + "." + Convert.ToHexStringLower(HMACSHA256.HashData(Secret, Encoding.UTF8.GetBytes(payload)));
            return Program.Reply(status, new { data = new { token, user = new { id = a.Id } } });
        }

        /// <summary>
        /// Runs the action for the bearer token's account (under the state lock), or answers 401.
        /// An account named by a valid token but unknown here (the process restarted) is taken
        /// back from the token's claims.
        /// </summary>
        private IResult Authed(HttpContext ctx, Func<Account, string, IResult> action)
        {
            var header = ctx.Request.Headers.Authorization.ToString();
            var parts = header.StartsWith("Bearer ") ? header.Substring(7).Split('.') : new string[0];
            lock (gate)
            {
                if (parts.Length == 2 && parts[1] == Convert.ToHexStringLower(HMACSHA256.HashData(Secret, Encoding.UTF8.GetBytes(parts[0]))))
                {
                    var claims = JsonNode.Parse(Convert.FromBase64String(parts[0]));
                    var jti = Program.Str(claims, "jti");
                    var id = claims["uid"].GetValue<int>();
                    if (!accounts.TryGetValue(id, out var account))
                        accounts[id] = account = new Account { Id = id, Email = Program.Str(claims, "email") };
                    if (!revoked.Contains(jti) && account.Email == Program.Str(claims, "email"))
                        return action(account, jti);
                }
            }
            return Program.Reply(401, new { message = "Unauthenticated." });
        }
    }
}

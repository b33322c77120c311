// Stand-in for the game's Nakama match handler and realtime socket (/ws), not the real Nakama server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace GameServer
{
    /// <summary>
    /// Matches, their players and loot containers, raid sessions handed out by the metaserver,
    /// and the Nakama realtime protocol (JSON envelopes with "cid", int64 op codes as strings,
    /// match data as base64).
    /// </summary>
    public sealed class Realtime
    {
        public const int PlayerJoined = 10, PlayerLeft = 11, DeltaUpdate = 12, ContainerContents = 24, ContainerUpdated = 25;
        public const int ClientInput = 100, ClientInteract = 102, ClientPickupItem = 110;
        private const int JoinTickMs = 500;

        public sealed class RaidSession
        {
            public string Id, Token, MatchId, NakamaUserId;
            public int ItemsFound;
            public bool Left;
        }

        private sealed class Conn
        {
            public string UserId, Username;
            public readonly Channel<string> Outbox = Channel.CreateUnbounded<string>();
            public void Send(object envelope) => Outbox.Writer.TryWrite(JsonSerializer.Serialize(envelope, Program.Json));
        }

        private sealed class Player
        {
            public const float Health = 100;
            public Conn Conn;
            public float X, Y;
            public bool Running, Sent, Heard;
            public int Sequence;
            public DateTime LastInput = DateTime.UtcNow;
        }

        private sealed class Match
        {
            public string Id, Map;
            public int MaxPlayers, Joins;
            public bool Active = true;
            public DateTime Created = DateTime.UtcNow;
            public readonly List<Player> Players = new List<Player>();
            public readonly Dictionary<string, List<(string Id, string Slug, int Quantity)>> Containers = new Dictionary<string, List<(string, string, int)>>();
        }

        private static readonly string[] LootSlugs = { "wood", "iron_ore", "herbs", "bandage", "ammo_9mm", "crystal", "canned_food", "key_rusty" };

        private readonly object gate = new object();
        private readonly Dictionary<string, Match> matches = new Dictionary<string, Match>();
        private readonly List<RaidSession> sessions = new List<RaidSession>();
        private readonly float walkSpeed, runSpeed;
        private readonly bool binaryDeltas;

        public Realtime(JsonNode appConfig, JsonNode playerConfig)
        {
            binaryDeltas = appConfig["UseBinaryProtocol"].GetValue<bool>();
            walkSpeed = playerConfig["PlayerWalkingSpeed"].GetValue<float>();
            runSpeed = playerConfig["PlayerRunningSpeed"].GetValue<float>();
        }

        // ==================== matches and raid sessions (metaserver and RPC side) ====================

        /// <summary>An active match of this map with room left, or a new one.</summary>
        public string FindOrCreateMatch(string map)
        {
            lock (gate)
            {
                var match = matches.Values.FirstOrDefault(m => m.Active && m.Map == map && m.Players.Count < m.MaxPlayers);
                if (match == null)
                {
                    match = new Match { Id = Guid.NewGuid() + ".nakama", Map = map, MaxPlayers = Content.Map(map).MaxPlayers };
                    matches[match.Id] = match;
                }
                return match.Id;
            }
        }

        public RaidSession AddSession(string matchId)
        {
            var s = new RaidSession
            {
                Id = "rs_" + Guid.NewGuid().ToString("N").Substring(0, 12), Token = Convert.ToHexStringLower(Guid.NewGuid().ToByteArray()), MatchId = matchId
            };
            lock (gate)
                sessions.Add(s);
            return s;
        }

        public RaidSession FindSession(string id)
        {
            lock (gate)
                return sessions.FirstOrDefault(s => s.Id == id);
        }

        public object[] ActiveMatches()
        {
            lock (gate)
                return matches.Values.Where(m => m.Active).Select(Describe).ToArray();
        }

        /// <summary>The join_match RPC: the given match, or any open one (a new raid_field match if none).</summary>
        public object JoinRpc(string matchId)
        {
            if (string.IsNullOrEmpty(matchId))
                matchId = FindOrCreateMatch("raid_field");
            lock (gate)
            {
                if (!matches.TryGetValue(matchId, out var m))
                    return new { success = false, error = "Match not found" };
                if (m.Players.Count >= m.MaxPlayers)
                    return new { success = false, error = "Match is full" };
                return new { success = true, match_data = Describe(m), player_count = m.Players.Count };
            }
        }

        /// <summary>The leave_match RPC: drops the user's players still in the match.</summary>
        public object LeaveRpc(string userId, string matchId)
        {
            lock (gate)
            {
                if (!matches.TryGetValue(matchId ?? "", out var m))
                    return new { success = false, error = "Match not found" };
                RemovePlayers(m, p => p.Conn.UserId == userId);
                return new { success = true };
            }
        }

        private static object Describe(Match m) => new
        {
            match_id = m.Id, map_name = m.Map, max_players = m.MaxPlayers, current_players = m.Players.Count,
            player_ids = m.Players.Select(p => p.Conn.UserId).ToArray(), created_at = m.Created.ToString("o"),
            is_active = m.Active, game_state = m.Players.Count > 0 ? "playing" : "waiting", game_mode = "raid"
        };

        // ==================== socket ====================

        /// <summary>Serves one socket until the client closes it or <paramref name="stopping"/> (server shutdown) fires.</summary>
        public async Task RunSocket(WebSocket ws, string userId, string username, CancellationToken stopping)
        {
            var conn = new Conn { UserId = userId, Username = username };
            var writer = Task.Run(async () =>
            {
                await foreach (var text in conn.Outbox.Reader.ReadAllAsync())
                    await ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
            });
            try
            {
                var buffer = new byte[64 * 1024];
                var message = new MemoryStream();
                while (ws.State == WebSocketState.Open)
                {
                    var result = await ws.ReceiveAsync(buffer, stopping);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                        continue;
                    var text = Encoding.UTF8.GetString(message.ToArray());
                    message.SetLength(0);
                    try
                    {
                        Dispatch(conn, JsonNode.Parse(text) as JsonObject);
                    }
                    catch (Exception e)
                    {
                        conn.Send(new { error = new { code = 1, message = "Unrecognized payload: " + e.Message } });
                    }
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
            {
            }
            finally
            {
                lock (gate)
                    foreach (var m in matches.Values)
                        RemovePlayers(m, p => p.Conn == conn);
                conn.Outbox.Writer.TryComplete();
                try
                {
                    await writer;
                    if (ws.State == WebSocketState.Open || ws.State == WebSocketState.CloseReceived)
                        await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                }
                catch (Exception)
                {
                }
            }
        }

        private void Dispatch(Conn conn, JsonObject envelope)
        {
            var cid = envelope["cid"]?.ToString();
            if (envelope["match_join"] is JsonObject join)
                Join(conn, cid, Program.Str(join, "match_id"), join["metadata"] as JsonObject);
            else if (envelope["match_leave"] is JsonObject leave)
            {
                lock (gate)
                    if (matches.TryGetValue(Program.Str(leave, "match_id") ?? "", out var m))
                        RemovePlayers(m, p => p.Conn == conn);
                conn.Send(new { cid });
            }
            else if (envelope["match_data_send"] is JsonObject data)
                MatchDataSend(conn, Program.Str(data, "match_id"), long.Parse(Program.Str(data, "op_code") ?? "0"),
                    Convert.FromBase64String(Program.Str(data, "data") ?? ""));
            else if (cid != null)
                conn.Send(new { cid, error = new { code = 1, message = "Not supported by the game server stand-in: " + string.Join(",", envelope.Select(p => p.Key)) } });
        }

        private void Join(Conn conn, string cid, string matchId, JsonObject metadata)
        {
            lock (gate)
            {
                if (!matches.TryGetValue(matchId ?? "", out var m))
                {
                    conn.Send(new { cid, error = new { code = 4, message = "Match not found" } });
                    return;
                }
                var token = Program.Str(metadata, "session_token");
                var session = sessions.FirstOrDefault(s => s.Token == token && s.MatchId == m.Id);
                if (session != null)
                    session.NakamaUserId = conn.UserId;
                if (!m.Players.Any(p => p.Conn == conn))
                {
                    var spawn = Content.Map(m.Map).Spawns[m.Joins++ % 4];
                    var self = new Player { Conn = conn, X = spawn.X, Y = spawn.Y };
                    Broadcast(m.Players, Data(m.Id, PlayerJoined, JoinedPayload(self)));
                    m.Players.Add(self);
                    m.Active = true;
                }
                conn.Send(new { cid, match = new { match_id = m.Id, authoritative = true, size = m.Players.Count } });
            }
            _ = SendJoinedAfterTick(matchId, conn);
        }

        /// <summary>
        /// PLAYER_JOINED of every player to the joiner at each match tick after the join reply (as a
        /// Nakama match loop sends at its ticks) until the joiner's first input after one was sent
        /// shows it has them.
        /// </summary>
        private async Task SendJoinedAfterTick(string matchId, Conn conn)
        {
            while (true)
            {
                await Task.Delay(JoinTickMs);
                lock (gate)
                {
                    if (!matches.TryGetValue(matchId, out var m) || m.Players.FirstOrDefault(p => p.Conn == conn) is not Player self || self.Heard)
                        return;
                    foreach (var p in m.Players)
                        conn.Send(Data(m.Id, PlayerJoined, JoinedPayload(p)));
                    self.Sent = true;
                }
            }
        }

        private void RemovePlayer(Match m, Player p)
        {
            m.Players.Remove(p);
            if (m.Players.Count == 0)
                m.Active = false;
            foreach (var s in sessions.Where(s => s.MatchId == m.Id && s.NakamaUserId == p.Conn.UserId))
                s.Left = true;
            Broadcast(m.Players, Data(m.Id, PlayerLeft, new { user_id = p.Conn.UserId, timestamp = Now() }));
        }

        private void RemovePlayers(Match m, Func<Player, bool> which)
        {
            foreach (var p in m.Players.Where(which).ToList())
                RemovePlayer(m, p);
        }

        /// <summary>One envelope to each of the players, serialized once.</summary>
        private static void Broadcast(IEnumerable<Player> to, object envelope)
        {
            var text = JsonSerializer.Serialize(envelope, Program.Json);
            foreach (var p in to)
                p.Conn.Outbox.Writer.TryWrite(text);
        }

        private void MatchDataSend(Conn conn, string matchId, long opCode, byte[] data)
        {
            lock (gate)
            {
                if (!matches.TryGetValue(matchId ?? "", out var m) || m.Players.FirstOrDefault(p => p.Conn == conn) is not Player player)
                    return;
                if (opCode == ClientInput)
                {
                    player.Heard = player.Sent;
                    Move(m, player, data);
                    Broadcast(m.Players, Data(m.Id, DeltaUpdate, binaryDeltas ? BinaryDelta(m) : new
                    {
                        players = m.Players.Select(p => new
                        {
                            user_id = p.Conn.UserId, position = new { x = p.X, y = p.Y }, health = Player.Health, is_running = p.Running, sequence = p.Sequence
                        }).ToArray()
                    }));
                    return;
                }
                var request = JsonNode.Parse(data) as JsonObject;
                var containerId = Program.Str(request, "container_id") ?? "";
                if (!m.Containers.TryGetValue(containerId, out var items))
                {
                    var h = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(m.Id + containerId));
                    items = Enumerable.Range(1, 1 + h[0] % 4)
                        .Select(i => ($"{containerId}_item_{i}", LootSlugs[h[2 * i] % LootSlugs.Length], 1 + h[2 * i + 1] % 5)).ToList();
                    m.Containers[containerId] = items;
                }
                if (opCode == ClientInteract)
                    conn.Send(Data(m.Id, ContainerContents, new
                    {
                        container_id = containerId, items = items.Select(i => new { id = i.Id, item_slug = i.Slug, quantity = i.Quantity }).ToArray()
                    }));
                else if (opCode == ClientPickupItem)
                {
                    var itemId = Program.Str(request, "loot_item_id");
                    if (items.RemoveAll(i => i.Id == itemId) == 0)
                        return;
                    foreach (var s in sessions.Where(s => s.MatchId == m.Id && s.NakamaUserId == conn.UserId))
                        s.ItemsFound++;
                    Broadcast(m.Players, Data(m.Id, ContainerUpdated, new { container_id = containerId, loot_item_id = itemId }));
                }
            }
        }

        /// <summary>
        /// Applies one CLIENT_INPUT (JSON ClientInputData, or BinaryProtocol layout 1 bytes): the
        /// client's predicted position is taken when it lies within reach of the server position
        /// since the last input, otherwise the player moves by move_x/move_y at walk or run speed.
        /// </summary>
        private void Move(Match m, Player p, byte[] data)
        {
            int sequence;
            float moveX, moveY, posX, posY;
            bool running;
            if (data.Length > 0 && data[0] == (byte)'{')
            {
                var input = JsonNode.Parse(data);
                float F(string key) => input[key]?.GetValue<float>() ?? 0;
                sequence = input["sequence"]?.GetValue<int>() ?? 0;
                (moveX, moveY, posX, posY) = (F("move_x"), F("move_y"), F("position_x"), F("position_y"));
                running = input["is_running"]?.GetValue<bool>() ?? false;
            }
            else
            {
                // Network.Binary.BinaryProtocol layout 1: u8 version, i32 sequence, f32 move_x,
                // f32 move_y, f32 position_x, f32 position_y, u8 flags (bit 0 is_running); little-endian.
                var r = new BinaryReader(new MemoryStream(data));
                if (r.ReadByte() != 1)
                    return;
                (sequence, moveX, moveY, posX, posY) = (r.ReadInt32(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                running = (r.ReadByte() & 1) != 0;
            }
            var now = DateTime.UtcNow;
            float dt = (float)Math.Clamp((now - p.LastInput).TotalSeconds, 0.05, 0.5);
            p.LastInput = now;
            float speed = running ? runSpeed : walkSpeed;
            float length = MathF.Sqrt(moveX * moveX + moveY * moveY);
            if (length > 1)
                (moveX, moveY) = (moveX / length, moveY / length);
            float reach = speed * dt * 1.5f + 0.1f;
            if ((posX - p.X) * (posX - p.X) + (posY - p.Y) * (posY - p.Y) <= reach * reach)
                (p.X, p.Y) = (posX, posY);
            else
                (p.X, p.Y) = (p.X + moveX * speed * dt, p.Y + moveY * speed * dt);
            var map = Content.Map(m.Map);
            p.X = Math.Clamp(p.X, 1f, map.Width - 1f);
            p.Y = Math.Clamp(p.Y, 1f, map.Height - 1f);
            p.Running = running;
            p.Sequence = Math.Max(p.Sequence, sequence);
        }

        /// <summary>DELTA_UPDATE in BinaryProtocol layout 1 (used when app_config has UseBinaryProtocol).</summary>
        private static byte[] BinaryDelta(Match m)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write((byte)1);
            w.Write((ushort)m.Players.Count);
            foreach (var p in m.Players)
            {
                var id = Encoding.UTF8.GetBytes(p.Conn.UserId);
                w.Write((byte)id.Length);
                w.Write(id);
                w.Write(p.X);
                w.Write(p.Y);
                w.Write(Player.Health);
                w.Write(p.Sequence);
                w.Write(p.Running ? (byte)1 : (byte)0);
            }
            w.Flush();
            return stream.ToArray();
        }

        private static object JoinedPayload(Player p) => new
        {
            user_id = p.Conn.UserId, username = p.Conn.Username, position = new { x = p.X, y = p.Y }, timestamp = Now()
        };

        private static object Data(string matchId, long opCode, object payload) => new
        {
            match_data = new
            {
                match_id = matchId, op_code = opCode.ToString(),
                data = Convert.ToBase64String(payload as byte[] ?? JsonSerializer.SerializeToUtf8Bytes(payload, Program.Json))
            }
        };

        private static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

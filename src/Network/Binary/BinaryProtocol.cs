using System.IO;
using System.Text;
using Configs;
using Network.Data;
using UnityEngine;
using Logger = Common.Logging.Logger;

namespace Network.Binary
{
    /// <summary>
    /// Binary form of match data, used when AppConfig.UseBinaryProtocol is true. Little-endian;
    /// every message starts with the layout version byte (AppConfig.BinaryProtocol.version, "1").
    /// Layout 1:
    /// CLIENT_INPUT (100), 22 bytes: u8 version, i32 sequence, f32 move_x, f32 move_y,
    ///   f32 position_x, f32 position_y, u8 flags (bit 0 is_running).
    /// DELTA_UPDATE (12) and WORLD_SNAPSHOT (23): u8 version, u16 player count, then per player:
    ///   u8 id length, UTF-8 user_id, f32 x, f32 y, f32 health, i32 sequence, u8 flags (bit 0 is_running).
    /// </summary>
    public static class BinaryProtocol
    {
        private const string TAG = "BinaryProtocol";
        private const byte SupportedVersion = 1;
        private const byte RunningFlag = 1;

        /// <summary>Checks the configured layout version; only version "1" exists.</summary>
        public static void Initialize(BinaryProtocolConfig settings)
        {
            if (settings?.version != SupportedVersion.ToString())
                Logger.Error($"Неподдерживаемая версия бинарного протокола '{settings?.version}', используем {SupportedVersion}", TAG);
        }

        public static byte[] SerializeClientInput(ClientInputData input)
        {
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            writer.Write(SupportedVersion);
            writer.Write(input.sequence);
            writer.Write(input.move_x);
            writer.Write(input.move_y);
            writer.Write(input.position_x);
            writer.Write(input.position_y);
            writer.Write(input.is_running ? RunningFlag : (byte)0);
            writer.Flush();
            return stream.ToArray();
        }

        /// <summary>Null when the data carries another layout version.</summary>
        public static DeltaUpdateData ParseDeltaUpdate(byte[] data)
        {
            using var reader = new BinaryReader(new MemoryStream(data));
            byte version = reader.ReadByte();
            if (version != SupportedVersion)
            {
                Logger.Error($"Дельта-обновление версии {version}, ожидалась {SupportedVersion}", TAG);
                return null;
            }

            var players = new PlayerPositionUpdate[reader.ReadUInt16()];
            for (int i = 0; i < players.Length; i++)
            {
                players[i] = new PlayerPositionUpdate
                {
                    user_id = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadByte())),
                    position = new Vector2(reader.ReadSingle(), reader.ReadSingle()),
                    health = reader.ReadSingle(),
                    sequence = reader.ReadInt32(),
                    is_running = (reader.ReadByte() & RunningFlag) != 0
                };
            }
            return new DeltaUpdateData { players = players };
        }
    }
}

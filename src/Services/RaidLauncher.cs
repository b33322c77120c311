/*
 * Turns a location slug into a scene load. It looks the slug up in the metaserver's location list,
 * then, by location type, either loads an offline scene at once or goes through the matchmaking
 * path. That path queues, polls the status, accepts the match and joins it through the matchmaking
 * service before loading the raid scene. Before either scene load it resets the static
 * RaidSessionContext and records the slug, type and match id there for the next scene. Progress is
 * reported as text through the optional onStatus callback, and each handled failure returns false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Logging;
using Interfaces;
using Models;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using Utils;

namespace Services
{
    public class RaidLauncher : IRaidLauncher
    {
        private const string TAG = "RaidLauncher";

        private readonly IMetaserverService metaserverService;
        private readonly IMatchmakingService matchmakingService;

        public RaidLauncher(IMetaserverService metaserverService, IMatchmakingService matchmakingService)
        {
            this.metaserverService = metaserverService;
            this.matchmakingService = matchmakingService;
        }

        /// <summary>
        /// Returns true once a scene load has been requested. It returns false on an empty slug, an
        /// unknown location, an unsupported type or any failed online step.
        /// </summary>
        public async Task<bool> LaunchRaidAsync(string locationSlug, Action<string> onStatus = null)
        {
            if (string.IsNullOrEmpty(locationSlug))
            {
                Logger.Warning("LaunchRaidAsync: locationSlug пуст", TAG);
                return false;
            }

            onStatus?.Invoke("Поиск локации...");
            var location = await FetchLocationInfoAsync(locationSlug);
            if (location == null)
            {
                Logger.Error($"Локация '{locationSlug}' не найдена в /v1/locations", TAG);
                onStatus?.Invoke("Локация недоступна");
                return false;
            }

            Logger.Info($"Запуск локации '{locationSlug}', type='{location.type}'", TAG);

            // Offline is checked first, so a type that GameLocationType reports as both offline
            // and matchmaking takes the offline path.
            if (GameLocationType.IsOffline(location.type))
            {
                return LaunchOffline(location, onStatus);
            }

            if (GameLocationType.RequiresMatchmaking(location.type))
            {
                return await LaunchOnlineWithMatchmakingAsync(location, onStatus);
            }

            // Types that are neither offline nor matchmaking end here.
            Logger.Warning($"Тип локации '{location.type}' пока не поддержан в RaidLauncher", TAG);
            onStatus?.Invoke("Тип локации не поддерживается");
            return false;
        }

        /// <summary>
        /// Runs synchronously with no server calls. The match id is cleared because an offline
        /// session has none.
        /// </summary>
        private bool LaunchOffline(GameLocationInfo location, Action<string> onStatus)
        {
            Logger.Info($"Offline-вход в локацию '{location.slug}' (type={location.type})", TAG);
            onStatus?.Invoke("Загрузка карты...");

            RaidSessionContext.Reset();
            RaidSessionContext.LocationSlug = location.slug;
            RaidSessionContext.LocationType = location.type;
            RaidSessionContext.NakamaMatchId = null;

            // Only type "shelter" maps to the Shelter scene; every other offline type loads
            // RaidOffline.
            string sceneName = location.type == "shelter" ? "Shelter" : "RaidOffline";
            // LoadScene takes effect on a later frame, so true here means the load was requested,
            // not finished.
            SceneManager.LoadScene(sceneName);
            return true;
        }

        private async Task<bool> LaunchOnlineWithMatchmakingAsync(GameLocationInfo location, Action<string> onStatus)
        {
            onStatus?.Invoke("Постановка в очередь...");
            var queueBody = new { location_slug = location.slug };
            // The anonymous object carries the slug under the name location_slug.
            var queueResp = await metaserverService.PostAsync("/matchmaking/queue", queueBody);
            if (!queueResp.Success)
            {
                Logger.Error($"Queue упал: {queueResp.Error}", TAG);
                onStatus?.Invoke("Ошибка очереди");
                return false;
            }

            // Null covers both a cancelled queue and a timeout; in either case the method stops
            // without sending accept.
            var matchReady = await PollMatchmakingStatusAsync(onStatus);
            if (matchReady == null)
            {
                return false;
            }

            onStatus?.Invoke("Подключение к матчу...");
            var acceptResp = await metaserverService.PostAsync("/matchmaking/accept", null);
            if (!acceptResp.Success)
            {
                Logger.Error($"Accept упал: {acceptResp.Error}", TAG);
                onStatus?.Invoke("Ошибка accept");
                return false;
            }

            // The response wraps the accept payload in a data field. A missing wrapper, payload or
            // match id all end in failure below.
            var acceptData = JsonConvert.DeserializeObject<AcceptMatchWrapper>(acceptResp.RawJson);
            var accepted = acceptData?.data;
            if (accepted == null || string.IsNullOrEmpty(accepted.nakama_match_id))
            {
                Logger.Error("Accept не вернул nakama_match_id", TAG);
                onStatus?.Invoke("Сервер не вернул match_id");
                return false;
            }
            var matchParams = new Dictionary<string, string>();
            // Session parameters are sent only when a session token came back, and a missing
            // session_id then becomes an empty string. Without a token, the join receives null
            // instead of an empty dictionary.
            if (!string.IsNullOrEmpty(accepted.session_token))
            {
                matchParams["session_token"] = accepted.session_token;
                matchParams["session_id"] = accepted.session_id ?? "";
            }

            var joined = await matchmakingService.JoinMatchAsync(accepted.nakama_match_id, matchParams.Count > 0 ? matchParams : null);
            if (!joined)
            {
                Logger.Error("JoinMatchAsync вернул false", TAG);
                onStatus?.Invoke("Не удалось подключиться к матчу");
                return false;
            }

            // The context is written only after a successful join, so every earlier failure
            // returns with RaidSessionContext as it was.
            RaidSessionContext.Reset();
            RaidSessionContext.LocationSlug = location.slug;
            RaidSessionContext.LocationType = location.type;
            RaidSessionContext.NakamaMatchId = accepted.nakama_match_id;

            onStatus?.Invoke("Переход в рейд...");
            SceneManager.LoadScene("Raid");
            return true;
        }

        /// <summary>
        /// Polling /matchmaking/status до статуса ready/not_queued. Возвращает финальный MatchmakingStatus или null при ошибке.
        /// </summary>
        private async Task<MatchmakingStatus> PollMatchmakingStatusAsync(Action<string> onStatus)
        {
            // 60 attempts with a 2-second wait each give about 120 seconds, the two minutes named
            // in the timeout log.
            const int maxAttempts = 60;
            for (int i = 0; i < maxAttempts; i++)
            {
                // The wait comes before each request, so the first status check happens about 2
                // seconds after queuing.
                await AsyncDelay.Seconds(2f);
                var statusResp = await metaserverService.GetAsync("/matchmaking/status");
                // A failed request or a response without data uses up an attempt without telling
                // the caller.
                if (!statusResp.Success) continue;

                var wrapper = JsonConvert.DeserializeObject<MatchmakingStatusWrapper>(statusResp.RawJson);
                var data = wrapper?.data;
                if (data == null) continue;

                if (data.status == "ready") return data;
                if (data.status == "not_queued")
                {
                    Logger.Info("Очередь отменена", TAG);
                    onStatus?.Invoke("Очередь отменена");
                    return null;
                }

                // Any status other than ready, not_queued and queued keeps polling with no
                // message.
                if (data.status == "queued")
                {
                    // Elapsed time is estimated from the attempt count only and ignores request
                    // time; for example, i = 4 shows 10 seconds.
                    onStatus?.Invoke($"В очереди... ({(i+1)*2}с)");
                }
            }

            Logger.Warning($"Таймаут очереди (2 мин)", TAG);
            // On timeout the queue is cancelled; the cancel response is not checked.
            await metaserverService.PostAsync("/matchmaking/cancel", null);
            onStatus?.Invoke("Таймаут очереди");
            return null;
        }

        private async Task<GameLocationInfo> FetchLocationInfoAsync(string slug)
        {
            // The full list is fetched on every launch and searched locally.
            var resp = await metaserverService.GetAsync("/locations");
            if (!resp.Success)
            {
                Logger.Error($"Не удалось получить /locations: {resp.Error}", TAG);
                return null;
            }

            var payload = JsonConvert.DeserializeObject<LocationListResponse>(resp.RawJson);
            if (payload?.data == null) return null;

            foreach (var loc in payload.data)
            {
                // Exact, case-sensitive match: the first matching entry wins and null entries are
                // skipped.
                if (loc != null && loc.slug == slug) return loc;
            }
            return null;
        }

        /// <summary>
        /// Matches the response envelope, in which the payload sits under data.
        /// </summary>
        [System.Serializable]
        private class MatchmakingStatusWrapper
        {
            public MatchmakingStatus data;
        }
        [System.Serializable]
        private class AcceptMatchWrapper
        {
            public AcceptMatchResponse data;
        }
    }

    /// <summary>
    /// Статический контекст между сценами. Static переменные переживают scene load.
    /// </summary>
    public static class RaidSessionContext
    {
        /// <summary>
        /// Static fields outlive scene loads because no scene object owns them. Each successful
        /// launch path resets all three before filling them.
        /// </summary>
        public static string LocationSlug;
        public static string LocationType;
        public static string NakamaMatchId;

        public static void Reset()
        {
            LocationSlug = null;
            LocationType = null;
            NakamaMatchId = null;
        }
    }
}

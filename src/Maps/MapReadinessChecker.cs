/*
 * Waits across frames until any Tilemap under a map root reports placed tiles, then yields once
 * more before returning. If the real-time timeout passes first, it logs a warning and returns
 * normally, so callers continue either way.
 */
using System.Threading.Tasks;
using Common.Logging;
using UnityEngine;
using UnityEngine.Tilemaps;
using Logger = Common.Logging.Logger;

namespace Maps
{
    public static class MapReadinessChecker
    {
        private const string TAG = "MapReadiness";

        /// <summary>
        /// Дожидается, пока в карте появятся тайлы, и даёт ещё один кадр дочерним коллайдерам.
        /// Использует Unity-таймер (не зависит от внешних библиотек).
        /// </summary>
        public static async Task WaitUntilRenderedAsync(GameObject mapRoot, float timeoutSeconds = 5f)
        {
            if (mapRoot == null) return;

            var tilemaps = mapRoot.GetComponentsInChildren<Tilemap>(true);
            if (tilemaps.Length == 0)
            {
                Logger.Debug("В карте нет Tilemap — нечего ждать, выходим", TAG);
                return;
            }

            // Uses real time, so time scale does not stretch the 5-second default.
            var deadline = Time.realtimeSinceStartup + timeoutSeconds;
            while (Time.realtimeSinceStartup < deadline)
            {
                // When tiles are found, one extra yield gives child colliders a frame before
                // returning.
                if (HasAnyTiles(tilemaps))
                {
                    // Один кадр для дочерних коллайдеров
                    await Task.Yield();
                    return;
                }
                await Task.Yield();
            }

            Logger.Warning($"Таймаут ожидания готовности тайлмапа ({timeoutSeconds}с) — продолжаем", TAG);
        }

        private static bool HasAnyTiles(Tilemap[] tilemaps)
        {
            foreach (var tm in tilemaps)
            {
                if (tm == null) continue;
                // Shrinks bounds to the cells actually in use before counting; null or destroyed
                // tilemaps are skipped.
                tm.CompressBounds();
                if (tm.GetUsedTilesCount() > 0)
                    return true;
            }
            return false;
        }
    }
}

/*
 * Keeps a label that survives scene loads and shows the app version, a device letter and the start
 * of the current match id. Awake draws it once, and Update recomputes both parts every frame,
 * rewriting the text only when either differs from the cached values.
 */
using Common;
using Configs;
using Interfaces;
using Reflex.Attributes;
using TMPro;
using UnityEngine;

namespace Ui.DisplayData
{
    public class VersionOverlay : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI versionText;

        [Inject] private IMatchmakingService matchmakingService;

        void Awake()
        {
            DontDestroyOnLoad(gameObject);

            if (versionText == null)
            {
                Debug.LogError("VersionText не назначен в инспекторе!");
                return;
            }

            cachedMatchHash = GetMatchHash();
            cachedLetter = GetDeviceLetter();
            versionText.text = BuildText(cachedMatchHash, cachedLetter);
        }

        void Update()
        {
            if (versionText == null) return;

            string matchHash = GetMatchHash();
            string letter = GetDeviceLetter();
            if (matchHash == cachedMatchHash && letter == cachedLetter) return;

            cachedMatchHash = matchHash;
            cachedLetter = letter;
            versionText.text = BuildText(matchHash, letter);
        }

        private static string BuildText(string matchHash, string letter)
        {
            // For version 1.2 on mobile with match id abcdef123 the result is 1.2m | abcdef; with
            // no match it is just 1.2m.
            string text = Application.version + letter;
            if (!string.IsNullOrEmpty(matchHash))
            {
                text += " | " + matchHash;
            }
            return text;
        }

        private static string GetDeviceLetter()
        {
            return DeviceUtils.IsMobile() ? "m" : "d";
        }

        private string GetMatchHash()
        {
            var matchId = matchmakingService?.CurrentMatch?.MatchId;
            if (string.IsNullOrEmpty(matchId)) return "";
            // Ids shorter than six characters are shown whole; a null or empty id, or a missing
            // match or service, gives an empty string.
            return matchId.Length >= 6 ? matchId.Substring(0, 6) : matchId;
        }

        private string cachedMatchHash = "";
        private string cachedLetter = "";
    }
}

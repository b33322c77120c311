/*
 * Changes the pixel-perfect camera's assets pixels-per-unit in fixed steps on zoom-in and zoom-out
 * input, clamped to a range read from the app config. Input is wired in Awake and enabled and
 * disabled with the component. A coroutine started in Start waits for the injected config service
 * and for its load, then reads the step and bounds and sets a starting value near the middle of
 * the range.
 */
using System.Collections;
using Configs;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;

namespace Ui.Control
{
    /// <summary>
    /// Зум пиксель-перфект камеры. Конфиг зума приходит
    /// через DI (IConfigService).
    /// </summary>
    public class PixelPerfectCameraZoom : MonoBehaviour
    {
        [Inject] private Interfaces.IConfigService configService;

        [SerializeField] private PixelPerfectCamera camera;

        PlayerInput input;

        float zoomSpeed;
        float zoomMin;
        float zoomMax;

        void Awake()
        {
            // Zoom input is live from OnEnable; presses before the config is read are ignored.
            input = new PlayerInput();
            input.UI.ZoomIn.started += _ => Zoom(true);
            input.UI.ZoomOut.started += _ => Zoom(false);
        }

        private void Start()
        {
            StartCoroutine(InitializeFromConfig());
        }

        private void OnEnable()
        {
            input.Enable();
        }

        private void OnDisable()
        {
            input.Disable();
        }

        private void OnDestroy()
        {
            input.Dispose();
        }

        private void Zoom(bool zoomIn)
        {
            // The zoom range is still 0 to 0 until InitializeFromConfig has read it.
            if (zoomMax <= 0f) return;

            if (zoomIn)
            {
                // The step is truncated to an int, so a speed of 2.7 moves by 2; the clamp below
                // then caps the result, e.g. 56 plus 8 with a max of 60 ends at 60.
                camera.assetsPPU += (int)zoomSpeed;
            }
            else
            {
                camera.assetsPPU -= (int)zoomSpeed;
            }

            camera.assetsPPU = (int)Mathf.Clamp(camera.assetsPPU, zoomMin, zoomMax);
        }

        private IEnumerator InitializeFromConfig()
        {
            while (configService == null)
            {
                yield return null;
            }

            while (!configService.IsConfigLoaded)
            {
                yield return null;
            }

            if (configService.AppConfig == null)
            {
                Debug.LogError("[PixelPerfectCameraZoom] AppConfig == null после загрузки конфигов");
                yield break;
            }
            
            zoomSpeed = configService.AppConfig.CameraZoomSpeed;
            zoomMin = configService.AppConfig.CameraZoomMin;
            zoomMax = configService.AppConfig.CameraZoomMax;
            
            SetInitialZoom();
        }
        
        private void SetInitialZoom()
        {
            // Snaps the range midpoint onto the step grid counted from zoomMin: with min 16, max
            // 64 and step 8, (40 - 16) / 8 = 3, giving 3 * 8 + 16 = 40.
            int midPoint = (int)Mathf.Clamp(Mathf.Round(((zoomMin + zoomMax) / 2f - zoomMin) / zoomSpeed) * zoomSpeed + zoomMin, zoomMin, zoomMax);
            this.camera.assetsPPU = midPoint;
        }
    }
}

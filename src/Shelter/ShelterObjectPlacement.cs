/*
 * Keeps the state of one placement at a time: the preview instance, its catalog id, its Z rotation
 * and the frame the placement began. Update moves the preview to the pointer each frame and
 * confirms on a left click. Confirmation builds the data with a fresh id, destroys the preview and
 * only then raises OnObjectPlaced. Starting a new placement replaces the current preview without
 * raising OnPlacementCancelled.
 */
using System;
using Common.Logging;
using Data;
using UnityEngine;
using Logger = Common.Logging.Logger;

namespace Shelter
{
    /// <summary>
    /// Places a catalog object: a preview follows the pointer, RotatePreview turns it in steps, a
    /// left click confirms and raises OnObjectPlaced, CancelPlacement drops it. The preview is
    /// removed either way; the listener builds the real object from the data. The Q/E/Escape
    /// hotkeys are read by ShelterPlacementUIController.
    /// </summary>
    public class ShelterObjectPlacement : MonoBehaviour
    {
        private const string TAG = "ShelterObjectPlacement";

        public event Action<ShelterObjectData> OnObjectPlaced;
        public event Action OnPlacementCancelled;

        /// <summary>
        /// Non-null exactly while placing, and IsPlacing is derived from it. Unity's null
        /// comparison also treats a destroyed preview as null.
        /// </summary>
        private GameObject preview;
        private string catalogId;
        private float rotation;
        private int startFrame;

        public bool IsPlacing => preview != null;

        public void StartPlacement(string catalogId, GameObject prefab)
        {
            if (prefab == null)
            {
                Logger.Warning($"Нет префаба для размещения: {catalogId}", TAG);
                return;
            }

            // An earlier preview is destroyed silently, with no OnPlacementCancelled.
            RemovePreview();
            this.catalogId = catalogId;
            rotation = 0f;
            // The click that chose the object must not also confirm it.
            startFrame = Time.frameCount;
            // Spawned under the pointer straight away, so it does not wait for the next Update to
            // reach the pointer.
            preview = Instantiate(prefab, PointerWorldPosition(), Quaternion.identity);
            preview.name = "Preview_" + catalogId;
        }

        public void RotatePreview(float angleDegrees)
        {
            if (!IsPlacing)
            {
                return;
            }

            // Normalises the angle into 0..360. For example, 0 plus -90 gives -90 % 360 = -90,
            // then +360 and % 360 give 270. 350 plus 30 gives 20.
            rotation = ((rotation + angleDegrees) % 360f + 360f) % 360f;
            preview.transform.rotation = Quaternion.Euler(0f, 0f, rotation);
            Logger.Debug($"Поворот превью: {rotation}°", TAG);
        }

        public void CancelPlacement()
        {
            if (!IsPlacing)
            {
                return;
            }

            RemovePreview();
            // Raised after the preview is gone, so a listener already sees IsPlacing as false.
            OnPlacementCancelled?.Invoke();
        }

        private void Update()
        {
            if (!IsPlacing)
            {
                return;
            }

            preview.transform.position = PointerWorldPosition();
            // A button press in the frame StartPlacement ran is ignored. If placement started in
            // frame N, a click in frame N does nothing and a click in frame N+1 confirms.
            if (Input.GetMouseButtonDown(0) && Time.frameCount != startFrame)
            {
                ConfirmPlacement();
            }
        }

        private void ConfirmPlacement()
        {
            // The id is a new GUID as 32 hex digits. ObjectType comes from the first
            // ShelterCatalog in the scene and is null when there is none or the id is unknown.
            var data = new ShelterObjectData
            {
                ObjectId = Guid.NewGuid().ToString("N"),
                CatalogId = catalogId,
                ObjectType = FindFirstObjectByType<ShelterCatalog>()?.GetItem(catalogId)?.objectType,
                Position = preview.transform.position,
                Rotation = rotation
            };
            // The position is captured above because the preview is destroyed here. Listeners
            // rebuild the real object from the data alone.
            RemovePreview();
            Logger.Debug($"Объект {data.CatalogId} размещён в {data.Position}, поворот {data.Rotation}°", TAG);
            // IsPlacing is already false when listeners run, so a listener may start a new
            // placement at once.
            OnObjectPlaced?.Invoke(data);
        }

        private void RemovePreview()
        {
            if (preview != null)
            {
                Destroy(preview);
            }

            // Destroy takes effect at the end of the frame, so clearing the field makes IsPlacing
            // false immediately.
            preview = null;
        }

        private static Vector3 PointerWorldPosition()
        {
            // Without a main camera, the raw screen-pixel mouse position is used as the world
            // position.
            Vector3 point = Camera.main != null ? Camera.main.ScreenToWorldPoint(Input.mousePosition) : Input.mousePosition;
            point.z = 0f;
            return point;
        }

        private void OnDestroy()
        {
            // Removes the preview along with this component so it does not stay in the scene.
            RemovePreview();
        }
    }
}

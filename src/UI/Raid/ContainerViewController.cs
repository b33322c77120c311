/*
 * Shows a loot container's contents in a UI Toolkit overlay during a match and sends interaction
 * and pickup requests over the Nakama socket. OpenContainer sends an interact message for a
 * container id. The server's contents reply arrives as match state, is moved to the main thread
 * through MainThreadDispatcher, and fills the list with one row and one take button per item. A
 * take button sends a pickup request for the container in currentContainerId, and a later update
 * message for that container disables the matching button, which is found by its name. Close hides
 * the overlay and clears the id, so updates that arrive afterwards are ignored.
 */
using System.Text;
using Interfaces;
using Common.Logging;
using Models;
using Nakama;
using Newtonsoft.Json;
using Reflex.Attributes;
using UnityEngine;
using UnityEngine.UIElements;
using Utils;

namespace Ui.Raid
{
    [RequireComponent(typeof(UIDocument))]
    public class ContainerViewController : MonoBehaviour
    {
        private const string TAG = "ContainerView";

        [Inject] private IMatchmakingService matchmakingService;
        [Inject] private INakamaService nakamaService;

        private VisualElement overlay;
        private Label titleLabel;
        private ScrollView itemsList;
        private Label statusLabel;
        private Button btnClose;

        /// <summary>
        /// Id of the container the overlay refers to. It is set when the request is sent and again
        /// from the server reply, and cleared by Close; TakeItem requires it and OnContainerUpdated
        /// filters by it.
        /// </summary>
        private string currentContainerId;

        private void OnEnable()
        {
            var document = GetComponent<UIDocument>();
            
            // Настраиваем PanelSettings перед загрузкой UXML
            if (document.panelSettings == null)
            {
                var panelSettings = Resources.Load<PanelSettings>("UI/PanelSettings");
                if (panelSettings != null)
                    document.panelSettings = panelSettings;
            }

            // A missing panel settings asset is tolerated, but a missing UXML stops setup before
            // the coroutine starts, leaving every element field null.
            var visualTree = Resources.Load<VisualTreeAsset>("UI/ContainerView");
            if (visualTree == null)
            {
                Common.Logging.Logger.Error("ContainerView.uxml not found", TAG);
                return;
            }

            document.visualTreeAsset = visualTree;

            StartCoroutine(InitAfterFrame(document));
        }

        private System.Collections.IEnumerator InitAfterFrame(UIDocument doc)
        {
            // Queries run one frame later, after the assigned tree has been built.
            yield return null;

            var root = doc.rootVisualElement;
            overlay = root.Q("container-overlay");
            titleLabel = root.Q<Label>("container-title");
            itemsList = root.Q<ScrollView>("container-items");
            statusLabel = root.Q<Label>("container-status");
            btnClose = root.Q<Button>("btn-close-container");

            btnClose.clicked += Close;

            // Subscribes to the socket that exists now and, as MatchEventHandler does, to one
            // created later.
            if (nakamaService != null)
            {
                SubscribeToSocket();
                nakamaService.OnSocketReady += SubscribeToSocket;
            }

            Common.Logging.Logger.Debug("ContainerView initialized", TAG);
        }

        private void OnDisable()
        {
            if (nakamaService != null)
            {
                nakamaService.OnSocketReady -= SubscribeToSocket;
            }
            // Unsubscribes from the socket client that is current when the component is disabled.
            if (nakamaService?.SocketClient != null)
            {
                nakamaService.SocketClient.ReceivedMatchState -= OnMatchState;
            }
        }

        private void SubscribeToSocket()
        {
            if (nakamaService.SocketClient != null)
            {
                nakamaService.SocketClient.ReceivedMatchState += OnMatchState;
            }
        }

        /// <summary>Socket messages come on the socket's thread; they are handled on the main thread.</summary>
        private void OnMatchState(IMatchState matchState) => MainThreadDispatcher.Enqueue(() => HandleMatchState(matchState));

        private void HandleMatchState(IMatchState matchState)
        {
            var opCode = matchState.OpCode;
            // The payload is decoded as UTF-8 JSON. Opcodes other than the two container messages
            // are ignored, and a payload that deserializes to null is dropped.
            var payload = Encoding.UTF8.GetString(matchState.State);

            switch (opCode)
            {
                case (long)MatchCommand.MSG_CONTAINER_CONTENTS:
                    var contents = JsonConvert.DeserializeObject<ContainerContents>(payload);
                    if (contents != null)
                        ShowContainerContents(contents);
                    break;

                case (long)MatchCommand.MSG_CONTAINER_UPDATE:
                    var update = JsonConvert.DeserializeObject<ContainerUpdate>(payload);
                    if (update != null)
                        OnContainerUpdated(update);
                    break;
            }
        }

        public void OpenContainer(string containerId)
        {
            // Does nothing outside a match. The send is not awaited, and currentContainerId is set
            // right away, before any reply.
            if (!matchmakingService.IsInMatch()) return;

            var request = new InteractRequest { container_id = containerId };
            var json = JsonConvert.SerializeObject(request);
            var payload = Encoding.UTF8.GetBytes(json);
            nakamaService.SocketClient.SendMatchStateAsync(
                matchmakingService.CurrentMatch.MatchId,
                (long)MatchCommand.MSG_INTERACT_OBJECT,
                payload);

            currentContainerId = containerId;
            Common.Logging.Logger.Debug($"Запрос содержимого контейнера: {containerId}", TAG);
        }

        private void ShowContainerContents(ContainerContents contents)
        {
            // The id from the reply replaces the requested one, so later pickups and updates use
            // the id the server sent.
            currentContainerId = contents.container_id;
            overlay.RemoveFromClassList("hidden");

            // For a locked container the list shows only the required-key message and the status
            // is blank; no take buttons exist, so no pickup can be sent.
            if (contents.is_locked)
            {
                titleLabel.text = "Заперто";
                itemsList.Clear();
                var lockedMsg = new Label($"Нужен ключ: {contents.required_key}");
                lockedMsg.AddToClassList("locked-message");
                itemsList.Add(lockedMsg);
                statusLabel.text = "";
                return;
            }

            titleLabel.text = "Контейнер";
            itemsList.Clear();

            // A null or empty item array leaves the list cleared and sets a status text instead of
            // a count.
            if (contents.items == null || contents.items.Length == 0)
            {
                statusLabel.text = "Пусто";
                return;
            }

            foreach (var item in contents.items)
            {
                var row = new VisualElement();
                row.AddToClassList("loot-item-row");

                var nameLabel = new Label(item.item_slug);
                nameLabel.AddToClassList("loot-item-name");
                row.Add(nameLabel);

                var qtyLabel = new Label($"x{item.quantity}");
                qtyLabel.AddToClassList("loot-item-qty");
                row.Add(qtyLabel);

                // Each button captures its item's id, and the name "take-<id>" is how
                // OnContainerUpdated finds the button again; for example, item id "a1" gives a
                // button named "take-a1".
                var takeBtn = new Button(() => TakeItem(item.id)) { text = "Взять" };
                takeBtn.AddToClassList("btn-take");
                takeBtn.name = $"take-{item.id}";
                row.Add(takeBtn);

                itemsList.Add(row);
            }

            statusLabel.text = $"{contents.items.Length} предметов";
        }

        private void TakeItem(string lootItemId)
        {
            // Sends nothing outside a match or when no container id is held.
            if (!matchmakingService.IsInMatch() || string.IsNullOrEmpty(currentContainerId)) return;

            var request = new PickupRequest
            {
                container_id = currentContainerId,
                loot_item_id = lootItemId
            };
            var json = JsonConvert.SerializeObject(request);
            var payload = Encoding.UTF8.GetBytes(json);
            nakamaService.SocketClient.SendMatchStateAsync(
                matchmakingService.CurrentMatch.MatchId,
                (long)MatchCommand.MSG_PICKUP_ITEM,
                payload);

            Common.Logging.Logger.Debug($"Запрос на взятие предмета: {lootItemId}", TAG);
        }

        private void OnContainerUpdated(ContainerUpdate update)
        {
            // Updates for other containers are dropped. For the current container the button is
            // disabled and marked taken while its row stays in the list; if no button has that
            // name, nothing changes.
            if (update.container_id != currentContainerId) return;

            var takeBtn = overlay.Q<Button>($"take-{update.loot_item_id}");
            if (takeBtn != null)
            {
                takeBtn.text = "Забрано";
                takeBtn.SetEnabled(false);
                takeBtn.AddToClassList("taken");
            }
        }

        public void Close()
        {
            // Only hides the overlay; the rows stay until the next contents reply clears them.
            overlay.AddToClassList("hidden");
            currentContainerId = null;
        }
    }
}

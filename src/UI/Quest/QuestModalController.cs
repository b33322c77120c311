/*
 * Shows a quest offer in a UI Toolkit modal and reports the player's choice. OnEnable makes sure
 * panel settings exist, assigns the quest layout, looks up the elements and registers click
 * handlers. SetQuest then fills in the text and the objective and reward lists and stores the
 * quest id. Accepting raises OnQuestAccepted with that id only when the id is non-empty, and
 * declining raises OnQuestDeclined. Every path, including the close label and the backdrop, ends
 * by deactivating the GameObject.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using UnityEngine;
using UnityEngine.UIElements;
using Logger = Common.Logging.Logger;

namespace Ui.Quest
{
    [RequireComponent(typeof(UIDocument))]
    public class QuestModalController : MonoBehaviour
    {
        private const string TAG = "QuestModal";

        private VisualElement root;
        private Label questIconEmoji;
        private Label questName;
        private Label questType;
        private Label questDescription;
        private VisualElement objectivesList;
        private VisualElement rewardsList;
        private VisualElement btnAccept;
        private VisualElement btnDecline;
        private Label closeBtn;

        /// <summary>
        /// Id of the quest last passed to SetQuest, read by the accept handler. It survives
        /// deactivation until the next SetQuest.
        /// </summary>
        private string currentQuestId;

        public event Action<string> OnQuestAccepted;
        public event Action OnQuestDeclined;

        private void OnEnable()
        {
            var doc = GetComponent<UIDocument>();

            if (doc.panelSettings == null)
                doc.panelSettings = Resources.Load<PanelSettings>("UI/PanelSettings");

            var uxml = Resources.Load<VisualTreeAsset>("UI/QuestModal");
            if (uxml == null)
            {
                Logger.Error("QuestModal.uxml not found", TAG);
                return;
            }
            doc.visualTreeAsset = uxml;

            root = doc.rootVisualElement;
            QueryElements();
            BindEvents();
        }

        private void QueryElements()
        {
            questIconEmoji = root.Q<Label>("quest-icon-emoji");
            questName = root.Q<Label>("quest-name");
            questType = root.Q<Label>("quest-type");
            questDescription = root.Q<Label>("quest-description");
            objectivesList = root.Q("objectives-list");
            rewardsList = root.Q("rewards-list");
            btnAccept = root.Q("btn-quest-accept");
            btnDecline = root.Q("btn-quest-decline");
            closeBtn = root.Q<Label>("quest-close");
        }

        private void BindEvents()
        {
            closeBtn?.RegisterCallback<ClickEvent>(_ => Close());

            // Decline raises its event before closing. Closing through the close label or the
            // backdrop raises neither event.
            btnDecline?.RegisterCallback<ClickEvent>(_ =>
            {
                OnQuestDeclined?.Invoke();
                Close();
            });

            btnAccept?.RegisterCallback<ClickEvent>(_ =>
            {
                // With no quest set, or an empty id, accept only closes and raises no event.
                if (!string.IsNullOrEmpty(currentQuestId))
                {
                    Logger.Info($"Задание принято: {currentQuestId}", TAG);
                    OnQuestAccepted?.Invoke(currentQuestId);
                }
                Close();
            });

            var backdrop = root.Q("quest-backdrop");
            backdrop?.RegisterCallback<ClickEvent>(evt =>
            {
                // Only a click on the backdrop itself dismisses the modal; clicks bubbling up from
                // the panel have another target.
                if (evt.target == backdrop)
                    Close();
            });
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            // Close raises no event of its own. The accept and decline handlers raise theirs
            // before they call it.
            gameObject.SetActive(false);
        }

        public void SetQuest(QuestInfo quest)
        {
            // The id is stored even when no elements were found, so accept can still report it.
            currentQuestId = quest.id;

            if (questIconEmoji != null) questIconEmoji.text = quest.icon;
            if (questName != null) questName.text = quest.name;
            if (questType != null) questType.text = quest.type;
            if (questDescription != null) questDescription.text = quest.description;

            if (objectivesList != null)
            {
                objectivesList.Clear();
                // objectives must be non-null whenever the list element exists, and an empty list
                // leaves it empty. Each objective gets an empty-checkbox prefix.
                foreach (var objective in quest.objectives)
                {
                    var label = new Label($"☐  {objective}");
                    label.AddToClassList("quest-objective");
                    objectivesList.Add(label);
                }
            }

            if (rewardsList != null)
            {
                rewardsList.Clear();
                foreach (var reward in quest.rewards)
                {
                    var label = new Label(reward.text);
                    label.AddToClassList("quest-reward");
                    // The reward type chooses the styling class. "gold" and "xp" each have their
                    // own class, and any other value, including null, gets the item class.
                    switch (reward.type)
                    {
                        case "gold": label.AddToClassList("quest-reward-gold"); break;
                        case "xp": label.AddToClassList("quest-reward-xp"); break;
                        default: label.AddToClassList("quest-reward-item"); break;
                    }
                    rewardsList.Add(label);
                }
            }
        }

        /// <summary>
        /// Passed to SetQuest by value. Because it is a struct the fields are copied, but the two
        /// lists are still shared references.
        /// </summary>
        public struct QuestInfo
        {
            public string id;
            public string icon;
            public string name;
            public string type;
            public string description;
            public List<string> objectives;
            public List<QuestReward> rewards;
        }

        public struct QuestReward
        {
            public string text;
            public string type; // "gold", "xp", "item"
        }
    }
}

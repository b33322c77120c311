/*
 * Checks three parts of the game on their own: booting with the game server stopped, the event
 * bus, and the player progress service. The boot test starts the Boot scene through TestGame,
 * waits for the log line written when sign-in is shown, and then checks the active scene, the boot
 * loader object, the log and the UI dump from TestGame.Show. The other two tests build an EventBus
 * and a PlayerProgressService directly, with no scene, and check the result of each call.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using Events;
using Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class BootTests
    {
        [Fact]
        public void BootLoadsMainMenuAndReachesSignInWithoutServers()
        {
            // Stopping the server first makes boot run with no backend; sign-in must still appear,
            // with no logged exception.
            TestGame.StopServer();
            TestGame.Start("Boot");
            Assert.True(TestGame.WaitForLog("показываем экран авторизации"));

            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.NotNull(Object.FindFirstObjectByType<SceneBootLoaders.MainBootLoader>());
            Assert.Contains("Загружаем UI тему", TestGame.Log);
            Assert.DoesNotContain("[Exception]", TestGame.Log);
            Assert.Contains("auth-root", TestGame.Show());
        }

        private class Ping { public int Value; }

        [Fact]
        public void EventBusCallsHandlersInOrderAndSurvivesChangesDuringPublish()
        {
            var bus = new EventBus();
            var calls = new List<string>();
            System.Action<Ping> second = null;
            // This handler changes the subscriptions while Publish is running: it removes the
            // second handler and adds a new Ping handler.
            System.Action<Ping> first = p => { calls.Add("first" + p.Value); bus.Unsubscribe(second); bus.Subscribe<Ping>(_ => calls.Add("late")); };
            second = p => calls.Add("second" + p.Value);
            bus.Subscribe(first);
            bus.Subscribe(second);
            bus.Subscribe<string>(_ => calls.Add("other type"));

            bus.Publish(new Ping { Value = 1 });
            // The second handler still runs and the new one does not, so a publish calls the
            // handlers subscribed when it began, in subscribe order; the string handler never
            // hears a Ping.
            Assert.Equal(new[] { "first1", "second1" }, calls);

            calls.Clear();
            bus.Unsubscribe(first);
            bus.Publish(new Ping { Value = 2 });
            // The first and second handlers are now gone, so only the handler added during the
            // first publish answers.
            Assert.Equal(new[] { "late" }, calls);
        }

        [Fact]
        public void ProgressMutatorsKeepInventoryShelterAndLevelRules()
        {
            var service = new PlayerProgressService();
            service.AddCoins(5);
            Assert.Equal(5, service.PlayerProgress.Coins);

            service.ResetProgress();
            // This is taken after the reset, and the later asserts read it rather than the
            // service, so the mutators must change this same object.
            var progress = service.PlayerProgress;
            Assert.Equal(0, progress.Coins);
            Assert.Equal(1, progress.Level);

            service.AddItem("wood", 2);
            service.AddItem("wood", 3);
            Assert.Equal(5, progress.Inventory.Single().Count);
            // Asking for more than is held fails and leaves the 5 in place, as the removal of
            // exactly 5 that follows shows; an item that reaches 0 is dropped from the inventory.
            Assert.False(service.RemoveItem("wood", 6));
            Assert.True(service.RemoveItem("wood", 5));
            Assert.Empty(progress.Inventory);

            service.AddShelterObject(new ShelterObjectData { ObjectId = "a", ObjectType = "bed" });
            service.AddShelterObject(new ShelterObjectData { ObjectId = "b", ObjectType = "lamp" });
            // The update finds object a by its id and replaces it, which brings the lamp count to
            // 2.
            Assert.True(service.UpdateShelterObject("a", new ShelterObjectData { ObjectId = "a", ObjectType = "lamp" }));
            Assert.Equal(2, service.GetShelterObjectsByType("lamp").Count);
            Assert.False(service.RemoveShelterObject("missing"));
            Assert.True(service.RemoveShelterObject("b"));
        }
    }
}

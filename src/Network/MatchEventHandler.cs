/*
 * Routes Nakama match-state messages to opcode-specific processors on Unity's main thread.
 * Initialize builds the processor factory from the injected services. It then attaches
 * OnMatchState to the socket at once, or defers that through OnSocketReady when no socket exists
 * yet; Dispose detaches both. Each message's opcode and payload are taken on the receiving thread
 * and queued to MainThreadDispatcher, where the factory picks a processor and runs it. Unknown
 * opcodes and processor exceptions are logged and dropped.
 */
using System;
using Reflex.Attributes;
using UnityEngine;
using Events;
using Interfaces;
using Network.MatchEvents;
using Utils;
using Nakama;

namespace Network
{
    public class MatchEventHandler : IMatchEventHandler
    {
        [Inject] private INakamaService nakamaService;
        [Inject] private IEventBus eventBus;
        [Inject] private IPlayerSpawnManagerProvider playerSpawnManagerProvider;
        [Inject] private IConfigService configService;

        /// <summary>
        /// Null until Initialize gets past its authentication check; the queued callback reads it
        /// with ?. so a message arriving without it is logged as an unknown opcode.
        /// </summary>
        private MatchEventProcessorFactory processorFactory;

        public void Initialize()
        {
            // Returning here leaves no factory and no subscription, so no match state is handled
            // unless Initialize is called again.
            if (nakamaService == null || !nakamaService.IsAuthenticated)
            {
                Debug.LogError("[MatchEventHandler] NakamaService недоступен");
                return;
            }

            processorFactory = new MatchEventProcessorFactory(nakamaService, playerSpawnManagerProvider, configService);

            if (nakamaService.SocketClient != null)
            {
                SubscribeToNakamaEvents();
            }
            else
            {
                nakamaService.OnSocketReady += SubscribeToNakamaEvents;
            }
        }

        public void Dispose()
        {
            UnsubscribeFromNakamaEvents();

            if (nakamaService != null)
            {
                nakamaService.OnSocketReady -= SubscribeToNakamaEvents;
            }
        }

        private void SubscribeToNakamaEvents()
        {
            nakamaService.SocketClient.ReceivedMatchState += OnMatchState;
        }

        private void UnsubscribeFromNakamaEvents()
        {
            // Without a service or a socket there is nothing to leave, and Dispose goes on to
            // remove the OnSocketReady handler.
            if (nakamaService?.SocketClient == null) return;
            nakamaService.SocketClient.ReceivedMatchState -= OnMatchState;
        }

        private void OnMatchState(IMatchState matchState)
        {
            // This catch only covers reading the message and enqueuing; processing runs later on
            // the main thread and has its own catch inside the lambda.
            try
            {
                // Both values are read here so the closure captures them rather than the message
                // object itself.
                long opCode = matchState.OpCode;
                var data = matchState.State;

                // Событие обрабатывается в главном потоке, а не в потоке сокета Nakama.
                MainThreadDispatcher.Enqueue(() =>
                {
                    try
                    {
                        IMatchEventProcessor processor = processorFactory?.GetProcessor(opCode);
                        if (processor == null)
                        {
                            Debug.LogWarning($"[MatchEventHandler] Неизвестный OpCode: {opCode}");
                            return;
                        }

                        processor.Process(data);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"[MatchEventHandler] Ошибка обработки события матча (main thread): {ex.Message}");
                    }
                });
            }
            catch (Exception ex)
            {
                Debug.LogError($"[MatchEventHandler] Ошибка постановки события в очередь: {ex.Message}");
            }
        }
    }
}

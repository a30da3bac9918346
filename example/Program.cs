// The start: does BepInEx's part and the game's. Loads a scene of two players, adds the plug-in to an
// object, runs frames until it has started, then plays one pick as the game does.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Utils;
using UnityEngine;

GameHost.LoadScene(2);
GameObject loader = new GameObject("BepInEx_Manager");
UnityEngine.Object.DontDestroyOnLoad(loader);
loader.AddComponent<JokeCards.JokeCards>();
Time.Frame();

GameModeManager.TriggerHook(GameModeHooks.HookGameStart);
for (int i = 0; i < 50; i++) Time.Frame();
GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickStart);
CardChoice.instance.StartPick(0);
Time.Frame();
CardChoice.instance.Highlight(0);
Time.Frame();
CardChoice.instance.Pick(((List<GameObject>)CardChoice.instance.GetFieldValue("spawnedCards"))[0], true);

Console.WriteLine("Cards built: " + string.Join(", ", ((ObservableCollection<CardInfo>)typeof(CardManager).GetField("activeCards", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Select(c => c.cardName)));
Console.WriteLine("Player 0's hand: " + string.Join(", ", PlayerManager.instance.players[0].data.currentCards.Select(c => c.cardName)));

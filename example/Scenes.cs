/*
 * The engine's part for the game: builds what each Unity scene and prefab would hold, out of the
 * game's own classes with their serialized fields set, and registers the scenes by name. The
 * input actions are the shared assets that a player's keys raise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// The GameMap constant holds the scene name "Arena", and Show prints that name.
    /// </summary>
    public const string Boot = "Boot", MainMenu = "MainMenu", Lobby = "Lobby", GameMap = "Arena", PracticeMap = "Practice", Tutorial = "Tutorial";
    /// <summary>
    /// The actions are shared by every prefab that asks for the same name, and Program's press and
    /// release look them up here.
    /// </summary>
    public static readonly Dictionary<string, InputActionReference> Actions = new();
    /// <summary>
    /// This cache holds fighters by name and capture cubes by chroma plus "Cube", so each is built
    /// only once per Start.
    /// </summary>
    private static readonly Dictionary<string, GameObject> _prefabs = new();

    /// <summary>Sets a serialized field (or the backing field of a serialized property) by name.</summary>
    public static T Set<T>(T target, string field, object value)
    {
        // The loop walks from the runtime type up through its base types, one DeclaredOnly level
        // at a time, so private fields of base classes are found too. A plain field is tried
        // first, then the backing field of an auto-property with that name. The target is returned
        // so calls can nest, as in Set(Set(x, "a", 1), "b", 2).
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                ?? t.GetField($"<{field}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, value); return target; }
        }
        // No field at any level throws, so a renamed field fails while the scene is being built.
        throw new MissingFieldException(target.GetType().Name, field);
    }

    private static GameObject Obj(string name, Transform parent = null, bool active = true, params Type[] components)
    {
        GameObject go = new(name);
        // With worldPositionStays false, the child keeps its local placement under the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        // The active state is set before the components are added.
        go.SetActive(active);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    private static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component => Obj(name, parent, active, typeof(T)).GetComponent<T>();
    private static TMP_Text Text(string name, Transform parent, string text = "", bool active = true) { TMP_Text t = Add<TextMeshProUGUI>(name, parent, active); t.text = text; return t; }
    /// <summary>
    /// A null click adds no listener; such buttons are handed to a game component through Set.
    /// </summary>
    private static Button Button(string name, Transform parent, Action click, bool active = true) { Button b = Add<Button>(name, parent, active); if (click != null) b.onClick.AddListener(() => click()); return b; }

    private static InputActionReference Action(string name)
    {
        // Get-or-create keeps one InputAction per name, so "look" on a fighter and on the
        // spectator is the same action.
        if (!Actions.TryGetValue(name, out InputActionReference reference))
            Actions[name] = reference = new InputActionReference { name = name, action = new InputAction(name) };
        return reference;
    }

    /// <summary>
    /// make is called with "Quick", "Heavy", "Parry" and "None", in that order, and the four
    /// results go to ChromaSelect's constructor.
    /// </summary>
    private static ChromaSelect<T> Chromas<T>(Func<string, T> make) => new(make("Quick"), make("Heavy"), make("Parry"), make("None"));

    /// <summary>Registers every scene and runs the boot scene, as the player would start the game.</summary>
    public static void Start()
    {
        // Reset and the two clears let Start run again from a blank state.
        Engine.Reset();
        Actions.Clear();
        _prefabs.Clear();
        // The Resources root and import hook are set before the boot scene loads, so anything
        // loaded from Resources from then on goes through ImportEffect.
        Resources.Root = FindResources();
        Resources.Import = ImportEffect;
        SceneManager.Register(Boot, BuildBoot);
        SceneManager.Register(MainMenu, BuildMainMenu);
        SceneManager.Register(Lobby, BuildLobby);
        SceneManager.Register(GameMap, BuildGameMap);
        SceneManager.Register(PracticeMap, BuildPractice);
        SceneManager.Register(Tutorial, BuildTutorial);
        SceneManager.LoadNow(Boot);
    }

    private static string FindResources()
    {
        // The search climbs from the application directory toward the root, where GetDirectoryName
        // returns null and ends the loop. If no directory matches, it falls back to a relative
        // path.
        for (string dir = AppContext.BaseDirectory; dir != null; dir = System.IO.Path.GetDirectoryName(dir))
            if (System.IO.Directory.Exists(System.IO.Path.Combine(dir, "example/Assets/Resources")))
                return System.IO.Path.Combine(dir, "example/Assets/Resources");
        return "Assets/Resources";
    }

    private static void BuildBoot()
    {
        GameObject network = Obj("NetworkManager", null, true, typeof(UnityTransport), typeof(NetworkManager));
        // The network manager is kept across scene loads, and a player who joins gets the
        // spectator prefab as their player.
        Object.DontDestroyOnLoad(network);
        network.GetComponent<NetworkManager>().NetworkConfig.PlayerPrefab = Spectator();
        // Two AudioSources are added: the first becomes the current source and the second the
        // transition source, and both loop.
        GameObject music = Obj("Music", null, true, typeof(AudioSource), typeof(AudioSource));
        AudioSource[] sources = music.GetComponents<AudioSource>();
        foreach (AudioSource source in sources) source.loop = true;
        Set(Set(Set(music.AddComponent<MusicManager>(), "_currentSource", sources[0]), "_transitionSource", sources[1]), "_transitionSpeed", 0.05f);
        Object.DontDestroyOnLoad(music);
        GameObject camera = Obj("Main Camera", null, true, typeof(Camera), typeof(AudioListener));
        Object.DontDestroyOnLoad(camera);
        // Startup is given the main menu as the scene to start with.
        Set(Add<Startup>("Startup"), "_startScene", MainMenu);
    }

    private static void BuildMainMenu()
    {
        // The name field starts before the menu, so that its reverter keeps white to fade a refusal's black flag back to.
        TMP_InputField name = Obj("NameInput", null, true, typeof(Image), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        Set(name.gameObject.AddComponent<ColorReverter>(), "_revertSpeed", 5f);
        MenuManager menu = Add<MenuManager>("Menu");
        TMP_InputField code = Add<TMP_InputField>("JoinCodeInput");
        // Hosting leads to the lobby scene, and the tutorial button leads to the tutorial scene.
        Set(Set(Set(Set(Set(menu, "_nameInput", name), "_joinCodeInput", code), "_errorOutput", Text("ErrorText", null)), "_hostedScene", Lobby), "_tutorialScene", Tutorial);
        name.onValueChanged.AddListener(menu.OnEnterName);
        // The join-code listeners ignore the typed value, which the menu reads from its own field.
        code.onValueChanged.AddListener(_ => menu.OnEnterJoinCode());
        code.onSubmit.AddListener(_ => menu.OnSubmitJoinCode());
        Button("Join", null, menu.OnSubmitJoinCode);
        Button("Host", null, menu.OnStartHosting);
        Button("Server", null, menu.OnStartServer);
        Button("Tutorial", null, menu.OnStartTutorial);
        Settings(null);
        Set(Add<MusicTrigger>("MenuMusic"), "_triggeredTrack", "Menu");
    }

    private static void Settings(Transform parent)
    {
        // The slider's range tops out at 5.
        Obj("MouseSensitivity", parent, true, typeof(MouseSensitivity)).GetComponent<Slider>().maxValue = 5f;
        Obj("MusicVolume", parent, true, typeof(MusicVolume));
    }

    /// <summary>
    /// This order is shared by the lobby entries 1 to 3 and by the practice characters and switch
    /// buttons.
    /// </summary>
    private static readonly string[] _fighters = { "Crystal", "Mystic", "Spark" };

    private static void BuildLobby()
    {
        GameObject root = Obj("Lobby", null, true, typeof(NetworkObject));
        LobbyManager lobby = root.AddComponent<LobbyManager>();
        // The entry type is a non-public nested type, so it is found and built through reflection.
        // Entry 0 is "Auto", with only a preview; entries 1 to 3 are the three fighters.
        Type entryType = typeof(LobbyManager).GetNestedType("LobbyCharacter", BindingFlags.NonPublic);
        Array entries = Array.CreateInstance(entryType, 4);
        for (int i = 0; i < 4; i++)
        {
            // Passing true allows a non-public constructor to be used.
            object entry = Activator.CreateInstance(entryType, true);
            string fighter = i == 0 ? "Auto" : _fighters[i - 1];
            GameObject preview = new(fighter + "Preview");
            Text("NameTag", preview.transform);
            Set(entry, "LobbyPrefab", Engine.MakePrefab(preview));
            // Only real fighters get a character prefab and a pick button, and that button has no
            // listener here.
            if (i > 0) Set(Set(entry, "CharacterPrefab", Fighter(fighter)), "SelectButton", Button("Pick" + fighter, null, null));
            entries.SetValue(entry, i);
        }
        Set(lobby, "_characters", entries);
        // There are three pedestals, Pedestal0 to Pedestal2.
        Set(lobby, "_pedestals", Enumerable.Range(0, 3).Select(i => Obj("Pedestal" + i).transform).ToArray());
        foreach (string team in new[] { "Black", "White" })
            Set(lobby, $"_{team.ToLower()}Slots", Enumerable.Range(1, 3).Select(i =>
            {
                // The slots are Black1 to Black3 and White1 to White3, all inactive at first, and
                // stored in _blackSlots and _whiteSlots.
                TeamSlot slot = Add<TeamSlot>(team + i, null, false);
                Set(slot, "NameText", Text("Name", slot.transform));
                Set(slot, "_selfDisplay", Text("You", slot.transform, "You").gameObject);
                Set(slot, "_teammateDisplay", Text("Teammate", slot.transform, "Teammate").gameObject);
                // The closure captures its own slot, so each kick button kicks only the player in
                // that slot.
                Set(slot, "_kickButton", Button("Kick" + team + i, slot.transform, () => lobby.KickPlayer(slot)).gameObject);
                return slot;
            }).ToArray());
        // The start button starts hidden.
        Set(lobby, "_startButton", Button("StartRound", null, lobby.EnterRound, false).gameObject);
        Button("Leave", null, lobby.LeaveLobby);
        TMP_Text hostWait = Text("HostWait", null, "Start when both teams are ready.", false);
        // Both wait texts start inactive.
        Set(lobby, "_hostWaitText", hostWait.gameObject);
        Button("StartPractice", hostWait.transform, lobby.EnterPractice); // only the server sees it
        Set(lobby, "_clientWaitText", Text("ClientWait", null, "Waiting for the host to start.", false).gameObject);
        // The dedicated-server panel starts inactive.
        GameObject settings = Obj("ServerSettings", null, false);
        Text("ServerNote", settings.transform, "Dedicated server");
        Set(lobby, "_serverSettings", settings);
        Set(Set(lobby, "_gameMap", GameMap), "_practiceMap", PracticeMap);
        Obj("JoinCode", null, true, typeof(TextMeshProUGUI), typeof(JoinCode));
        Set(Add<MusicTrigger>("LobbyMusic"), "_triggeredTrack", "Lobby");
    }

    /// <summary>A fighter prefab: network object, controller, the fighter class with its actions, limbs, meshes, camera target, label and marker (a dummy has no camera or label).</summary>
    public static GameObject Fighter(string fighter)
    {
        // Fighters are built once, and a later call returns the cached prefab.
        if (_prefabs.TryGetValue(fighter, out GameObject made)) return made;
        GameObject go = new(fighter, typeof(NetworkObject), typeof(CharacterController));
        // With the pivot at the feet, a center one unit up places the controller body above the
        // ground point.
        go.GetComponent<CharacterController>().center = Vector3.up; // the pivot at the feet
        // The controls type is looked up as the fighter name plus "Controls", so "Spark" gives
        // SparkControls and "Dummy" gives DummyControls.
        PlayerControls pc = (PlayerControls)go.AddComponent(typeof(PlayerControls).Assembly.GetType(fighter + "Controls"));
        // Each action fills a field named after it, such as _quickChromaAction, and all of them
        // share the actions in Actions.
        foreach (string action in new[] { "move", "sprint", "attack", "ability", "special", "quickChroma", "heavyChroma", "parryChroma" })
            Set(pc, $"_{action}Action", Action(action));
        // Eleven empty limb objects are children of the fighter, and the tinted mesh hangs from
        // the first.
        Transform[] limbs = Enumerable.Range(0, 11).Select(i => Obj("Limb" + i, go.transform).transform).ToArray();
        // An AnimLoader is added only when GetComponent finds none already on the object.
        Set(go.GetComponent<AnimLoader>() ?? go.AddComponent<AnimLoader>(), "_limbs", limbs);
        Set(pc, "_tintedMeshes", new[] { Add<MeshRenderer>("Mesh", limbs[0]) });
        Set(pc, "_chromaMats", Chromas(c => new Material { name = c }));
        if (pc is not DummyControls) // a dummy has no player's camera
        {
            CameraTarget target = go.AddComponent<CameraTarget>();
            Set(Set(Set(Set(target, "_deltaAction", Action("look")), "_dirAction", Action("direction")), "_sensitivity", 1f), "_dirSensitivity", 60f);
            Set(Set(Set(target, "_cameraDist", 6f), "_cameraOffset", 2f), "_vertMinMax", new Vector2(-60, 60));
            UISetup ui = Set(Set(go.AddComponent<UISetup>(), "BarBackground", new Sprite { name = fighter + "Bar" }), "MeterColor", TuffColors.ChromaColors[Chroma.None]);
            // Any fighter whose controls are CrystalControls or a subclass takes the Crystal
            // names. Every other non-dummy fighter needs its own entry in _abilities.
            string[] abilities = _abilities[pc is CrystalControls ? "Crystal" : fighter];
            // The array index is the chroma's enum value, so each _abilities array must follow the
            // order of the Chroma enum.
            Set(Set(ui, "AbilityIcons", Chromas(c => new Sprite { name = fighter + c })), "AbilityNames", Chromas(c => abilities[(int)Enum.Parse<Chroma>(c)]));
            Set(Set(ui, "AbilityInfo", Chromas(c => $"{abilities[(int)Enum.Parse<Chroma>(c)]}: {c} chroma")), "SprintMax", 4f);
            Obj("Label", go.transform, true, typeof(TextMeshPro), typeof(PlayerName), typeof(CameraAligner)); // nor a player's name
        }
        // Every fighter gets a team marker, dummies included.
        TeamMarker marker = Add<TeamMarker>("Marker", go.transform);
        Set(Set(Set(marker, "_markerRenderer", marker.gameObject.AddComponent<Image>()), "_screenDist", 1f), "_baseSize", 1f);
        if (pc is CrystalControls)
        {
            // The two foot crystals start inactive.
            Set(pc, "_footCrystals", new[] { Obj("FootCrystalLeft", go.transform, false), Obj("FootCrystalRight", go.transform, false) });
            Set(Set(Set(Set(pc, "_wall", Wall()), "_footHeight", 0.5f), "_wallRecharge", 5f), "_meterSpeed", 0.5f);
        }
        // For the Mystic, the Parry slot holds the shield and the other three hold bolts, "None"
        // included.
        if (pc is MysticControls)
            Set(Set(pc, "_projectiles", Chromas(c => c == "Parry" ? Shield() : Bolt(c))), "_meterSpeed", 0.5f);
        // The cache entry is set when the prefab is made and is returned directly.
        return _prefabs[fighter] = Engine.MakePrefab(go);
    }

    /// <summary>Ability names by chroma (None is the special), as the HUD shows them.</summary>
    private static readonly Dictionary<string, string[]> _abilities = new()
    {
        ["Crystal"] = new[] { "Crystal Wall", "Spike", "Claws", "Barrier" },
        ["Mystic"] = new[] { "Steam Pulse", "Bolts", "Blast", "Shield" },
        ["Spark"] = new[] { "Slide", "Sweep", "Slam", "Backflip" },
    };

    private static GameObject Shield()
    {
        GameObject go = new("Shield", typeof(NetworkObject), typeof(BoxCollider));
        go.GetComponent<BoxCollider>().size = new Vector3(2, 2, 0.5f);
        GameObject orb = new("Orb", typeof(NetworkObject));
        // The orb fires a Quick bolt, and the shield spawns the orb and plays a break effect when
        // it breaks.
        Set(Set(Set(orb.AddComponent<MysticOrb>(), "_hoverLevel", 0.05f), "_hoverReduction", 4f), "_projectile", Bolt("Quick"));
        Set(Set(go.AddComponent<MysticShield>(), "_frames", 4), "_fadeFrames", 1);
        Set(Set(go.GetComponent<MysticShield>(), "_orb", Engine.MakePrefab(orb)), "_broken", Effect("ShieldBreak"));
        return Engine.MakePrefab(go);
    }

    /// <summary>
    /// What the effect prefabs under Resources hold: a particle system that expires when done, sounds pitched at random
    /// or by health, and the weapons, gems and steam that a fighter wears until they are dispelled, by layer.
    /// </summary>
    private static void ImportEffect(string path, GameObject go)
    {
        // Every imported effect gets a particle system, and paths ending in "Team" stop there.
        go.AddComponent<ParticleSystem>();
        if (path.EndsWith("Team")) return;
        // The layer comes from the object's name; 0 means an ordinary effect that is not worn.
        int layer = go.name switch
        {
            "ScoopGem" or "LeftSteam" or "RightSteam" or "BigSteam" or "Canister1" or "Canister2" or "Canister3" => 1,
            "Spike" or "ClawRight" => 2, "ClawLeft" => 3, "BarrierLeft" or "BarrierRight" => 4, _ => 0,
        };
        // Only layer-0 effects expire on their own; worn ones carry their layer on a Dispellable
        // instead.
        go.AddComponent<ParticleExpiration>().enabled = layer == 0;
        if (layer > 0) Set(go.AddComponent<Dispellable>(), "_layer", layer);
        // These five sounds get two clips each. Damage is pitched by health, and the others at
        // random, within 0.8 to 1.2.
        if (go.name is "Footstep" or "Quick" or "Heavy" or "Parry" or "Damage")
        {
            Set(go.AddComponent<SoundSet>(), "_set", new[] { new AudioClip { name = go.name + "1" }, new AudioClip { name = go.name + "2" } });
            Set(go.name == "Damage" ? go.AddComponent<HealthPitcher>() : go.AddComponent<RandomPitcher>(), "_pitchMinMax", new Vector2(0.8f, 1.2f));
        }
        if (go.name == "Footstep") go.AddComponent<PositionLock>(); // the print stays where the foot fell
        if (go.name == "Death") Set(go.AddComponent<SpawnOffset>(), "_offset", Vector3.up);
        // Quick gets a 1-frame wind-up, Heavy 3 and WallCharge 4; only WallCharge is aligned to
        // the center.
        int frames = go.name switch { "Quick" => 1, "Heavy" => 3, "WallCharge" => 4, _ => 0 }; // the wind-ups they show
        if (frames > 0) Set(Set(go.AddComponent<LifetimeAligner>(), "_frames", frames), "_toCenter", go.name == "WallCharge");
    }

    private static GameObject Wall()
    {
        GameObject go = new("CrystalWall", typeof(NetworkObject), typeof(BoxCollider));
        go.GetComponent<BoxCollider>().size = new Vector3(4, 3, 1);
        CrystalWall wall = go.AddComponent<CrystalWall>();
        // The wall has 3 health, with a height for each of its three stages.
        Set(Set(Set(Set(wall, "_health", 3), "_heights", new[] { 1f, 2f, 3f }), "_damaged", Effect("WallDamaged")), "_break", Effect("WallBreak"));
        return Engine.MakePrefab(go);
    }

    private static GameObject Bolt(string chroma)
    {
        GameObject go = new("Bolt" + chroma, typeof(NetworkObject), typeof(SphereCollider), typeof(MeshRenderer), typeof(AudioSource), typeof(ParticleSystem));
        Chroma c = Enum.Parse<Chroma>(chroma);
        (go.GetComponent<SphereCollider>().isTrigger, go.GetComponent<SphereCollider>().radius) = (true, 0.3f);
        // Only Heavy becomes a MysticBlast, which reflects Parry and deals 3 damage instead of 1.
        MysticBolt bolt = c == Chroma.Heavy ? go.AddComponent<MysticBlast>() : go.AddComponent<MysticBolt>();
        if (c == Chroma.Heavy) Set(bolt, "_reflecting", Chroma.Parry);
        Set(Set(Set(Set(bolt, "_radius", 0.3f), "_speed", 0.4f), "_damage", c == Chroma.Heavy ? 3 : 1), "_chroma", c);
        Set(Set(Set(Set(bolt, "_stagger", 2), "_lifetime", 2f), "_fadeEffect", Effect("BoltFade")), "_fadeTime", 0.2f);
        return Engine.MakePrefab(go);
    }

    /// <summary>
    /// Effects built here do not pass through ImportEffect, and each call makes a new prefab.
    /// </summary>
    private static GameObject Effect(string name) => Engine.MakePrefab(new GameObject(name, typeof(ParticleSystem), typeof(ParticleExpiration)));

    /// <summary>The player prefab for a late joiner: a flying camera rig.</summary>
    private static GameObject Spectator()
    {
        GameObject go = new("Spectator", typeof(NetworkObject));
        CameraTarget target = go.AddComponent<CameraTarget>();
        // The spectator can look up and down to 80 degrees, where fighters stop at 60.
        Set(Set(Set(Set(target, "_deltaAction", Action("look")), "_dirAction", Action("direction")), "_sensitivity", 1f), "_vertMinMax", new Vector2(-80, 80));
        SpectatorMovement movement = go.AddComponent<SpectatorMovement>();
        Set(Set(Set(Set(movement, "_flyAction", Action("fly")), "_speedAction", Action("speed")), "_nextPlayerAction", Action("next")), "_previousPlayerAction", Action("previous"));
        Set(Set(Set(Set(movement, "_normalSpeed", 5f), "_speedUpMult", 2f), "_viewCamDist", 6f), "_viewCamOffset", 2f);
        return Engine.MakePrefab(go);
    }

    /// <summary>
    /// The same helper makes solid floors and walls, obstacles and trigger zones; callers set
    /// isTrigger where needed.
    /// </summary>
    private static GameObject Floor(string name, Vector3 position, Vector3 size)
    {
        GameObject go = Obj(name);
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    private static void BuildGameMap()
    {
        // The floor is centered at -0.5 with height 1, so its top is at y = 0.
        Floor("Floor", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100));
        // The walls stand at ±50 on the edges of the 100-unit floor, 6 high and centered at 3, so
        // they span y = 0 to 6.
        foreach ((string name, Vector3 at, Vector3 size) in new[] { ("WallNorth", new Vector3(0, 3, 50), new Vector3(100, 6, 1)), ("WallSouth", new Vector3(0, 3, -50), new Vector3(100, 6, 1)),
            ("WallEast", new Vector3(50, 3, 0), new Vector3(1, 6, 100)), ("WallWest", new Vector3(-50, 3, 0), new Vector3(1, 6, 100)) })
            Floor(name, at, size);
        // The death plane lies 20 units below the floor.
        Add<DeathPlane>("DeathPlane").transform.position = Vector3.down * 20f;
        GameObject round = Obj("Round", null, true, typeof(NetworkObject));
        RoundManager manager = round.AddComponent<RoundManager>();
        Transform blackBase = Obj("BlackBase").transform, whiteBase = Obj("WhiteBase").transform;
        // The bases are at x = ±20 and the pillars further out at x = ±30, black on the negative
        // side.
        blackBase.position = new Vector3(-20, 0, 0);
        whiteBase.position = new Vector3(20, 0, 0);
        Set(Set(Set(Set(manager, "_blackBase", blackBase), "_whiteBase", whiteBase), "_victoryCountdown", 5f), "_lobbyScene", Lobby);
        Set(Set(manager, "_blackPillar", Pillar("BlackPillar", true, new Vector3(-30, 0, 0))), "_whitePillar", Pillar("WhitePillar", false, new Vector3(30, 0, 0)));
        GameObject victory = Obj("Victory");
        Set(Set(victory.AddComponent<VictoryDisplay>(), "_winDisplay", Text("WinText", victory.transform)), "_teamDisplay", Text("TeamText", victory.transform));
        Set(Set(victory.GetComponent<VictoryDisplay>(), "_whiteOutline", new Material { name = "WhiteOutline" }), "_blackOutline", new Material { name = "BlackOutline" });
        HudAndPause();
        Obstacle<SingleObstacle>("QuickObstacle", Chroma.Quick, new Vector3(0, 1, 15));
        Retaliating(new Vector3(0, 1, -15));
        RailCart();
        Set(Add<MusicTrigger>("RoundMusic"), "_triggeredTrack", "Round");
    }

    /// <summary>The combat HUD and the pause menu that the menu key swaps with it: leave button, settings panel and a tip.</summary>
    private static void HudAndPause()
    {
        // The pause display starts inactive and the combat display active.
        GameObject combat = Obj("CombatDisplay"), pauseMenu = Obj("PauseDisplay", null, false);
        Hud(combat.transform);
        PauseMenu pause = Add<PauseMenu>("Pause");
        Set(Set(Set(pause, "_menuAction", Action("menu")), "_combatDisplay", combat), "_menuDisplay", pauseMenu);
        Button("LeaveRound", pauseMenu.transform, pause.LeaveLobby);
        // The settings panel starts hidden, and the toggle button shows or hides it.
        ButtonActivatable settings = Add<ButtonActivatable>("SettingsPanel", pauseMenu.transform, false);
        Button("SettingsToggle", pauseMenu.transform, settings.ButtonToggle);
        Settings(settings.transform);
        TMP_Text tip = Text("Tip", pauseMenu.transform);
        Set(Set(tip.gameObject.AddComponent<RandomText>(), "_prefix", "Tip: "), "_texts", new[] { "Heavy breaks parry.", "Parry counters quick.", "Quick staggers heavy." });
    }

    /// <summary>An obstacle that parry breaks and that hits back at a quick hit.</summary>
    private static void Retaliating(Vector3 position) =>
        Set(Set(Set(Obstacle<RetaliatingObstacle>("ParryObstacle", Chroma.Parry, position), "_incorrect", Chroma.Quick), "_retaliate", Effect("Retaliate")), "_attackSize", new Vector3(4, 3, 4));

    private static T Obstacle<T>(string name, Chroma vulnerable, Vector3 position) where T : SingleObstacle
    {
        // An obstacle is a solid 2-unit cube with a network object.
        GameObject go = Floor(name, position, new Vector3(2, 2, 2));
        go.AddComponent<NetworkObject>();
        return Set(Set(go.AddComponent<T>(), "_vulnerable", vulnerable), "_break", Effect(name + "Break"));
    }

    /// <summary>The rail cart: a riders' trigger, a lever and a handbar that take hits, and a bumper at each end.</summary>
    private static void RailCart()
    {
        GameObject cart = Obj("Cart", null, true, typeof(NetworkObject), typeof(AudioSource));
        BoxCollider riders = cart.AddComponent<BoxCollider>();
        (riders.isTrigger, riders.size) = (true, new Vector3(4, 3, 2));
        TrainMovement train = cart.AddComponent<TrainMovement>();
        // These tuning values go to the cart's movement.
        Set(Set(Set(Set(train, "_trackLength", 15f), "_trackMagnitude", 5f), "_facedPrediction", 1f), "_friction", 1.02f);
        Set(Set(Set(Set(train, "_brakeFriction", 2f), "_personFriction", 1.2f), "_bounceReduction", 2f), "_propulsionScale", 0.1f);
        Set(Set(train, "_handbarPump", 10f), "_rumbleScale", 2f);
        // The lever takes Quick hits at x = -1 and the handbar takes Heavy hits at x = 1. Their
        // transforms fill _leverTransform and _handbarTransform.
        foreach ((string name, Chroma received, bool lever) in new[] { ("Lever", Chroma.Quick, true), ("Handbar", Chroma.Heavy, false) })
        {
            GameObject part = Floor(name, new Vector3(lever ? -1 : 1, 1, 0), Vector3.one);
            part.transform.SetParent(cart.transform, false);
            part.GetComponent<BoxCollider>().isTrigger = true;
            // The field names must match the component's spelling exactly, or Set throws.
            Set(Set(part.AddComponent<TrainReciever>(), "_recieved", received), "_isLever", lever);
            Set(train, $"_{name.ToLower()}Transform", part.transform);
        }
        foreach ((string name, float x) in new[] { ("FrontBumper", 2.5f), ("BackBumper", -2.5f) })
        {
            TrainBumper bumper = Obj(name, cart.transform, true, typeof(ParticleSystem)).AddComponent<TrainBumper>();
            // The front bumper sits at x = 2.5 and the back one at x = -2.5; _onBack is true only
            // for the back bumper.
            bumper.transform.localPosition = new Vector3(x, 1, 0);
            BoxCollider box = bumper.gameObject.AddComponent<BoxCollider>();
            (box.isTrigger, box.size) = (true, new Vector3(1, 2, 3)); // its attack box
            // The attack size is copied from the trigger box, so both stay the same size.
            Set(Set(Set(bumper, "_counter", Chroma.Parry), "_attackSize", box.size), "_onBack", x < 0);
            Set(Set(Set(bumper, "_perDamage", 0.2f), "_perStagger", 0.1f), "_objectDamageMult", 2);
        }
    }

    /// <summary>The combat HUD that each fighter's UISetup fills: health bar, ability panel and text, sprint bar, chroma displays.</summary>
    private static void Hud(Transform parent)
    {
        GameGUI gui = Add<GameGUI>("HUD", parent);
        Transform hud = gui.transform;
        // The health background starts inactive. Inside it, the meter is 8 wide and the retraction
        // 0 wide, both 16 high.
        RectTransform background = Rect("HealthBackground", hud, 4, 20, false);
        HealthBar health = Add<HealthBar>("HealthBar", hud);
        Set(Set(Set(health, "_healthBackground", background), "_healthBar", Rect("HealthMeter", background, 8, 16)), "_healthRetraction", Rect("HealthRetraction", background, 0, 16));
        Set(health, "_healthRectractSpeed", 2f);
        AbilityStates states = Add<AbilityStates>("AbilityStates", hud);
        // The ability area and the sprint area start inactive.
        GameObject area = Obj("AbilityArea", hud, false);
        Set(Set(Set(states, "_stateArea", area), "_abilityIcons", Rect("AbilityIcon", area.transform, 32, 32).GetComponent<Image>()), "_specialIcon", Rect("SpecialIcon", area.transform, 32, 32).GetComponent<Image>());
        Set(Set(Set(states, "_iconSet", Chromas(c => new Sprite { name = c })), "_abilityRecharge", Rect("AbilityRecharge", area.transform, 8, 100)), "_specialRecharge", Rect("SpecialRecharge", area.transform, 8, 100));
        AbilityText text = Add<AbilityText>("AbilityText", hud);
        Set(Set(text, "_coloredImage", Rect("AbilityPanel", text.transform, 200, 100).GetComponent<Image>()), "_abilityImages", Chromas(c => Rect(c + "Image", text.transform, 32, 32).GetComponent<Image>()));
        Set(Set(text, "_abilityNames", Chromas(c => Text(c + "Name", text.transform))), "_abilityInfo", Chromas(c => Text(c + "Info", text.transform)));
        SprintState sprint = Add<SprintState>("SprintState", hud);
        GameObject sprintArea = Obj("SprintArea", hud, false);
        Set(Set(sprint, "_stateArea", sprintArea), "_sprintCharge", Rect("SprintCharge", sprintArea.transform, 8, 100));
        // The HUD's references are set only after every part has been built.
        Set(Set(Set(Set(gui, "HealthBar", health), "AbilityStates", states), "AbilityText", text), "SprintState", sprint);
        // The four "Selected" objects start inactive, one per chroma.
        Set(Add<ChromaAlternator>("ChromaDisplay", hud), "_alternates", Chromas(c => Obj(c + "Selected", hud, false)));
        Set(Set(Set(Add<ChromaToggler>("ParryHint", hud), "_correctChroma", Chroma.Parry), "_whenCorrect", Text("ParryReady", hud, "Parry ready").gameObject), "_whenIncorrect", Text("ParryNotReady", hud, "Select parry").gameObject);
    }

    private static RectTransform Rect(string name, Transform parent, float width, float height, bool active = true)
    {
        GameObject go = new(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        return (RectTransform)go.transform;
    }

    private static CapturePillar Pillar(string name, bool black, Vector3 position)
    {
        GameObject go = Obj(name, null, true, typeof(NetworkObject));
        go.transform.position = position;
        CapturePillar pillar = go.AddComponent<CapturePillar>();
        // Each pillar holds three cubes, and _forBlack marks the black team's pillar.
        Set(Set(Set(Set(pillar, "_cubeCount", 3), "_cubeSize", 1f), "_cubeGravity", 0.05f), "_forBlack", black);
        // The None slot is null, so a pillar holds only Quick, Heavy and Parry cubes.
        Set(pillar, "_cubes", Chromas(c => c == "None" ? null : Cube(c)));
        return pillar;
    }

    private static GameObject Cube(string chroma)
    {
        // Cubes are cached under the same key as the object's name, such as "QuickCube".
        if (_prefabs.TryGetValue(chroma + "Cube", out GameObject made)) return made;
        GameObject go = new(chroma + "Cube", typeof(NetworkObject), typeof(BoxCollider));
        // The component type is the chroma plus "CapCube", such as ParryCapCube.
        Type type = typeof(CaptureCube).Assembly.GetType(chroma + "CapCube");
        Component cube = go.AddComponent(type);
        Set(Set(cube, "_destroyParticles", Effect(chroma + "CubeBreak")), "_attackSize", new Vector3(4, 2, 4));
        // A Parry cube gets counter particles; the other cubes pulse every 100 frames, starting
        // after 50.
        if (chroma == "Parry") Set(cube, "_counterParticles", Effect("CubeCounter"));
        else Set(Set(Set(cube, "_pulseParticles", Effect(chroma + "CubePulse")), "_pulseFrames", 100), "_startFrames", 50);
        return _prefabs[go.name] = Engine.MakePrefab(go);
    }

    private static void BuildPractice()
    {
        Floor("Floor", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100));
        Add<DeathPlane>("DeathPlane").transform.position = Vector3.down * 20f;
        // The dummies come first, so that their Start has run when the practice manager moves them.
        // They face east like the spawn, so their drift band (60 to 120) does not cross north.
        foreach ((string name, Chroma mode, Chroma destroy, float x) in new[] { ("QuickDummy", Chroma.Quick, Chroma.Heavy, -5f), ("HeavyDummy", Chroma.Heavy, Chroma.Parry, 5f) })
        {
            // Both dummies come from the "Dummy" prefab, placed at x = -5 and x = 5 with z = 10,
            // and turned 90 degrees about y to face east.
            DummyControls controls = Object.Instantiate(Fighter("Dummy"), new Vector3(x, 0, 10), Quaternion.Euler(0, 90, 0)).GetComponent<DummyControls>();
            controls.name = name;
            // The quick dummy is destroyed outright by Heavy and the heavy dummy by Parry; both
            // rest at most 10 frames and drift at most 30.
            Set(Set(Set(Set(controls, "_mode", mode), "_instantDestroy", destroy), "_maxRestFrames", 10), "_maxDrift", 30f);
        }
        GameObject root = Obj("Practice", null, true, typeof(NetworkObject));
        PracticeManager practice = root.AddComponent<PracticeManager>();
        Transform spawn = Obj("Spawn").transform;
        spawn.rotation = Quaternion.Euler(0, 90, 0);
        Set(Set(practice, "_spawn", spawn), "_lobbyScene", Lobby);
        // The characters and the switch buttons follow _fighters' order, so index i of each means
        // the same fighter. The switch buttons have no listener here.
        Set(practice, "_characters", _fighters.Select(Fighter).ToArray());
        Set(practice, "_switchButtons", _fighters.Select(f => Button("Switch" + f, null, null)).ToArray());
        // The return button starts hidden.
        Set(practice, "_returnButton", Button("Return", null, practice.ReturnToLobby, false).gameObject);
        GameObject respawner = Obj("PillarRespawner", null, true, typeof(NetworkObject));
        // The respawner stands at z = 20 and waits 3 before bringing back a pillar made from the
        // practice pillar's prefab.
        respawner.transform.position = new Vector3(0, 0, 20);
        CapturePillar pillar = Pillar("PracticePillar", false, Vector3.zero);
        Set(Set(respawner.AddComponent<PillarRespawner>(), "_prefab", Engine.MakePrefab(pillar.gameObject)), "_delay", 3f);
        HudAndPause();
    }

    private static void BuildTutorial()
    {
        // The tutorial floor is 200 units across, twice the size of the other maps.
        Floor("Floor", new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200));
        Add<DeathPlane>("DeathPlane").transform.position = Vector3.down * 20f;
        GameObject egg = Obj("PlayerEgg", null, true, typeof(NetworkObject));
        // The egg spawns the "Demo" fighter.
        Set(egg.AddComponent<PlayerEgg>(), "_playerSpawned", Fighter("Demo"));
        float z = 10f;
        // The unlock zones sit at z = 10, 20, 30 and 40 for Quick, Heavy, Parry and Void. The Void
        // zone also unlocks health, abilities and the special.
        foreach (Chroma chroma in new[] { Chroma.Quick, Chroma.Heavy, Chroma.Parry, Chroma.Void })
        {
            GameObject zone = Floor("Unlock" + chroma, new Vector3(0, 1, z), new Vector3(4, 2, 4));
            zone.GetComponent<BoxCollider>().isTrigger = true;
            DemoUnlocker unlocker = zone.AddComponent<DemoUnlocker>();
            Set(unlocker, "_unlocking", chroma);
            if (chroma == Chroma.Void) Set(Set(Set(unlocker, "_unlockHealth", true), "_unlockAbilities", true), "_unlockSpecial", true);
            z += 10f;
        }
        GameObject info = Floor("InfoArea", new Vector3(10, 1, 0), new Vector3(4, 2, 4));
        info.GetComponent<BoxCollider>().isTrigger = true;
        // The info text starts inactive.
        Set(info.AddComponent<InfoArea>(), "_infoObject", Text("InfoText", null, "Press the chroma keys to pick a chroma.", false).gameObject);
        GameObject sparks = Floor("ParticleActivator", new Vector3(-10, 1, 0), new Vector3(4, 2, 4));
        sparks.GetComponent<BoxCollider>().isTrigger = true;
        ParticleSystem fireworks = Add<ParticleSystem>("Fireworks", sparks.transform);
        // The fireworks do not play on awake, so only the activator zone starts them.
        fireworks.main.playOnAwake = false;
        Set(sparks.AddComponent<ParticleActivator>(), "_particleSystems", new[] { fireworks });
        Retaliating(new Vector3(-4, 1, 4)); // beside the path to the first zone
        HudAndPause();
    }
}

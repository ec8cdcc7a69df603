/*
 * Stand-in for the game, with only the types and members the plug-in names. Each method the plug-in
 * gates tests for Halloween in one plain line; types the plug-in only lists are empty. GameScene is
 * the game's start, shared by the example and the tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class SemiFunc
{
    public static bool GameEventIsHalloween() =>
        GameManager.instance && GameManager.instance.currentGameEvent == GameManager.GameEvents.Halloween;
}

public class GameManager : MonoBehaviour
{
    public enum GameEvents { Default, Halloween }

    public static GameManager instance;

    public GameEvents currentGameEvent { get; private set; }

    public void GameEventSet(GameEvents gameEvent) => currentGameEvent = gameEvent;

    private void Awake()
    {
        instance = this;
        CheckForSeasonalEvent();
    }

    private void CheckForSeasonalEvent() => GameEventSet(DateTime.Now.Month == 10 ? GameEvents.Halloween : GameEvents.Default);
}

public class Sound
{
    public AudioClip[] Sounds;
    public float Pitch = 1, PitchRandom, Volume = 1;
}

public class MenuLogoHalloweenOverlay : MonoBehaviour
{
    private void Awake()
    {
        if (SemiFunc.GameEventIsHalloween()) new GameObject("Halloween Overlay").transform.parent = transform;
    }
}

public class TruckHalloweenRain : MonoBehaviour
{
    private void Awake() => gameObject.SetActive(SemiFunc.GameEventIsHalloween());
}

public class TruckHalloweenLighting : MonoBehaviour
{
    private void Awake() => gameObject.SetActive(SemiFunc.GameEventIsHalloween());
}

public class ExtractionPoint : MonoBehaviour
{
    public bool halloween;

    private void Start() => halloween = SemiFunc.GameEventIsHalloween();
}

public class ValuableObject : MonoBehaviour
{
    public bool halloween;

    private void Awake() => halloween = SemiFunc.GameEventIsHalloween();
}

public class ExtractionHalloweenTower : MonoBehaviour
{
    private void Awake() => gameObject.SetActive(SemiFunc.GameEventIsHalloween());
}

public class ExtractionHalloweenBeams : MonoBehaviour { }

public class ExtractionHalloweenContact : MonoBehaviour { }

public class ExtractionHalloweenPillars : MonoBehaviour { }

public class ExtractionHalloweenAudio : MonoBehaviour { }

public class PhysGrabObject : MonoBehaviour { }

public class EnemyParent : MonoBehaviour { }

public class EnemyUpscreamAnim : MonoBehaviour { }

public class EnemyFloater : MonoBehaviour
{
    public bool halloween;

    private void Awake() => HalloweenAwake();

    private void HalloweenAwake() => halloween = SemiFunc.GameEventIsHalloween();
}

public class EnemyFloaterHalloweenState : MonoBehaviour
{
    public bool halloween, spawnHalloween;

    private void Awake()
    {
        halloween = SemiFunc.GameEventIsHalloween();
        SpawnData();
    }

    private void SpawnData() => spawnHalloween = SemiFunc.GameEventIsHalloween();
}

public class EnemyHealth : MonoBehaviour
{
    public int health = 100;
    private int healthCurrent;

    private void Awake() => healthCurrent = health;
}

public class EnemyHeadController : MonoBehaviour
{
    public Sound chompSound;
}

public class EnemyHeadAnimationSystem : MonoBehaviour
{
    public Sound hissSound;
}

public class EnemyHeadHalloween : MonoBehaviour
{
    public MeshRenderer[] faceRenderers;
    public Renderer[] eyeRenderers;
    public AudioSource idleVoice;
    public EnemyHeadController controller;
    public EnemyHeadAnimationSystem animationSystem;

    private void Awake()
    {
        if (!SemiFunc.GameEventIsHalloween()) return;
        foreach (var renderer in faceRenderers.Concat(eyeRenderers)) renderer.sharedMaterials = new[] { new Material("Pumpkin") };
        idleVoice.pitch *= 0.75f;
        controller.chompSound.Sounds = new[] { new AudioClip("Halloween Chomp") };
    }
}

public class EnemyShadowHalloween : MonoBehaviour
{
    public Transform meshParent;

    private void Awake()
    {
        if (!SemiFunc.GameEventIsHalloween()) return;
        foreach (var renderer in meshParent.GetComponentsInChildren<Renderer>(true))
            renderer.sharedMaterials = new[] { new Material("Ghost Sheet") };
    }
}

public class EnemyGnomeVoice : MonoBehaviour
{
    public void LoopSetup(Sound sound)
    {
        if (SemiFunc.GameEventIsHalloween()) sound.Sounds = new[] { new AudioClip("Halloween Gnome Fly") };
    }
}

public class EnemyGnomeStunFly : MonoBehaviour
{
    public EnemyGnomeVoice halloweenVoice;
    public Sound sound;

    private void Start() => halloweenVoice.LoopSetup(sound);
}

public class EnemyValuable : MonoBehaviour
{
    public MeshRenderer halloweenPumpkin, outerMeshRenderer;

    private void Awake() => HalloweenVisualsSetup();

    private void HalloweenVisualsSetup()
    {
        if (!SemiFunc.GameEventIsHalloween()) return;
        halloweenPumpkin.gameObject.SetActive(true);
        outerMeshRenderer.enabled = false;
        outerMeshRenderer = halloweenPumpkin;
    }
}

public class PumpkinDeathVisual : MonoBehaviour { }

public class PumpkinCandleLight : MonoBehaviour { }

public class Level : Object
{
    public AudioClip music;
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public Level Level;

    private void Awake() => Instance = this;
}

public class ConstantMusic : MonoBehaviour
{
    public static ConstantMusic instance;
    public AudioClip halloweenMusic;
    private AudioClip clip;
    private bool setup;

    private void Awake() => instance = this;

    private void Start() => Setup();

    public void Setup()
    {
        clip = SemiFunc.GameEventIsHalloween() ? halloweenMusic : LevelGenerator.Instance.Level.music;
        setup = true;
    }
}

public class GameEventObjectSwap : MonoBehaviour
{
    public class EventSwap
    {
        public GameManager.GameEvents gameEvent;
        public bool hasObjectsToActivate;
        public GameObject[] objectsToActivate;
        public bool hasObjectsToDeactivate;
        public GameObject[] objectsToDeactivate;
    }

    public List<EventSwap> eventSwaps = new();

    private void Awake()
    {
        foreach (var eventSwap in eventSwaps)
        {
            if (eventSwap.gameEvent != GameManager.instance.currentGameEvent) continue;
            if (eventSwap.hasObjectsToActivate)
                foreach (var target in eventSwap.objectsToActivate) target.SetActive(true);
            if (eventSwap.hasObjectsToDeactivate)
                foreach (var target in eventSwap.objectsToDeactivate) target.SetActive(false);
        }
    }
}

/// <summary>
/// The game's start: the game manager, which runs the seasonal check, then the menu, the truck and a
/// level holding one of each object the plug-in touches. Each is built inactive, given its fields,
/// then activated, so its Awake sees them.
/// </summary>
public class GameScene
{
    public readonly MenuLogoHalloweenOverlay overlay;
    public readonly TruckHalloweenRain rain;
    public readonly TruckHalloweenLighting lighting;
    public readonly ExtractionPoint extractionPoint;
    public readonly ExtractionHalloweenTower tower;
    public readonly ValuableObject valuable;
    public readonly EnemyHeadHalloween head;
    public readonly EnemyHealth health;
    public readonly EnemyShadowHalloween shadow;
    public readonly EnemyGnomeStunFly gnome;
    public readonly EnemyFloater floater;
    public readonly EnemyFloaterHalloweenState floaterState;
    public readonly EnemyValuable orb;
    public readonly ConstantMusic music;
    public readonly GameEventObjectSwap props, monsterProps;

    public GameScene()
    {
        new GameObject("Game Manager").AddComponent<GameManager>();
        var menu = Child("Menu", null);
        var truck = Child("Truck", null);
        var level = Child("Level", null);
        foreach (var root in new[] { menu, truck, level }) root.SetActive(false);

        overlay = menu.AddComponent<MenuLogoHalloweenOverlay>();
        rain = Child("Rain", truck).AddComponent<TruckHalloweenRain>();
        lighting = Child("Lighting", truck).AddComponent<TruckHalloweenLighting>();

        Child("Level Generator", level).AddComponent<LevelGenerator>().Level = new Level { music = new AudioClip("Level Music") };
        music = Child("Music", level).AddComponent<ConstantMusic>();
        music.halloweenMusic = new AudioClip("Halloween Music");

        var extraction = Child("Extraction Point", level);
        extractionPoint = extraction.AddComponent<ExtractionPoint>();
        extraction.AddComponent<ExtractionHalloweenBeams>();
        extraction.AddComponent<ExtractionHalloweenContact>();
        extraction.AddComponent<ExtractionHalloweenPillars>();
        extraction.AddComponent<ExtractionHalloweenAudio>();
        tower = Child("Moon Tower", extraction).AddComponent<ExtractionHalloweenTower>();
        props = Swap("Props", extraction);
        var valuableObject = Child("Valuable", level);
        valuable = valuableObject.AddComponent<ValuableObject>();
        valuableObject.AddComponent<PhysGrabObject>();

        var headEnemy = Enemy("Head", level);
        health = headEnemy.AddComponent<EnemyHealth>();
        head = headEnemy.AddComponent<EnemyHeadHalloween>();
        head.faceRenderers = new[] { Mesh("Face", "Head Skin", headEnemy) };
        head.eyeRenderers = new Renderer[] { Mesh("Eyes", "Head Eyes", headEnemy) };
        head.idleVoice = headEnemy.AddComponent<AudioSource>();
        head.controller = headEnemy.AddComponent<EnemyHeadController>();
        head.controller.chompSound = new Sound { Sounds = new[] { new AudioClip("Chomp") } };
        head.animationSystem = headEnemy.AddComponent<EnemyHeadAnimationSystem>();
        head.animationSystem.hissSound = new Sound { Sounds = new[] { new AudioClip("Hiss") } };
        monsterProps = Swap("Monster Props", headEnemy);

        var shadowEnemy = Enemy("Shadow", level);
        shadow = shadowEnemy.AddComponent<EnemyShadowHalloween>();
        shadow.meshParent = Mesh("Body", "Shadow", shadowEnemy).transform;

        var gnomeEnemy = Enemy("Gnome", level);
        gnome = gnomeEnemy.AddComponent<EnemyGnomeStunFly>();
        gnome.halloweenVoice = gnomeEnemy.AddComponent<EnemyGnomeVoice>();
        gnome.sound = new Sound { Sounds = new[] { new AudioClip("Gnome Fly") } };

        var floaterEnemy = Enemy("Floater", level);
        floater = floaterEnemy.AddComponent<EnemyFloater>();
        floaterState = floaterEnemy.AddComponent<EnemyFloaterHalloweenState>();
        Enemy("Upscream", level).AddComponent<EnemyUpscreamAnim>();

        var orbObject = Child("Orb", level);
        orb = orbObject.AddComponent<EnemyValuable>();
        orb.outerMeshRenderer = Mesh("Orb Mesh", "Orb", orbObject);
        orb.halloweenPumpkin = Mesh("Pumpkin", "Pumpkin", orbObject);
        orb.halloweenPumpkin.gameObject.SetActive(false);
        orb.halloweenPumpkin.gameObject.AddComponent<PumpkinDeathVisual>();
        orb.halloweenPumpkin.gameObject.AddComponent<PumpkinCandleLight>();

        foreach (var root in new[] { menu, truck, level }) root.SetActive(true);
    }

    private static GameObject Child(string name, GameObject parent)
    {
        var child = new GameObject(name);
        child.transform.parent = parent?.transform;
        return child;
    }

    private static GameObject Enemy(string name, GameObject level)
    {
        var enemy = Child(name, level);
        enemy.AddComponent<EnemyParent>();
        return enemy;
    }

    private static MeshRenderer Mesh(string name, string material, GameObject parent)
    {
        var renderer = Child(name, parent).AddComponent<MeshRenderer>();
        renderer.sharedMaterials = new[] { new Material(material) };
        return renderer;
    }

    /// <summary>Pumpkins shown and crates hidden in Halloween.</summary>
    private static GameEventObjectSwap Swap(string name, GameObject parent)
    {
        var swap = Child(name, parent).AddComponent<GameEventObjectSwap>();
        var pumpkins = Child("Pumpkins", swap.gameObject);
        pumpkins.SetActive(false);
        swap.eventSwaps.Add(new GameEventObjectSwap.EventSwap
        {
            gameEvent = GameManager.GameEvents.Halloween,
            hasObjectsToActivate = true,
            objectsToActivate = new[] { pumpkins },
            hasObjectsToDeactivate = true,
            objectsToDeactivate = new[] { Child("Crates", swap.gameObject) }
        });
        return swap;
    }
}

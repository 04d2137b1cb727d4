// The start: the host's part of what Unity would do, and no more. It builds the scenes "menu" and
// "a" in code, with what the inspector would wire, loads "menu", then plays typed commands, one a
// line: press KEY, release KEY, click NAME (a UI button), wait N (frames). After each it prints a
// line read off the live scene.
using System;
using Object = UnityEngine.Object;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds the two scenes, wires the fields the scripts read, and turns text commands into key
/// events, clicks and frames on Engine.
/// </summary>
public static class Program {
    // What the .anim files would hold: each clip that has events, with each event's time in seconds.
    const string HeroClips = "attack2 checkDameAttack@0.2 CallOnAttack@0.4|attack3 checkDameAttack@0.2 CallOnAttack@0.4"
        + "|attack4 checkDameAttack@0.2 CallOnAttack@0.4|jumpAttack checkDameAttack@0.2 CallOnAttack@0.4"
        + "|skill CheckDameSkill@0.5 OutSkill@1|hit OutHit@0.3";
    const string EnemyClips = "attack1 checkAttack@0.5 OutAttack@1|attack2 checkAttack@0.5 OutAttack@1|hit OutHit@0.3|die des@0.5";

    /// <summary>
    /// Reads until input ends or Application.Quit sets Engine.quit, and prints each command's
    /// status line.
    /// </summary>
    public static void Main() {
        Boot();
        string line;
        while (!Engine.quit && (line = Console.ReadLine()) != null) Console.WriteLine(Command(line));
    }

    public static void Boot() {
        LayerMask.names[8] = "enemy";
        LayerMask.names[9] = "player";
        LayerMask.names[10] = "nothing";
        Engine.scenes["menu"] = Menu;
        Engine.scenes["a"] = A;
        // LoadLevel only queues the scene, so the menu is built at the end of the first frame and
        // its scripts start on the second; that is why two frames pass before the first status.
        Application.LoadLevel("menu");
        Console.WriteLine(Command("wait 2"));
    }

    /// <summary>
    /// Words are split on single spaces. An unknown key name, or a non-number after wait, makes
    /// Enum.Parse or int.Parse throw. An unrecognised command returns the help text without running
    /// a frame.
    /// </summary>
    public static string Command(string line) {
        var words = line.Split(' ');
        // Press, release and click each run one frame, because a key queued by Press is seen by
        // Input.GetKeyDown only during the next Frame. A wait of 0 runs no frame and only reports.
        int frames = 1;
        // A click sends the named method at once, before the frame. It goes to the menu's object
        // while a MenuControl is live, and otherwise to the hero's object.
        if (words[0] == "press") Engine.Press(Enum.Parse<KeyCode>(words[1]));
        else if (words[0] == "release") Engine.Release(Enum.Parse<KeyCode>(words[1]));
        else if (words[0] == "click") (Object.FindObjectsOfType<MenuControl>().FirstOrDefault() ?? (MonoBehaviour)PlayerControl.Instance).gameObject.SendMessage(words[1]);
        else if (words[0] == "wait") frames = int.Parse(words[1]);
        else return "commands: press KEY, release KEY, click NAME, wait N";
        for (int i = 0; i < frames; i++) Engine.Frame();
        return Status();
    }

    /// <summary>
    /// Prints two decimals in the invariant culture, so 1.5 always prints as 1.50, whatever the
    /// machine's locale.
    /// </summary>
    static string F(float f) => f.ToString("0.00", CultureInfo.InvariantCulture);

    static string Status() {
        // On the menu, the only state reported is whether the more object is active.
        if (Application.loadedLevelName == "menu")
            return "menu more " + (Object.FindObjectsOfType<MenuControl>()[0].more.activeSelf ? "shows" : "hidden");
        var p = PlayerControl.Instance;
        // _changehp is private to EnemyControl, so it is read by reflection.
        var bar = typeof(EnemyControl).GetField("_changehp", BindingFlags.Instance | BindingFlags.NonPublic);
        var enemies = Object.FindObjectsOfType<EnemyControl>().Select(e => {
            var hp = (ChangeHp)bar.GetValue(e);
            // An enemy's bar fill shows as - while its bar is absent or hidden.
            return F(e.transform.position.x) + " " + e.index + " " + e.enemyState + " " + (hp != null && hp.gameObject.activeSelf ? F(hp._bar.fillAmount) : "-");
        });
        // Only the panels that are active are named, under the short names given here.
        var panels = new[] { ("go", GameManager.Instance.goImg), ("pause", p.pause), ("hs", p.hs), ("lose", p.lose), ("win", p.win) };
        return "a map " + GameManager.Instance.mapindex
            + " | hero " + F(p.transform.position.x) + " " + F(p.transform.position.y) + " " + p.playerState
            + " hp " + F(p._barhp._bar.fillAmount) + " mana " + F(p._barMana._bar.fillAmount)
            + " | cam " + F(Camera.main.transform.position.x)
            + " | enemies [" + string.Join(", ", enemies) + "]"
            + " | ground [" + string.Join(" ", Object.FindObjectsOfType<GroundControl>().Select(g => F(g.transform.position.x))) + "]"
            + " | shows [" + string.Join(" ", panels.Where(s => s.Item2.activeSelf).Select(s => s.Item1)) + "]"
            + " | time " + Time.timeScale;
    }

    /// <summary>
    /// The more object starts hidden and is wired into MenuControl as the inspector would; Status
    /// reports it.
    /// </summary>
    static void Menu() {
        var more = new GameObject("more");
        more.SetActive(false);
        new GameObject("menu").AddComponent<MenuControl>().more = more;
    }

    static void A() {
        // The tag makes this camera Camera.main. A size of 3.6 gives 100 pixels a unit in the
        // stub, so the view spans 12.8 by 7.2 units.
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>().orthographicSize = 3.6f;
        cam.transform.position = new Vector3(0, 0, -10);
        var ui = new GameObject("UI Root");
        // A separate UI camera sits under the UI root, at 360 pixels a unit.
        var uiCam = Child(ui, "Camera", 0, 0).AddComponent<Camera>();
        uiCam.orthographicSize = 1;
        // Engine.Prefab takes the object out of the scene, so it is used only as a template for
        // Instantiate; the hero and the enemy share it.
        var effect = Engine.Prefab(new GameObject("effect"));

        // The enemy is assembled in the scene and made a prefab last, at the end of this block, so
        // its children go with it.
        var ene = new GameObject("enemy");
        var e = ene.AddComponent<EnemyControl>();
        e._ani = Clips(ene, EnemyClips);
        Box(ene, 1, 2, true, "enemy", 8);
        e.speedMove = 2;
        e.hp = 3;
        // checkPos sits 1.5 ahead in x and stays in front when the enemy turns, since a child's x
        // offset mirrors with its parent.
        e.posHp = Child(ene, "posHp", 0, 1.3f).transform;
        e.checkPos = Child(ene, "checkPos", 1.5f, 0).transform;
        var hpbar = new GameObject("hpbar");
        hpbar.AddComponent<ChangeHp>()._bar = hpbar.AddComponent<UISprite>();
        e.hpbar = Engine.Prefab(hpbar);
        e.item = Engine.Prefab(Box(new GameObject("item"), 0.5f, 0.5f, true, "item", 0));
        e.bl = Box(new GameObject("bullet"), 0.3f, 0.3f, true, "bulletEnemy", 0);
        // A gravity scale of 0 keeps the bullet from falling under the stub's physics.
        e.bl.AddComponent<Rigidbody2D>().gravityScale = 0;
        Engine.Prefab(e.bl);
        e.effhit = effect;
        Engine.Prefab(ene);

        var gm = new GameObject("GameManager").AddComponent<GameManager>();
        gm.uiroot = ui;
        gm.CamUi = uiCam;
        gm.goImg = Child(ui, "go", 0, 0);
        // The spawn points are children of the camera at ±6.4, half the 12.8-unit view, so they
        // sit at the screen's edges and follow the camera.
        gm.posSpawn = new[] { Child(cam, "spawnLeft", -6.4f, -1.5f).transform, Child(cam, "spawnRight", 6.4f, -1.5f).transform };
        gm.Ene = ene;

        var hero = Box(new GameObject("hero"), 1, 2, false, "Player", 9);
        // With its 2-unit box, the hero's feet are at -2.5, which is the top of the ground tile
        // placed at y -3. Each physics step therefore snaps the hero back to rest there instead of
        // falling.
        hero.transform.position = new Vector3(0, -1.5f, 0);
        var p = hero.AddComponent<PlayerControl>();
        p._ani = Clips(hero, HeroClips);
        // Unscaled time lets the hero's clip events keep firing while Time.timeScale is 0.
        p._ani.updateMode = AnimatorUpdateMode.UnscaledTime;
        p._rig = hero.AddComponent<Rigidbody2D>();
        p._rig.gravityScale = 2;
        p.hightJump = new Vector2(0, 8);
        p.speedMove = 5;
        p.hp = 10;
        p.Ori = Child(hero, "Ori", 0, 0).transform;
        p.Tar = Child(hero, "Tar", 2, 0).transform;
        p.posSkill = Child(hero, "posSkill", 2, 0).transform;
        // All three effect fields share the single effect prefab.
        p.effHit = p.effItem = p.effBulletEn = effect;
        p._barhp = Bar(ui, "hp");
        p._barMana = Bar(ui, "mana");
        p.lose = Panel(ui, "lose");
        p.win = Panel(ui, "win");
        p.pause = Panel(ui, "pause");
        p.hs = Panel(ui, "hs");

        var audio = new GameObject("audio");
        var a = audio.AddComponent<AudioControl>();
        a._audio = audio.AddComponent<AudioSource>();
        // AudioControl.OpenSound matches against these names, so a name outside this list plays
        // nothing.
        a.clips = "jump attack1 hit skill mauttt enattack1 plhit1 enemyDie".Split(' ').Select(n => new AudioClip { name = n }).ToArray();

        var tile = Box(new GameObject("ground"), 13, 1, false, "ground", 0);
        // Prefab takes the tile out of the scene, so the tile becomes the template that its own
        // GroundControl spawns from.
        tile.AddComponent<GroundControl>()._gr = Engine.Prefab(tile);
        // This is the one live ground. Its copied GroundControl still points at the prefab,
        // because Instantiate remaps only references that lead into the copied hierarchy.
        Object.Instantiate(tile, new Vector3(0, -3, 0), Quaternion.identity);
    }

    static GameObject Child(GameObject parent, string name, float x, float y) {
        var child = new GameObject(name);
        // The parent is set first, leaving the child at the origin, so the local position set next
        // is its offset from the parent.
        child.transform.parent = parent.transform;
        child.transform.localPosition = new Vector3(x, y, 0);
        return child;
    }

    static GameObject Panel(GameObject ui, string name) {
        var panel = Child(ui, name, 0, 0);
        panel.SetActive(false);
        return panel;
    }

    static ChangeBar Bar(GameObject ui, string name) {
        var bar = Child(ui, name, 0, 0).AddComponent<ChangeBar>();
        bar._bar = bar.gameObject.AddComponent<UISprite>();
        return bar;
    }

    /// <summary>
    /// Returns the object so that calls can be chained, as with the item prefab.
    /// </summary>
    static GameObject Box(GameObject o, float width, float height, bool trigger, string tag, int layer) {
        var box = o.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        o.tag = tag;
        o.layer = layer;
        return o;
    }

    static Animator Clips(GameObject o, string table) {
        var animator = o.AddComponent<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController {
            animationClips = table.Split('|').Select(clip => clip.Split(' ')).Select(clip => new AnimationClip {
                name = clip[0],
                events = clip.Skip(1).Select(e => e.Split('@')).Select(e => new AnimationEvent {
                    functionName = e[0], time = float.Parse(e[1], CultureInfo.InvariantCulture)
                }).ToArray()
            }).ToArray()
        };
        return animator;
    }
}

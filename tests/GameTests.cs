/*
 * Plays the game through the program's text commands in xUnit tests and checks the menu, movement,
 * combat, the skill, waves, ads and scene changes. The constructor sends console output to a
 * StringWriter, clears the engine scene, seeds Random and boots the program, so each test starts
 * at the menu with an empty log. Helpers send input through Program.Command, read the player's
 * bars and scene objects, spawn enemies on the ground and repeat waits until a condition holds.
 * Sounds, ads, store links and scene loads are checked by counting exact lines in the captured
 * log. Tests run one at a time because they share the console, the scene, Time.timeScale,
 * PlayerPrefs and singletons.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using State = PlayerControl.PlayerState;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game as the start does and plays it with typed commands.
public class GameTests {
    /// <summary>
    /// Collects every console line written after the constructor runs; Count reads it, so counts
    /// add up over the whole test.
    /// </summary>
    readonly StringWriter log = new StringWriter();

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test. Output is
    /// redirected before Boot so that lines written during boot, such as the banner show, are
    /// counted. The scene is cleared and Random is seeded before boot so spawns and enemy stats
    /// repeat from run to run.
    /// </summary>
    public GameTests() {
        System.Console.SetOut(log);
        Engine.scene.Clear();
        Random.InitState(7);
        Program.Boot();
    }

    static PlayerControl P => PlayerControl.Instance;
    /// <summary>
    /// Mana and Hp read the fill of the UI bars (0 to 1), not raw counts; one mana unit shows as
    /// 0.1 here, as Z costing three drops a full bar to 0.7.
    /// </summary>
    static float Mana => P._barMana._bar.fillAmount;
    static float Hp => P._barhp._bar.fillAmount;
    /// <summary>
    /// Compared as whole arrays in the tile test, so the order FindObjectsOfType returns matters.
    /// </summary>
    static float[] Tiles => Object.FindObjectsOfType<GroundControl>().Select(g => g.transform.position.x).ToArray();
    static EnemyControl[] Enemies => Object.FindObjectsOfType<EnemyControl>();
    /// <summary>
    /// Trims each line and counts exact matches only, so a longer line that merely contains the
    /// text is not counted.
    /// </summary>
    int Count(string line) => log.ToString().Split('\n').Count(l => l.Trim() == line);
    static bool Playing(string clip) => P._ani.GetCurrentAnimatorStateInfo(0).IsName(clip);

    /// <summary>
    /// Runs the commands in order and returns only the last status, or null when given none.
    /// </summary>
    static string Play(params string[] commands) {
        string status = null;
        foreach (var c in commands) status = Program.Command(c);
        return status;
    }

    /// <summary>
    /// Clicks play on the menu and waits 2 so the game scene is loaded and running before the test
    /// acts.
    /// </summary>
    static void Game() { Play("click pl", "wait 2"); }

    /// <summary>
    /// Spawns at y -1.5, the height the player lands at in the jump test.
    /// </summary>
    static GameObject Spawn(GameObject prefab, float x) => Object.Instantiate(prefab, new Vector3(x, -1.5f, 0), Quaternion.identity);

    /// <summary>
    /// The index is set after spawning; these tests use 1 for an enemy that walks up and strikes
    /// and 2 for one that hurts from a distance.
    /// </summary>
    static EnemyControl Enemy(float x, int index) {
        var e = Spawn(GameManager.Instance.Ene, x).GetComponent<EnemyControl>();
        e.index = index;
        return e;
    }

    static void Kill(EnemyControl e) {
        while (e.enemyState != EnemyControl.EnemyState.die) e.hit();
    }

    static void Die() {
        while (P.hp > 0) P.hit();
    }

    /// <summary>
    /// Polls up to 200 times, waiting 5 each time, then fails if the condition still doesn't hold;
    /// the final wait 1 lets effects from the last step settle.
    /// </summary>
    static void Until(System.Func<bool> done) {
        for (int i = 0; i < 200 && !done(); i++) Play("wait 5");
        Assert.True(done());
        Play("wait 1");
    }

    [Fact]
    public void MenuOpensWithTimeRunningMapOneAndBanner() {
        // Boot must reset both values, and clearing the log leaves only this second boot's banner
        // line to count.
        Time.timeScale = 0;
        PlayerPrefs.SetInt("mapindex", 4);
        log.GetStringBuilder().Clear();
        Program.Boot();
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(1, PlayerPrefs.GetInt("mapindex"));
        Assert.Equal(1, Count("ad banner show 2"));
    }

    [Fact]
    public void PlayHidesBannerAndLoadsGame() {
        Play("click pl");
        Assert.Equal("a", Application.loadedLevelName);
        Assert.Equal(1, Count("ad banner hide"));
    }

    [Fact]
    public void MoreGamesAndRateOpenStoreAddresses() {
        Play("click openmore", "click rate");
        Assert.Equal(1, Count("open https://play.google.com/store/apps/details?id=com.example.moregames"));
        Assert.Equal(1, Count("open https://play.google.com/store/apps/details?id=com.example.rategame"));
    }

    [Fact]
    public void CloseQuits() {
        Play("click Close");
        Assert.True(Engine.quit);
        Assert.Equal(1, Count("quit"));
    }

    [Fact]
    public void EscapeOnMenuShowsMore() {
        Assert.Equal("menu more shows", Play("press Escape"));
    }

    [Fact]
    public void ArrowsRunTurnAndStopWithinCameraReach() {
        Game();
        // The camera x equals the player x, so the camera follows exactly while running right.
        Play("press RightArrow", "wait 60");
        float x = P.transform.position.x;
        Assert.True(x > 4.5f);
        Assert.Equal(x, Camera.main.transform.position.x);
        // Left is pressed while right is still held; the player turns and comes back only 5.5 in
        // 150 waits because movement stops within the camera's reach.
        Play("press LeftArrow", "wait 150");
        Assert.Equal(180, P.transform.eulerAngles.y);
        Assert.Equal(x - 5.5f, P.transform.position.x, 3);
        // With right still held, releasing left returns to running right; releasing both leaves
        // the player idle.
        Play("release LeftArrow");
        Assert.Equal(State.run, P.playerState);
        Assert.Equal(0, P.transform.eulerAngles.y);
        Play("release RightArrow");
        Assert.Equal(State.idle, P.playerState);
    }

    [Fact]
    public void UpJumpsOnceAndLandingResumesRunning() {
        Game();
        // The second UpArrow comes in the air and must not jump again, so only one jump sound is
        // logged.
        Play("press UpArrow", "wait 10", "press UpArrow", "press RightArrow");
        Assert.True(P.transform.position.y > -1);
        Play("wait 60");
        Assert.Equal(-1.5f, P.transform.position.y, 3);
        Assert.True(Playing("run"));
        Assert.Equal(1, Count("sound jump"));
    }

    [Fact]
    public void SpaceStrikesEnemiesBetweenOriAndTarAndInTheAirJumpAttacks() {
        Game();
        // The near enemy sits within the strike's reach and the far one beyond it.
        var near = Enemy(1.5f, 2);
        var far = Enemy(4.5f, 2);
        Play("press Space", "wait 15");
        Assert.Equal(EnemyControl.EnemyState.hit, near.enemyState);
        Assert.NotEqual(EnemyControl.EnemyState.hit, far.enemyState);
        Play("release Space", "wait 10");
        Assert.Equal(State.idle, P.playerState);
        Play("press UpArrow", "wait 5", "press Space");
        Assert.True(Playing("jumpAttack"));
    }

    [Fact]
    public void ZSpendsThreeManaFreezesTimeAndHitsNearbyEnemiesTwice() {
        Game();
        var e = Enemy(5.5f, 2);
        Play("press Z");
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(0.7f, Mana, 3);
        // Waits still advance the skill while timeScale is 0: after 31 two hit sounds have played,
        // and after 61 in all, time resumes.
        Play("wait 31");
        Assert.Equal(2, Count("sound plhit1"));
        Play("wait 30");
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(State.idle, P.playerState);
    }

    [Fact]
    public void ItemGivesManaAndBulletHurts() {
        Game();
        var e = GameManager.Instance.Ene.GetComponent<EnemyControl>();
        // Casting first lowers mana to 0.7, so the item's one unit shows as 0.8; both pickups
        // spawn on the player at x 0 and are gone once touched.
        Play("press Z", "wait 61");
        var item = Spawn(e.item, 0);
        Play("wait 1");
        Assert.Equal(0.8f, Mana, 3);
        var bullet = Spawn(e.bl, 0);
        Play("wait 1");
        Assert.Equal(0.9f, Hp, 3);
        Assert.DoesNotContain(item, Engine.scene);
        Assert.DoesNotContain(bullet, Engine.scene);
    }

    [Fact]
    public void WavesFromMapTextEndInTheWinPanel() {
        Game();
        Play("press RightArrow");
        // Map one's text gives two waves, of 2 and then 3 enemies; the go image shows between
        // waves and hides while the camera is locked on one.
        foreach (int wave in new[] { 2, 3 }) {
            Assert.True(GameManager.Instance.goImg.activeSelf);
            Until(() => Enemies.Length == wave);
            Assert.False(GameManager.Instance.goImg.activeSelf);
            Assert.True(P.isLockCam);
            Assert.All(Enemies, e => Assert.True(e.hp >= 4));
            foreach (var e in Enemies) Kill(e);
        }
        Assert.True(P.win.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(1, Count("ad interstitial game_over"));
    }

    [Fact]
    public void EnemiesCountTowardTheWaveChaseStrikeShootShowHealthDropAndGo() {
        Game();
        Play("press RightArrow");
        // Clearing the first wave and waiting 61 removes the dead enemies and their health
        // displays before the single-enemy checks.
        Until(() => Enemies.Length == 2);
        Play("release RightArrow");
        foreach (var e in Enemies) Kill(e);
        Assert.True(GameManager.Instance.goImg.activeSelf);
        Play("wait 61");
        Assert.Empty(Enemies);
        Assert.Empty(Object.FindObjectsOfType<ChangeHp>());
        float x = P.transform.position.x;
        // Placed 5 ahead, the melee enemy must close to within 1.7 before the player loses health.
        var melee = Enemy(x + 5, 1);
        Until(() => Hp < 1);
        Assert.True(Mathf.Abs(melee.transform.position.x - x) <= 1.7f);
        melee.hit();
        Assert.Single(Object.FindObjectsOfType<ChangeHp>());
        Play("wait 61");
        Assert.Empty(Object.FindObjectsOfType<ChangeHp>());
        Kill(melee);
        float hp = Hp;
        Enemy(x - 5, 2);
        Until(() => Hp < hp);
        // Twenty enemies are killed together; with the fixed seed, between 2 and 10 of them drop
        // items.
        var dying = Enumerable.Range(0, 20).Select(i => Enemy(x - 4, 1)).ToList();
        Play("wait 1");
        dying.ForEach(Kill);
        Assert.InRange(Object.FindObjectsOfType<BoxCollider2D>().Count(b => b.gameObject.tag == "item"), 2, 10);
    }

    [Fact]
    public void HitsTakeHpAndDeathOffersReviveThenGivingUpLoses() {
        Game();
        // Each hit takes 0.1 of the bar; Die keeps hitting until hp reaches 0.
        P.hit();
        Assert.Equal(0.9f, Hp, 3);
        Die();
        Assert.True(P.hs.activeSelf);
        Assert.Equal(0, Time.timeScale);
        // Closing the revive panel gives up the revive and shows the lose panel with one game-over
        // interstitial.
        Play("click closeHs");
        Assert.False(P.hs.activeSelf);
        Assert.True(P.lose.activeSelf);
        Assert.Equal(1, Count("ad interstitial game_over"));
    }

    [Fact]
    public void EscapePausesResumeRunsAndEscapeAgainGoesToMenu() {
        Game();
        Play("press Escape");
        Assert.True(P.pause.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Play("click resume");
        Assert.False(P.pause.activeSelf);
        Assert.Equal(1, Time.timeScale);
        // The first Escape pauses again; a second Escape while paused loads the menu.
        Play("press Escape", "press Escape");
        Assert.Equal("menu", Application.loadedLevelName);
        Assert.Equal(1, Count("ad interstitial back_to_menu"));
    }

    [Fact]
    public void NextSavesTheNextMapAndReplayReloads() {
        Game();
        var first = P;
        // Replay reloads the scene and makes a new player instance; together with Game's play and
        // Next, three loads are logged.
        Play("click replay", "wait 1");
        Assert.NotSame(first, P);
        Play("click Next", "wait 1");
        Assert.Equal(2, PlayerPrefs.GetInt("mapindex"));
        Assert.Equal(2, GameManager.Instance.mapindex);
        Assert.Equal(3, Count("load a"));
    }

    [Fact]
    public void GroundTilesAppearAheadAndGoOutOfView() {
        Game();
        // Tiles are 13 apart; one at 26 appears ahead, and the tile at 0 is removed once it leaves
        // view.
        Assert.Equal(new[] { 0f, 13f }, Tiles);
        Play("press RightArrow", "wait 150");
        Assert.Equal(new[] { 0f, 13f, 26f }, Tiles);
        Play("wait 10");
        Assert.Equal(new[] { 13f, 26f }, Tiles);
    }

    [Fact]
    public void EachNamedSoundPlaysThroughAudioControl() {
        Game();
        foreach (var name in "jump attack1 hit skill mauttt enattack1 plhit1 enemyDie".Split(' ')) {
            AudioControl.Instance.OpenSound(name);
            Assert.Equal(1, Count("sound " + name));
        }
    }

    [Fact]
    public void BannerShowsAndHomeHidesItWithAnInterstitial() {
        Game();
        // The banner is shown once at boot and once more in the game, so two show lines are
        // counted.
        Assert.Equal(2, Count("ad banner show 2"));
        Play("click home", "wait 1");
        Assert.Equal("menu", Application.loadedLevelName);
        Assert.Equal(2, Count("ad banner hide"));
        Assert.Equal(1, Count("ad interstitial back_to_menu"));
    }

    [Fact]
    public void ComboWrapsToAttack2AndResetsOnRelease() {
        Game();
        // After 12 waits the combo is on attack2 and moves on every 24; after attack4 it wraps to
        // attack2, and releasing Space resets it to attack2.
        Play("press Space", "wait 12");
        foreach (var clip in new[] { "attack2", "attack3", "attack4", "attack2" }) {
            Assert.True(Playing(clip), clip);
            Play("wait 24");
        }
        Play("release Space", "wait 24", "press Space");
        Assert.True(Playing("attack2"));
    }

    [Fact]
    public void SkillRefusesInTheAirAndBelowThreeMana() {
        Game();
        // Z in the air is refused; three casts of 3 mana then take the bar from 1 to 0.1, and a
        // fourth is refused without stopping time.
        Play("press UpArrow", "wait 5", "press Z");
        Assert.NotEqual(State.skill, P.playerState);
        Play("wait 60");
        for (int i = 0; i < 3; i++) Play("press Z", "wait 61");
        Assert.Equal(0.1f, Mana, 3);
        Play("press Z");
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(0.1f, Mana, 3);
    }

    [Fact]
    public void ManaStopsAtTen() {
        Game();
        // At full mana an item leaves the bar at 1.
        Spawn(GameManager.Instance.Ene.GetComponent<EnemyControl>().item, 0);
        Play("wait 1");
        Assert.Equal(1, Mana);
    }

    [Fact]
    public void OnlyTheFirstDeathOffersTheRevive() {
        Game();
        Die();
        // The revive button plays a rewarded video, refills hp, hides the panel and enters the
        // skill state; a second death goes straight to the lose panel.
        Play("click hsbt");
        Assert.Equal(1, Count("ad video rewardedVideo"));
        Assert.Equal(1, Hp);
        Assert.False(P.hs.activeSelf);
        Assert.Equal(State.skill, P.playerState);
        Play("wait 61");
        Die();
        Assert.False(P.hs.activeSelf);
        Assert.True(P.lose.activeSelf);
        Assert.Equal(1, Count("ad interstitial game_over"));
    }

    [Fact]
    public void EscapeDoesNotPauseOverReviveLoseOrWin() {
        Game();
        Die();
        // Escape is pressed over the revive, lose and win panels in turn; the pause panel must
        // never open.
        Play("press Escape");
        Play("click closeHs", "press Escape");
        P.lose.SetActive(false);
        P.winevent();
        Play("press Escape");
        Assert.False(P.pause.activeSelf);
    }

    [Fact]
    public void NextStopsAtMapTen() {
        Game();
        // Ten clicks from map one would reach eleven, but the saved and live index both stay at
        // 10.
        for (int i = 0; i < 10; i++) Play("click Next", "wait 1");
        Assert.Equal(10, PlayerPrefs.GetInt("mapindex"));
        Assert.Equal(10, GameManager.Instance.mapindex);
    }

    [Fact]
    public void EnemyDiesOnceAndStaysDead() {
        Game();
        var e = Enemy(3, 1);
        Play("wait 1");
        Kill(e);
        // A hit after death keeps the die state and logs no second death sound.
        e.hit();
        Assert.Equal(EnemyControl.EnemyState.die, e.enemyState);
        Assert.Equal(1, Count("sound enemyDie"));
    }

    [Fact]
    public void RangedEnemiesStayWithinSixOfTheCamera() {
        Game();
        // Six ranged enemies start alternately at -6.4 and 6.4, just outside the band; every 20
        // waits each must lie within 6.15 of the camera, which stays near 0.
        var ranged = Enumerable.Range(0, 6).Select(i => Enemy(i % 2 == 0 ? -6.4f : 6.4f, 2)).ToList();
        for (int i = 0; i < 30; i++) {
            Play("wait 20");
            Assert.All(ranged, e => Assert.InRange(e.transform.position.x, -6.15f, 6.15f));
        }
    }
}

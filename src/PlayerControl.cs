/*
 * Drives the player character of a 2D side-scroller, taking arrow keys, Space, Z and Escape in
 * Update and routing them to public move, jump, attack and skill methods. A PlayerState value
 * decides which actions may start, while the isMoveLeft, isMoveRight, isJump and isAttack flags
 * remember held input so that run or idle resumes when an action, a hit or a landing ends. Attacks
 * and the skill damage colliders on layer 8, and items and enemy bullets arrive as triggers.
 * Health and mana feed two bars as fractions of 10. Pause, death and win freeze time through
 * Time.timeScale, and the first death offers a revive through a rewarded video.
 */
using UnityEngine;
using UnityEngine.UI;
using SDK.Api;
using System;
using UnityEngine.Advertisements;

public class PlayerControl : MonoBehaviour
{
    /// <summary>
    /// States gate input: moving, jumping, attacking and the skill may only start from idle or run.
    /// </summary>
    public enum PlayerState { idle, run, attack, hit, die, skill }
    /// <summary>
    /// Set in Awake, so it refers to the instance whose Awake ran last.
    /// </summary>
    public static PlayerControl Instance;
    public Animator _ani;
    public Rigidbody2D _rig;
    /// <summary>
    /// Written straight into the rigidbody velocity on takeoff, replacing any current velocity.
    /// </summary>
    public Vector2 hightJump;
    public float speedMove;
    /// <summary>
    /// Each hit subtracts 1 and the bar shows hp / 10, so 10 is a full bar and 0 means death; a
    /// revive sets it back to 10.
    /// </summary>
    public float hp;
    public Transform Ori;
    public Transform Tar;
    public GameObject effHit;
    public GameObject effItem;
    public GameObject effBulletEn;
    public ChangeBar _barhp;
    public ChangeBar _barMana;
    public Transform posSkill; //dat bom vao pos nay
    /// <summary>
    /// isJump stays true from takeoff until a collision with a "ground" object.
    /// </summary>
    private bool isMoveLeft, isMoveRight, isJump, isAttack;
    /// <summary>
    /// Combo counter; 1 means no combo is running, so the next attack plays "attack2".
    /// </summary>
    private int countAttack;
    /// <summary>
    /// Kept within 0 to 10; starts full in Start.
    /// </summary>
    private float mana;
    public bool isLockCam;
    public GameObject lose;
    public GameObject win;
    public GameObject pause;
    public GameObject hs;

    //read ads
    private BannerAdControl bannerAd;
    private InterstitialAdControl interAdControl;
    /// <summary>
    /// Counts revive offers; only the first death shows the revive panel.
    /// </summary>
    int counths = 0;
    public PlayerState playerState;

    void Awake()
    {
        Instance = this;
    }
    void Start()
    {
        this.countAttack = 1;
        this.counths = 0;
        this.mana = 10.0f;


        // The banner is hidden again before each scene load done by this class.
        bannerAd = new BannerAdControl();
        bannerAd.showBanner(2);
        interAdControl = new InterstitialAdControl();
        interAdControl.setAdListener();
        // The handlers must be attached here, before any loadAndShowAds call raises these events.
        interAdControl.AdLoaded += HandleAdLoaded;
        interAdControl.AdDismissed += HandleAdDismissed;
        interAdControl.AdError += HandleAdError;

    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            OnMoveLeft();
        }
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            OnMoveRight();
        }
        if (Input.GetKeyUp(KeyCode.LeftArrow))
        {
            OutMoveLeft();
        }
        if (Input.GetKeyUp(KeyCode.RightArrow))
        {
            OutMoveRight();
        }
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            Jump();
        }
        if (Input.GetKeyDown(KeyCode.Space))
        {
            OnAttack();
        }
        if (Input.GetKeyUp(KeyCode.Space))
        {
            OutAttack();
        }
        if (Input.GetKeyDown(KeyCode.Z))
        {
            Skill();
        }

        // Translate works in local space, so with the body turned 180 degrees on Y the same call
        // moves left.
        if (this.playerState == PlayerState.run)
        {
            transform.Translate(Vector3.right * Time.smoothDeltaTime * speedMove);
        }
        //move
        if (transform.position.x > Camera.main.transform.position.x)
        {
            // The camera only follows to the right, keeping y at 0 and z at -10, so the player
            // can't scroll back.
            if (!this.isLockCam)
            {
                Camera.main.transform.position = new Vector3(transform.position.x, 0, -10);
            }

        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape leaves for the menu only while the pause panel is open; otherwise it pauses,
            // unless the revive, lose or win panel is showing.
            if (this.pause.activeInHierarchy)
            {
                Application.LoadLevel("menu");
                bannerAd.hideBanner();
                interAdControl.loadAndShowAds("back_to_menu");
            }
            else if (!this.hs.activeInHierarchy && !this.lose.activeInHierarchy && !this.win.activeInHierarchy)
            {
                Time.timeScale = 0;
                this.pause.SetActive(true);
            }


        }


        // Runs after movement and camera follow in the same frame; with the camera at x 20 the
        // player stays within 14.5 to 25.5.
        transform.position = new Vector3(Mathf.Clamp(transform.position.x, Camera.main.transform.position.x - 5.5f, Camera.main.transform.position.x + 5.5f), transform.position.y, transform.position.z);
    }

    /// <summary>
    /// Undoes the Escape pause by restoring time and hiding the panel.
    /// </summary>
    public void resume()
    {
        Time.timeScale = 1;
        this.pause.SetActive(false);
    }
    public void home()
    {
        bannerAd.hideBanner();
        interAdControl.loadAndShowAds("back_to_menu");
        Application.LoadLevel("menu");
    }
    public void replay()
    {
        bannerAd.hideBanner();
        Application.LoadLevel("a");
    }
    /// <summary>
    /// Advances the saved level and reloads scene "a"; index 9 becomes 10, and 10 becomes 11 and is
    /// clamped back to 10.
    /// </summary>
    public void Next()
    {
        bannerAd.hideBanner();
        GameManager.Instance.mapindex++;
        if (GameManager.Instance.mapindex >= 10)
        {
            GameManager.Instance.mapindex = 10;
        }
        //save to mapiindex
        PlayerPrefs.SetInt("mapindex", GameManager.Instance.mapindex);
        Application.LoadLevel("a");
    }
    /// <summary>
    /// Only leaves run; the idle animation is skipped while airborne so the jump animation keeps
    /// playing.
    /// </summary>
    public void Idle()
    {
        if (this.playerState == PlayerState.run)
        {
            this.playerState = PlayerState.idle;
            if (!this.isJump)
            {
                this._ani.Play("idle", 0, 0);
            }
        }
    }

    public void checkDameAttack()
    {
        // The ray length equals the Ori-to-Tar distance and it masks layer 8; RaycastAll returns
        // every collider along it, so every enemy on the segment takes a hit, not just the
        // nearest.
        RaycastHit2D[] rays = Physics2D.RaycastAll(Ori.position, Tar.position - Ori.position, Vector3.Distance(Tar.position, Ori.position), 1 << 8);
        if (rays.Length > 0)
        {
            for (int i = 0; i < rays.Length; i++)
            {
                if (rays[i].collider.gameObject.tag == "enemy")
                {
                    rays[i].collider.gameObject.GetComponent<EnemyControl>().hit();
                    Instantiate(effHit, rays[i].collider.transform.position, this.transform.rotation);

                }
            }
        }
    }

    public void CheckDameSkill()
    {
        // Every "enemy" within radius 4 of posSkill gets hit() twice, and one hit effect is
        // spawned for it.
        Collider2D[] cols = Physics2D.OverlapCircleAll(posSkill.position, 4.0f, 1 << 8);
        if (cols.Length > 0)
        {
            for (int i = 0; i < cols.Length; i++)
            {
                if (cols[i].gameObject.tag == "enemy")
                {
                    cols[i].gameObject.GetComponent<EnemyControl>().hit();
                    cols[i].gameObject.GetComponent<EnemyControl>().hit();
                    Instantiate(effHit, cols[i].transform.position, this.transform.rotation);
                }
            }
        }

    }
    public void OnMoveLeft()
    {
        this.isMoveLeft = true;
        //neu dang ko lam gi thi chay
        if (this.playerState == PlayerState.idle)
        {
            if (!this.isJump)
            {
                this._ani.Play("run", 0, 0);
            }
        }
        if (this.playerState == PlayerState.idle || this.playerState == PlayerState.run)
        {


            this.playerState = PlayerState.run;
            // Turning 180 degrees on Y faces the sprite left and flips the Translate direction in
            // Update.
            this.transform.eulerAngles = new Vector2(0, 180);
        }

    }
    public void OnMoveRight()
    {
        this.isMoveRight = true;
        //neu dang ko lam gi thi chay
        if (this.playerState == PlayerState.idle)
        {
            if (!this.isJump)
            {
                this._ani.Play("run", 0, 0);
            }
        }
        if (this.playerState == PlayerState.idle || this.playerState == PlayerState.run)
        {
            this.playerState = PlayerState.run;
            this.transform.eulerAngles = new Vector2(0, 0);
        }
    }
    public void OutMoveLeft()
    {
        this.isMoveLeft = false;
        // Releasing one key while the other is still held switches to running the other way
        // instead of stopping.
        if (this.playerState == PlayerState.run)
        {
            if (this.isMoveRight)
            {
                this.OnMoveRight();
            }
            else
            {
                this.Idle();
            }
        }
    }

    public void OutMoveRight()
    {
        this.isMoveRight = false;
        if (this.playerState == PlayerState.run)
        {
            if (this.isMoveLeft)
            {
                this.OnMoveLeft();
            }
            else
            {
                this.Idle();
            }
        }
    }
    public void Jump()
    {
        // Allows one jump per landing, since isJump clears only on ground contact.
        if (this.isJump)
        {
            return;
        }
        if (this.playerState == PlayerState.idle || this.playerState == PlayerState.run)
        {
            this.isJump = true;
            this._ani.Play("jumpUp", 0, 0);
            this.PlaySound("jump");
            this._rig.velocity = hightJump;
        }
    }
    public void Skill()
    {
        if (this.playerState == PlayerState.idle || this.playerState == PlayerState.run)
        {
            // Costs 3 mana, so a full 10 allows three casts: 10, 7, 4, 1, with the bar at 0.7
            // after the first cast.
            if (!this.isJump && this.mana >= 3)
            {
                this.playerState = PlayerState.skill;
                this.mana -= 3;
                this._barMana.updateBar(this.mana / 10);

                this._ani.Play("skill", 0, 0);

                // Time stays frozen until OutSkill sets the scale back to 1.
                Time.timeScale = 0;
                PlaySound("skill");
            }
        }
    }
    /// <summary>
    /// Ends the skill: restores time, then resumes running in a held direction or plays idle.
    /// </summary>
    public void OutSkill()
    {
        Time.timeScale = 1;
        this.playerState = PlayerState.idle;
        if (this.isMoveLeft)
        {
            this.OnMoveLeft();
        }
        else if (this.isMoveRight)
        {
            this.OnMoveRight();
        }
        else
        {
            this._ani.Play("idle", 0, 0);
        }
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        if (col.gameObject.tag == "ground")
        {
            if (this.isJump)
            {
                this.isJump = false;
                // A running player is dropped to idle first so OnMoveLeft or OnMoveRight, which
                // start the run animation only from idle, replay it.
                if (this.playerState == PlayerState.run)
                {
                    this.playerState = PlayerState.idle;
                    if (this.isMoveLeft)
                    {
                        this.OnMoveLeft();
                    }
                    else if (this.isMoveRight)
                    {
                        this.OnMoveRight();
                    }
                }
                else if (this.playerState == PlayerState.idle)
                {
                    this._ani.Play("idle", 0, 0);
                }
                else if (this.playerState == PlayerState.attack)
                {
                    // Landing mid-attack ends the combo and resumes movement.
                    this.playerState = PlayerState.idle;
                    this.countAttack = 1;
                    if (this.isMoveLeft)
                    {
                        this.OnMoveLeft();
                    }
                    else if (this.isMoveRight)
                    {
                        this.OnMoveRight();
                    }
                }
            }
        }
    }
    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.tag == "item")
        {
            Destroy(col.gameObject);
            // Each item adds 1 mana, capped at 10: at 10 the pickup still plays its effect and
            // sound but adds nothing.
            this.mana += 1;
            if (this.mana > 10)
            {
                this.mana = 10;
            }
            this._barMana.updateBar(this.mana / 10);
            Instantiate(this.effItem, col.transform.position, Quaternion.identity);
            PlaySound("mauttt");
        }
        if (col.gameObject.tag == "bulletEnemy")
        {
            Destroy(col.gameObject);
            this.hit();
            Instantiate(this.effBulletEn, col.transform.position, Quaternion.identity);
        }

    }

    public void hit()
    {

        // With hp 1 this reaches 0 and takes the death branch; above 0 it only plays the hit
        // animation.
        this.hp -= 1;
        PlaySound("hit");
        this._barhp.updateBar(this.hp / 10);
        if (this.hp > 0)
        {

            this.playerState = PlayerState.hit;
            this._ani.Play("hit", 0, 0);
        }
        else
        {
            this.playerState = PlayerState.die;
            this._ani.Play("die", 0, 0);
            // The "nothing" layer is restored to "player" only by a finished revive in hsbt.
            this.gameObject.layer = LayerMask.NameToLayer("nothing");
            Time.timeScale = 0;

            // The first death shows the revive panel and returns early; any later death goes
            // straight to the lose panel and an interstitial.
            if (this.counths == 0)
            {
                this.counths++;
                this.hs.SetActive(true);
                return;
            }
            this.lose.SetActive(true);
            interAdControl.loadAndShowAds("game_over");
        }
    }
    /// <summary>
    /// Declining the revive shows the lose panel and the "game_over" interstitial.
    /// </summary>
    public void closeHs()
    {
        this.hs.SetActive(false);
        this.lose.SetActive(true);
        interAdControl.loadAndShowAds("game_over");
    }
    /// <summary>
    /// Freezes time and shows the win panel with the same "game_over" interstitial used on losing.
    /// </summary>
    public void winevent()
    {
        Time.timeScale = 0;
        this.win.SetActive(true);
        interAdControl.loadAndShowAds("game_over");
    }
    public void hsbt()
    {
        // Nothing happens if no ad is ready; only a Finished result revives, resetting hp, layer,
        // time, input flags and combo.
        if (Advertisement.IsReady())
        {
            Advertisement.Show("rewardedVideo", new ShowOptions
            {
                resultCallback = (result) =>
                {
                    if (result == ShowResult.Finished)
                    {
                        Time.timeScale = 1;
                        this.hs.SetActive(false);
                        this.playerState = PlayerState.idle;
                        this.hp = 10;
                        this.gameObject.layer = LayerMask.NameToLayer("player");
                        this._barhp.updateBar(this.hp / 10);
                        this.isJump = false;
                        this.isMoveLeft = false;
                        this.isMoveRight = false;
                        this.isAttack = false;
                        this.countAttack = 1;
                        this._ani.Play("idle", 0, 0);
                        this.Skill();
                    }

                }
            });
        }

    }

    /// <summary>
    /// Ends the hit reaction: resets the combo, returns to idle or running, and shows "jumpDown" if
    /// still airborne.
    /// </summary>
    private void OutHit()
    {
        this.countAttack = 1;
        this.playerState = PlayerState.idle;
        if (this.isMoveLeft)
        {
            this.OnMoveLeft();
        }
        else if (this.isMoveRight)
        {
            this.OnMoveRight();
        }
        else
        {
            this._ani.Play("idle", 0, 0);
        }
        if (this.isJump)
        {
            this._ani.Play("jumpDown", 0, 0);
        }

    }
    public void OnAttack()
    {
        this.isAttack = true;
        //tan cong khi dang ko lam gi hoac dang chay
        if (this.playerState == PlayerState.idle || this.playerState == PlayerState.run)
        {
            this.playerState = PlayerState.attack;
            this.CallOnAttack();
        }
    }
    /// <summary>
    /// Continues the combo while Space is held: countAttack goes 1, 2, 3, 4, then wraps to 2,
    /// playing attack2, attack3, attack4, attack2 and so on; in the air it plays "jumpAttack"
    /// without advancing the combo.
    /// </summary>
    private void CallOnAttack()
    {
        if (this.isAttack)
        {
            if (!this.isJump)
            {
                this.countAttack++;
                if (this.countAttack > 4)
                {
                    this.countAttack = 2;
                }
                this._ani.Play("attack" + this.countAttack, 0, 0);
            }
            else
            {
                this._ani.Play("jumpAttack", 0, 0);
            }
            PlaySound("attack1");
        }
        else
        {
            this.countAttack = 1;
            if (!this.isJump)
            {
                this.playerState = PlayerState.idle;
                if (this.isMoveLeft)
                {
                    this.OnMoveLeft();
                }
                else if (this.isMoveRight)
                {
                    this.OnMoveRight();
                }
                else
                {
                    this._ani.Play("idle", 0, 0);
                }
            }
            else
            {
                this.playerState = PlayerState.idle;
                if (this.isMoveLeft)
                {
                    this.OnMoveLeft();
                }
                else if (this.isMoveRight)
                {
                    this.OnMoveRight();
                }
                this._ani.Play("jumpDown", 0, 0);
            }
        }
    }
    /// <summary>
    /// Only clears the flag; the combo ends the next time CallOnAttack runs.
    /// </summary>
    public void OutAttack()
    {
        this.isAttack = false;
    }
    /// <summary>
    /// All sounds go through the AudioControl singleton by name.
    /// </summary>
    private void PlaySound(string name)
    {
        AudioControl.Instance.OpenSound(name);
    }
    /// <summary>
    /// Subscribed in Start along with the two handlers below; each has an empty body.
    /// </summary>
    public void HandleAdLoaded(System.Object sender, AdListenerEventAgr args)
    {

    }
    public void HandleAdError(System.Object sender, AdListenerEventAgr args)
    {

    }
    public void HandleAdDismissed(System.Object sender, AdListenerEventAgr args)
    {

    }
}

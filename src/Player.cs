/*
 * Controls a runner character. Update reads a single-finger tap in the Running state, chooses jump
 * or double jump, moves the camera and detects falls. FixedUpdate copies PlayerPhysics velocity
 * into the Rigidbody2D and turns the one-frame Jump and DoubleJump states into their airborne
 * forms. Collision and trigger callbacks handle landing, wall and hazard deaths, bounces off a
 * Bro, collectables and zones. A death runs CharacterDeath, then DoRestart, then RestartLevel
 * after a delayed Invoke, then Respawn and SpawnAt. PlayerAnimator keeps animator parameter hashes
 * and clears stale triggers.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using Malee.Hive.Components;
using Malee.Hive.UI;
using Malee.Hive.Util;

[SelectionBase]
[RequireComponent(typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(Animator))]
public class Player : MonoBehaviour
{
    [Flags]
    public enum ControlState
    {
        /// <summary>
        /// Each field here holds a single value. SpawnAt sets Intro, StartMovement sets whatever it
        /// is given, WaitForInput sets WaitingForInput and OnLevelComplete sets Complete.
        /// </summary>
        Intro = 1 << 0,
        WaitingForInput = 1 << 1,
        Running = 1 << 2,
        Complete = 1 << 3
    }

    [Flags]
    public enum State
    {
        /// <summary>
        /// Jump and DoubleJump are one-frame start states that FixedUpdate turns into Jumping and
        /// DoubleJumping. The field is always assigned a single member.
        /// </summary>
        Grounded = 1 << 0,
        Jump = 1 << 1,
        Jumping = 1 << 2,
        Falling = 1 << 3,
        DoubleJump = 1 << 4,
        DoubleJumping = 1 << 5,
        Death = 1 << 6
    }
    
    public float moveSpeed;
    public float jumpSpeed;
    public SoundClip jumpVoice;
    public SoundClip hurtVoice;
    public SoundClip collisionVoice;
    public SoundClip jumpSound;
    public SoundClip footstepSound;
    public SoundClip doubleJumpSound;
    public SoundClip collisionSound;
    /// <summary>
    /// Landing multiplies horizontal velocity by this factor.
    /// </summary>
    public float landFriction = 0.5f;
    public float shieldScale = 1.0f;

    [SerializeField]
    private bool doubleJumpEffect;
    [SerializeField]
    private Color hairColor;
    [SerializeField]
    private PlayerAccessory accessory;
    
    private LayerMasks layerMasks; 
    private Rigidbody2D body;
    private BoxCollider2D boxCollider;
    private VisibilityCallback visibility;
    private PlayerAnimator animator;
    private SpriteRenderer shadow;
    private State state;
    private ControlState controlState;
    private RaycastNonAlloc2D raycasts;
    private PlayerPhysics physics;
    private PlayerPowerups powerups;
    private Vector3 startPosition;
    private float jumpTime;
    /// <summary>
    /// Land refills this to Powerups.allowedJumps. Each Jump or DoubleJump takes one away.
    /// </summary>
    private int jumpsRemaining;

    public State CurrentState
    {
        get { return state; }
    }

    public PlayerPhysics Physics
    {
        get
        {
            // Created on first access with this constructor. Awake keeps such an instance and only
            // uses its own constructor when none exists yet.
            if (physics == null) { physics = new PlayerPhysics(this);  }
            return physics;
        }
    }

    public PlayerPowerups Powerups {
        get
        {
            if (powerups == null) { powerups = new PlayerPowerups(this); }
            return powerups;
        }
    }

    public bool IsAlive
    {
        // An equality test is enough, since Death is only ever assigned on its own.
        get { return state != State.Death; }
    }

    public bool IsVisible
    {
        // Counts as visible when the renderer callback reports visibility, or when the camera is
        // within a screen width horizontally.
        get { return visibility.isVisible || IsXVisible; }
    }

    public bool IsGrounded
    {
        get { return (state & State.Grounded) != 0; }
    }

    public bool IsXVisible
    {
        get
        {
            // The camera position is taken into the player's local space. Example: a camera 8
            // units ahead with a ScreenSize.x of 10 counts as visible.
            return Mathf.Abs(transform.InverseTransformPoint(GameCamera.Instance.transform.position).x) <= GameCamera.Instance.ScreenSize.x;
        }
    }

    public int Deaths { get; private set; }

    void Awake()
    {
        body = GetComponent<Rigidbody2D>();
        boxCollider = GetComponent<BoxCollider2D>();
        visibility = GetComponentInChildren<VisibilityCallback>();
        animator = new PlayerAnimator(GetComponentInChildren<Animator>());
        shadow = transform.Find("CharacterShadow").GetComponent<SpriteRenderer>();
        layerMasks = new LayerMasks();
        raycasts = new RaycastNonAlloc2D(1, layerMasks.terrain);
        // The null checks keep instances already created through the lazy properties.
        physics = physics ?? new PlayerPhysics(transform, body, boxCollider);
        powerups = powerups ?? new PlayerPowerups(this);
        Deaths = 0;
        startPosition = WorldObject.Instance.GetStartPosition(false);
        // Must come last, because SpawnAt uses every component and helper assigned above.
        SpawnAt(startPosition);
    }

    public void SpawnAt(Vector3 position)
    {
        if (accessory) { accessory.Disable(transform); }
        body.velocity = Vector2.zero;
        // Brings back the gravity scale that CharacterDeath lowers to 5.
        body.gravityScale = 6f;
        boxCollider.enabled = true;
        Physics.SetHeight(1f);
        Physics.MoveBaseTo(position);
        Powerups.Initialize();
        // Grounded is set before Land, so Land skips the landing sound, effect and shield
        // callback.
        state = State.Grounded;
        jumpTime = 0f;
        controlState = ControlState.Intro;
        Land();
        // Called after Land to cancel the run speed Land sets, so the player stands still during
        // Intro.
        StopMovement();
        animator.Initialize();
    }

    public void Respawn()
    {
        GameSession.Data.Restore();
        GameSession.User.goldenMos.ResetSession();
        // A checkpoint takes priority. Otherwise CanSkip picks between the world's start position
        // from Awake and desiredStart.
        if (GameSession.HasCheckpoint) { RespawnAt(GameSession.checkpoint.GetSpawnPoint()); }
        else
        {
            RespawnAt(TorravioGame.Instance.CanSkip ? startPosition : WorldObject.Instance.desiredStart);    
        }
    }
    
    public void StopMovement()
    {
        animator.SetSpeed(0f);
        physics.SetVelocity(0f);
    }
    public void StartMovement(ControlState controlState) {
        this.controlState = controlState;
        animator.SetSpeed(moveSpeed);
        physics.SetVelocity(moveSpeed);
    }

    public void WaitForInput()
    {
        controlState = ControlState.WaitingForInput;
        StopMovement();
    }

    public void ResetDeaths()
    {
        Deaths = 0;
    }

    private void Update()
    {
        // Nothing is processed while time is paused, after completion or after death. Taps are
        // read only in Running while visible, but camera and fall checks still run in Intro.
        if (Time.timeScale > 0 && controlState != ControlState.Complete && IsAlive)
        {
            if (controlState == ControlState.Running && IsVisible) { UpdateControl(); }
            UpdateMovement();
        }
    }

    private void FixedUpdate()
    {
        // The movement test is an OR, so an offscreen player still moves in Intro or Running.
        if (Time.timeScale > 0 && IsAlive && CanMove())
        {
            Vector2 velocity = physics.GetVelocity();
            if (IsStartJump())
            {
                // IsStartJump is true only for Jump or DoubleJump, so anything other than Jump
                // here must be DoubleJump.
                state = state == State.Jump ? State.Jumping : State.DoubleJumping;
                // desiredVelocity is the value just set by physics.SetVelocity(moveSpeed,
                // jumpSpeed) in Jump or DoubleJump.
                velocity = physics.desiredVelocity;
                physics.lastJumpPosition = physics.BasePosition;
            }

            body.velocity = velocity;
        }
    }

    private void LateUpdate()
    {
        // Runs after movement, so the shadow and physics refresh see this frame's final position.
        PlaceShadow();
        physics.Refresh();
    }

    public void OnLevelComplete()
    {
        AudioController.Play("SFX_LevelComplete");
        // A grounded player finishes at once. An airborne one finishes in Land, because
        // controlState is Complete by the time it lands.
        if (state == State.Grounded) { Complete(); }
        controlState = ControlState.Complete;
    }

    public void OnPowerupAdded(PowerupType type)
    {
        // Refills the jumps at once, so a player already in the air gains the extra jumps.
        if (type == PowerupType.TripleJump) { jumpsRemaining =  Powerups.allowedJumps; }
        GameUI.GetScreen<GameScreen>().activePowerPanel.Refresh();
    }

    public void OnPowerupRemoved(PowerupType type)
    {
        GameUI.GetScreen<GameScreen>().activePowerPanel.Refresh();
    }

    private void PlaceShadow()
    {
        var position = (Vector2)animator.transform.position;
        // One downward ray against terrain. The shadow is shown only on a hit below the animator
        // and is placed 0.1 to the left of it.
        if (raycasts.RayCast(position, -Vector2.up, Mathf.Infinity))
        {
            Vector2 point = raycasts[0].point;
            if (point.y < position.y)
            {
                shadow.enabled = true;
                shadow.transform.position = raycasts[0].point - Vector2.right * 0.1f;
            } else if (shadow.enabled) { shadow.enabled = false; }
        } else if (shadow.enabled) { shadow.enabled = false; }
    }

    private void UpdateControl()
    {
        // Taps are ignored whenever more than one finger is down.
        if (Input.touchCount == 1) {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began && CanPress(touch.fingerId)) {
                OnPress();
            }
        }
    }

    private void UpdateMovement()
    {
        // Update camera
        GameCamera.Instance.MoveTo(transform.position);
        if (CanFall())
        {
            // Only states that can still start falling are checked, so Fall does not repeat once
            // the state is Falling. The -5 threshold ignores small dips.
            if (body.velocity.y < -5f) {  Fall(); }
        }
    }

    private void OnPress()
    {
        switch (state)
        {
            // Start states are not listed, so a tap in the frame before FixedUpdate consumes Jump
            // or DoubleJump does nothing.
            case State.Grounded: Jump(); break;
            case State.Jumping:
            case State.Falling:
            case State.DoubleJumping:
                // A full count means the player left a ledge without jumping, so a normal Jump is
                // given. Example with allowedJumps 2: ground jump leaves 1, an air tap double
                // jumps to 0, and later taps are ignored.
                if (jumpsRemaining == Powerups.allowedJumps || Settings.godMode) { Jump(); }
                else if (jumpsRemaining > 0) { DoubleJump(); }
                break;
        }
    }
    
    private bool CanPress(int fingerId)
    {
        // Blocks input during the 0.7 death slow motion and for touches that start over a UI
        // button.
        return TimeUtil.timeScale >= 1 && !UIUtil.IsPointerOverButton(fingerId);
    }

    private bool CanMove()
    {
        return controlState == ControlState.Intro || controlState == ControlState.Running || IsVisible;
    }

    private bool CanFall()
    {
        return (state & (State.Grounded | State.Jumping | State.DoubleJumping)) != 0;
    }

    private bool CanLand()
    {
        // The 0.1 seconds of real time after takeoff stop the ground the player just left from
        // counting as a landing.
        return state != State.Grounded && !IsStartJump() && (jumpTime == 0 || Time.realtimeSinceStartup - jumpTime > 0.1f);
    }

    private bool IsAirborne()
    {
        return (state & (State.Jumping | State.Falling | State.DoubleJumping)) != 0;
    }

    private bool IsStartJump()
    {
        return (state & (State.Jump | State.DoubleJump)) != 0;
    }

    private void Land()
    {
        physics.RemoveParabola();
        Vector2 velocity = body.velocity;
        // Applied before the grounded branch, which sets the run speed again through physics.
        velocity.x *= landFriction;
        body.velocity = velocity;
        // Landing sound, particles and the shield callback fire only when the player was actually
        // airborne.
        if (state != State.Grounded) {
            if(powerups.HasProtectiveShieldRaw) { powerups.shield.OnPlayerLand(); }
            AudioController.Play("SFX_JumpLand");
            SpawnManager.Instance.ParticleSystem(EffectType.LandFX, physics.BasePosition);
        }
        physics.SetHeight(1f);
        if (controlState != ControlState.Complete)
        {
            jumpsRemaining = Powerups.allowedJumps;
            state = State.Grounded;
            physics.SetVelocity(moveSpeed);
            animator.Grounded();
        } else { Complete(); }
    }
    
    private void Complete()
    {
        Powerups.RemoveAll();
        StopMovement();
        animator.Complete();
        // Gravity and collisions stop moving the body, so only the tweened animator child moves.
        body.isKinematic = true;
        // Animate to the checkpoint and back and forth
        Vector3 position = WorldObject.Instance.GetLevel(WorldObject.Instance.LevelCount - 1).Checkpoint.GetSpawnPoint();
        // The last level's checkpoint is taken into local space with y zeroed, so the hop stays
        // level with the player.
        Vector3 targetPos = transform.InverseTransformPoint(position);
        targetPos.y = 0;
        animator.transform.DOLocalJump(targetPos, 1.5f, 1, 0.7f).SetEase(Ease.Linear).OnComplete(() =>
        {
            // The second tween starts and ends at the same target, so the loop is an endless hop
            // in place.
            animator.transform.DOLocalJump(targetPos, 1.5f, 1, 0.7f).SetEase(Ease.Linear).SetLoops(-1);
        });
    }

    private void Fall()
    {
        state = State.Falling;
        animator.Fall();
        // Uses the same reduced height as a jump. Land sets it back to 1.
        physics.SetHeight(0.85f);
    }

    private void Jump()
    {
        // A jump from the ground uses one of allowedJumps, leaving the rest for DoubleJump.
        jumpsRemaining -= 1;
        jumpTime = Time.realtimeSinceStartup;
        state = State.Jump;
        animator.Jump();
        AudioController.Play("SFX_JumpWhoosh", 1f, 0.1f, 0f);
        jumpSound.Play();
        jumpVoice.Play();
        physics.SetHeight(0.85f);
        physics.SetVelocity(moveSpeed, jumpSpeed);
        physics.RemoveParabola();
        if (powerups.HasProtectiveShieldRaw) { powerups.shield.OnPlayerJump(); }
    }

    private void DoubleJump()
    {
        jumpsRemaining -= 1;
        jumpTime = Time.realtimeSinceStartup;
        state = State.DoubleJump;
        animator.Jump(true);
        doubleJumpSound.Play();
        
        if(doubleJumpEffect)
            SpawnManager.Instance.Spawn(EffectType.JumpFX, physics.CenterPosition);
        // The burst appears only for the last jump when the triple-jump powerup is held.
        if(jumpsRemaining <= 0 && Powerups.HasTripleJump)
            SpawnManager.Instance.ParticleSystem(PlayerEffectType.TripleJumpExplodeFX, physics.CenterPosition);
            
        physics.SetHeight(0.85f);
        physics.SetVelocity(moveSpeed, jumpSpeed);
        physics.RemoveParabola();
    }

    private void Bounce(Bro bro)
    {
        // Jump runs first for state, sound and animation. physics.Bounce then adjusts motion, and
        // the jump count is set after, so a bounce always leaves allowedJumps - 1.
        Jump();
        physics.Bounce(bro);
        AudioController.Play("SFX_CollisionBro");
        SpawnManager.Instance.ParticleSystem(EffectType.LandFX, physics.BasePosition);
        jumpsRemaining = Powerups.allowedJumps - 1;
    }

    private void MoveToGround(Vector2 point) {
        
        Land();
        Vector2 boxSize = physics.desiredSize;
        // Example: desiredSize (1, 2) gives a box of (1, 0.5) centred 0.5 above point. Casting
        // down from there snaps the base onto the terrain surface.
        boxSize.y *= 0.25f;
        Vector2 boxCenter = point + Vector2.up * boxSize.y; 
        if (raycasts.BoxCast(boxCenter, boxSize, 0f, -Vector2.up, Mathf.Infinity)) {
            physics.MoveBaseTo(raycasts[0].point.y);
        }
    }

    private void CharacterDeath()
    {
        ParseUtility.Analytics.HandlePlayerDeath(body.position, WorldObject.Instance.Definition.displayName, WorldObject.Instance.Definition.GetDifficulty());
        AnalyticsUtility.LogDeath();
        // This slow motion also fails the timeScale >= 1 test in CanPress. RestartLevel sets it
        // back to 1.
        TimeUtil.timeScale = 0.7f;
        body.velocity = Vector3.zero;
        body.gravityScale = 5f;
        body.AddForce(new Vector2(-5f, 7f), ForceMode2D.Impulse);
        // With the collider off and the impulse up and to the left, the body falls through the
        // level.
        boxCollider.enabled = false;
        state = State.Death;
        animator.Death();
        if (accessory) { accessory.Enable(); }
        SpawnManager.Instance.ParticleSystem(EffectType.DeathFX, physics.CenterPosition);
        ParticleSystem hairBurst = SpawnManager.Instance.ParticleSystem(EffectType.HairBurst, physics.CenterPosition);
        hairBurst.startColor = hairColor;
        DoRestart();
    }

    private void DoRestart()
    {
        ApplicationUtil.PlayMusic(WorldObject.Instance.Definition.failSound, 1f, WorldObject.Instance.Definition.musicLoop);        
        Deaths++;
        GameSession.lives.Value--;
        Powerups.RemoveAll();
        // One second while lives remain, 1.8 seconds after the last one.
        float delay = GameSession.lives > 0 ? 1f : 1.8f;
        GameUI.GetScreen<MessageCallout>().Queue("SHAVED!", false, 1.0f, 0.2f, true);
        
        if(GameSession.User.goldenMos.session > 0) {
            GameUI.GetScreen<GameScreen>().activePowerPanel.Hide(false);
            float fountainDelay = GameUI.GetScreen<GameScreen>().PlayCoinFountain(GameSession.User.goldenMos.TotalSession, GameSession.User.goldenMos.Saved);
            // The name string must match RestartLevel. The wait uses whichever is longer, the base
            // delay or the coin fountain.
            Invoke("RestartLevel",Mathf.Max(delay, fountainDelay));
        }
        else
            Invoke("RestartLevel", delay);
    }

    private void RestartLevel()
    {
        TimeUtil.timeScale = 1.0f;
        // With no lives left the progress screen is pushed instead of respawning.
        if (GameSession.lives <= 0) {
            GameUI.GetScreen<ProgressScreen>().Push();
        }
        else
            Respawn();
    }

    private void RespawnAt(Vector3 position)
    {
        SpawnAt(position);

        GameUI.GetScreen<StartPopup>().Show(StartPopup.DisplayType.Default);
        GameUI.GetScreen<GameScreen>().ShowBestProgressIcon();        
    }

    // Event Called
    private void PlayFootstepSound()
    {
        footstepSound.Play();
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Collisions are ignored unless the state is Running or Complete.
        bool hasInput = (controlState & (ControlState.Running | ControlState.Complete)) != 0;
        if (!hasInput) { return; }
        if (LayerUtil.IsObject(layerMasks.terrain, collision.gameObject))
        {
            ContactPoint2D contact = collision.contacts[0];
            // Contacts whose normal is mostly horizontal with negative x count as hitting a wall.
            // Other contacts with upward normals count as ground.
            if (Mathf.Abs(contact.normal.x) > Mathf.Abs(contact.normal.y) && contact.normal.x < 0)
            {
                // Horizontal collision, player's fault for not jumping
                if (Settings.godMode)
                {
                    Vector3 position = transform.position;
                    // In god mode the player is put just past the contact point. It then drops
                    // onto the topmost terrain below the world's maximum height.
                    position.x = contact.point.x + physics.desiredSize.x / 2f;
                    transform.position = position;
                    MoveToGround(new Vector2(position.x, WorldObject.Instance.WorldMax.y));
                } else { OnHitWall(collision.collider); }                
            } else if (contact.normal.y > 0 && CanLand()) {
                // Vertical collision, if we hit something from underneath does not matter, we could be falling or jumping
                MoveToGround(contact.point);
            }
        } else if (LayerUtil.IsObject(layerMasks.hazard, collision.gameObject)) {
            OnHitHazard(collision.collider);
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if (controlState != ControlState.Running) { return; }
        if (LayerUtil.IsObject(layerMasks.terrain, collision.gameObject))
        {
            // If we're grounded and don't have any terrain underneath us starts falling
            if (state == State.Grounded)
            {
                // Falls only when no terrain overlaps the player's bounds, so leaving one piece of
                // ground for an adjacent one keeps the run going.
                if (!raycasts.OverlapArea(physics.TopLeft, physics.BottomRight))
                {
                    Fall();
                }
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (LayerUtil.IsObject(layerMasks.hazard, collider.gameObject)) { OnHitHazard(collider); } 
        else if (LayerUtil.IsObject(layerMasks.bro, collider.gameObject) && IsAirborne()) { 
            Bounce(collider.GetComponent<Bro>());
            collider.GetComponent<Bro>().SetHappy();
        } 
        else if(LayerUtil.IsObject(layerMasks.collectable, collider.gameObject)) { collider.GetComponent<Collectable>().Collect(this, collider); } 
        else if (LayerUtil.IsObject(layerMasks.zone, collider.gameObject)) { collider.GetComponent<TriggerZone>().Trigger(this); }
    }

    private void OnHitHazard(Collider2D hazard)
    {
        // The world's death zone restarts at once, with no death animation, impulse or analytics.
        if (hazard == WorldObject.Instance.deathZone)
        {
            state = State.Death;
            body.velocity = Vector3.zero;
            DoRestart();
        }
        else if (!Settings.godMode)
        {
            // A shield absorbs the hit in place of death. God mode ignores hazards other than the
            // death zone.
            if (Powerups.HasProtectiveShield)
                Powerups.shield.AbsorbHit();
            else
            {
                hurtVoice.Play();
                AudioController.Play("SFX_CollisionEnemy");
                CharacterDeath();
            }
        }

    }

    private void OnHitWall(Collider2D wall)
    {
        collisionVoice.Play();
        collisionSound.Play();
        CharacterDeath();
    }

    /// <summary>
    /// Each transition first clears all triggers and the falling flag, so no leftover trigger fires
    /// a later, wrong transition.
    /// </summary>
    private class PlayerAnimator
    {
        public Animator animator;
        private int jumpHash;
        private int fallHash;
        private int deathHash;
        private int groundHash;
        private int doubleJumpHash;
        private int speedHash;
        private int completeHash;

        public PlayerAnimator(Animator animator)
        {
            this.animator = animator;
            jumpHash = Animator.StringToHash("Jump");
            fallHash = Animator.StringToHash("Falling");
            deathHash = Animator.StringToHash("Death");
            groundHash = Animator.StringToHash("Grounded");
            doubleJumpHash = Animator.StringToHash("DoubleJump");
            speedHash = Animator.StringToHash("Speed");
            completeHash = Animator.StringToHash("Complete");
            Reset();
        }

        public Transform transform
        {
            get { return animator.transform; }
        }

        public void Initialize()
        {
            Reset();
            // Plays the Run state directly, so each spawn starts running whatever state the
            // animator was in.
            animator.Play("Run");
        }
        
        public void SetSpeed(float speed)
        {
            animator.SetFloat(speedHash, speed);
        }
        
        public void Fall()
        {
            animator.SetBool(fallHash, true);
        }
        
        public void Jump(bool doubleJump = false)
        {
            Reset();
            animator.SetTrigger(doubleJump ? doubleJumpHash : jumpHash);
        }
        
        public void Grounded()
        {
            Reset();
            animator.SetTrigger(groundHash);
        }
        
        public void Death()
        {
            Reset();
            animator.SetTrigger(deathHash);
        }

        public void Complete()
        {
            Reset();
            animator.SetTrigger(completeHash);
        }

        public void Reset()
        {
            animator.SetBool(fallHash, false);
            animator.ResetTrigger(groundHash);
            animator.ResetTrigger(jumpHash);
            animator.ResetTrigger(deathHash);
            animator.ResetTrigger(doubleJumpHash);
            animator.ResetTrigger(completeHash);
        }
    }
}

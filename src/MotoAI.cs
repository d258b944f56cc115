/*
 * Drives one motorbike rider, either steered by the player or by AI. Each frame, Update counts
 * down its timers, moves currentSpeed toward speed or nitroSpeed and eases the steering value
 * toward the turn flags. The player reads keys or the accelerometer; the AI picks steering, nitro
 * and attacks from its target, the nearest obstacle and any avoidance. FixedUpdate turns
 * currentSpeed and direction into velocity changes on the Rigidbody. Other objects feed it through
 * SetTarget, AddObstacle, StartAvoiding, Hit and the attack and nitro methods. A fatal Hit sets
 * crashed, after which the bike only drifts forward until crashTimer runs out and the object is
 * destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MotoAI : MonoBehaviour
{

    public GameObject slavaCharacter;
    public Animator _animatorSC;

    public float speed = 20f;
    public float nitroSpeed = 25f;
    public float nitroStock = 5f;
    public float acceleration = 5f;
    public bool AI = false;
    public bool useAccelerometr = false;
    public Transform bike;
    public bool nitro = false;
    private Animator animator;
    /// <summary>
    /// Steering value read by FixedUpdate and sent to the animator; the key and AI ramps keep it
    /// within plus or minus maxSteer, but the accelerometer path does not clamp it.
    /// </summary>
    private float direction = 0f;
    private float maxSteer = 1f;
    private float turningSpeed = 1f;
    private bool turningLeft = false;
    private bool turningRight = false;
    public float currentSpeed;
    /// <summary>
    /// Either 1 or -1; tells the AI which way to pass an obstacle near the middle of the road.
    /// </summary>
    private int decision = 1;
    public GameObject leftWeapon;
    public GameObject leftWeapon2;
    public GameObject rightWeapon;
    public GameObject rightWeapon2;
    /// <summary>
    /// Seconds the weapon objects stay visible; once it reaches zero, Update hides all of them
    /// every frame.
    /// </summary>
    private float timer = 0f;
    /// <summary>
    /// Cooldown before the next attack: 0.5 s for player attacks, 1 s for AI attacks.
    /// </summary>
    private float attackTimer = 0f;
    /// <summary>
    /// Blocks another AI nitro refill until it runs out.
    /// </summary>
    private float nitroTimer = 0f;
    private float crashTimer = 0f;
    private float decisionTimer = 0f;
    private Rigidbody rb;
    private float vel;
    private Camera cam;
    private Transform player;
    private float tilt;
    public int place;
    private bool crashed = false;
    public Transform target;
    public Obstacle firstObstacle;
    /// <summary>
    /// Forward distance, measured along bike.forward, to firstObstacle at the moment it was chosen.
    /// It is not refreshed as the bike moves.
    /// </summary>
    private float firstObstDist;
    private List<Obstacle> obstacles = new List<Obstacle>();
    public bool avoiding = false;
    public Transform avoidingObstacle;
    /// <summary>
    /// Set by Shot and cleared by _SetIdle, so only one shot animation can be pending at a time.
    /// </summary>
    bool _isShot = false;

    // Use this for initialization
    void Start()
    {
        animator = GetComponent<Animator>();

        if (slavaCharacter != null)
            _animatorSC = slavaCharacter.GetComponent<Animator>();

        if (animator == null)
            animator = GetComponentInChildren<Animator>();

        // Turns the second animator layer fully on when the model has one.
        if (animator != null && animator.layerCount >= 2)
            animator.SetLayerWeight(1, 1);
        rb = GetComponent<Rigidbody>();
        if (cam == null)
            cam = GetComponentInChildren<Camera>();
        if (AI && cam != null)
            cam.gameObject.SetActive(false);
        if (AI)
        {
            // AI riders get a base speed up to 2 lower, so they spread out.
            speed += Random.Range(-2f, 0f);
            nitroSpeed += Random.Range(-2f, 2f);
        }
        // Random.Range with ints excludes the upper bound, so this gives 1 - 0 = 1 or 1 - 2 = -1.
        decision = 1 - 2 * Random.Range(0, 2);
        decisionTimer = 3;
        if (GameController.Instance().player != null)
            player = GameController.Instance().player.transform;
    }

    void FixedUpdate()
    {
        // After a crash the Rigidbody is kinematic, so the bike transform is moved forward
        // directly at two thirds of speed.
        if (rb == null || crashed)
        {
            bike.position += bike.forward * speed * Time.deltaTime / 1.5f;
            return;
        }
        var velocity = rb.velocity;
        // Adding these gaps as VelocityChange makes the forward speed equal currentSpeed after the
        // step. For example, currentSpeed 20 and direction 0.5 give a sideways target of 5. The
        // components are applied on world x and z.
        float forward = currentSpeed - Vector3.Dot(velocity, transform.forward);
        float ideal = 0.5f * currentSpeed * direction;
        float steer = ideal - Vector3.Dot(velocity, transform.right);
        rb.AddForce(steer, 0, forward, ForceMode.VelocityChange);

        vel = rb.velocity.magnitude;

        // Pins the bike to height zero whenever it drifts more than 0.01 off it.
        if (Mathf.Abs(transform.position.y) > 0.01f)
        {
            Vector3 newPos = transform.position;
            newPos.y = 0;
            transform.position = newPos;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        else
        {
            leftWeapon.SetActive(false);
            rightWeapon.SetActive(false);
            if (leftWeapon2 != null)
                leftWeapon2.SetActive(false);
            if (rightWeapon2 != null)
                rightWeapon2.SetActive(false);
        }
        if (attackTimer > 0)
        {
            attackTimer -= Time.deltaTime;
        }
        if (nitroTimer > 0)
        {
            nitroTimer -= Time.deltaTime;
        }
        if (crashTimer > 0)
        {
            crashTimer -= Time.deltaTime;
        }
        if (decisionTimer > 0)
        {
            decisionTimer -= Time.deltaTime;
        }
        // A crashed bike skips all driving. When crashTimer expires it destroys itself, and for
        // the player it also reports the failure.
        if (crashed)
        {
            if (crashTimer <= 0)
            {
                Destroy(gameObject);
                if (!AI)
                {
                    GameController.Instance().Fail();
                }
            }
            return;
        }
        // With nitro, speed rises by acceleration per second up to nitroSpeed while nitroStock
        // drains one unit per second. For example, at acceleration 5, going from 20 to 25 takes 1
        // s. Without nitro, speed falls back at the same rate, and any speed at or below speed
        // snaps straight to speed.
        if (nitro && nitroStock > 0)
        {
            if (currentSpeed < nitroSpeed)
            {
                currentSpeed += acceleration * Time.deltaTime;
            }
            else
            {
                currentSpeed = nitroSpeed;
            }
            nitroStock -= Time.deltaTime;
        }
        else if (currentSpeed > speed)
        {
            currentSpeed -= acceleration * Time.deltaTime;
        }
        else
        {
            currentSpeed = speed;
        }
        // Holding a turn moves direction at turningSpeed per second up to maxSteer. Releasing
        // returns it to zero at twice that rate, so from 1 it takes 0.5 s at turningSpeed 1.
        if (turningLeft)
        {
            direction -= turningSpeed * Time.deltaTime;
            if (direction < -maxSteer)
            {
                direction = -maxSteer;
            }
        }
        else if (turningRight)
        {
            direction += turningSpeed * Time.deltaTime;
            if (direction > maxSteer)
            {
                direction = maxSteer;
            }
        }
        else if (direction < 0)
        {
            direction += 2 * turningSpeed * Time.deltaTime;
            if (direction >= 0)
            {
                direction = 0;
            }
        }
        else
        {
            direction -= 2 * turningSpeed * Time.deltaTime;
            if (direction <= 0)
            {
                direction = 0;
            }
        }
        if (!AI)
        {
            if (useAccelerometr)
            {
                var x = Input.acceleration.x;
                // Smooths the tilt, keeping 70% of the old value and adding 30% of three times the
                // new reading. The Lerp then pulls direction toward it, replacing the key-driven
                // ramp.
                tilt = 0.7f * tilt + 0.3f * (3 * x);
                direction = Mathf.Lerp(direction, tilt, 20 * Time.deltaTime);
            }
            else
            {
                if (Input.GetKeyDown(KeyCode.A))
                {
                    turningLeft = true;
                }
                if (Input.GetKeyUp(KeyCode.A))
                {
                    turningLeft = false;
                }
                if (Input.GetKeyDown(KeyCode.D))
                {
                    turningRight = true;
                }
                if (Input.GetKeyUp(KeyCode.D))
                {
                    turningRight = false;
                }
            }
            if (Input.GetKeyDown(KeyCode.LeftShift))
            {
                nitro = true;
            }
            if (Input.GetKeyUp(KeyCode.LeftShift))
            {
                nitro = false;
            }
            // Player attacks show the weapons for 0.35 s and cannot repeat for 0.5 s.
            if (Input.GetKeyDown(KeyCode.LeftArrow) && attackTimer <= 0)
            {
                attackTimer = 0.5f;
                timer = 0.35f;
                leftWeapon.SetActive(true);
                if (leftWeapon2 != null)
                    leftWeapon2.SetActive(true);
                if (animator != null)
                {
                    animator.SetTrigger("AttackLeft");
                }
            }
            if (Input.GetKeyDown(KeyCode.RightArrow) && attackTimer <= 0)
            {
                attackTimer = 0.5f;
                timer = 0.35f;
                rightWeapon.SetActive(true);
                if (rightWeapon2 != null)
                    rightWeapon2.SetActive(true);
                if (animator != null)
                {
                    animator.SetTrigger("AttackRight");
                }
            }
        }
        if (animator != null)
            animator.SetFloat("Direction", direction);
        if (AI)
        {
            // The AI picks a new passing side every 3 seconds.
            if (decisionTimer <= 0)
            {
                decision = 1 - 2 * Random.Range(0, 2);
                decisionTimer = 3;
            }
            if (player != null)
            {
                // An AI rider behind the player, with an empty tank and no active cooldown, gets 5
                // s of nitro and cannot refill again for 20 s.
                if (transform.position.z < player.position.z && nitroTimer <= 0 && nitroStock <= 0)
                {
                    nitroStock = 5;
                    nitroTimer = 20;
                }
            }
            // Target chasing only runs while the nearest obstacle is more than 5 ahead.
            // firstObstDist starts at 0, so this branch is skipped until RemoveObstacle has run at
            // least once.
            if (target != null && firstObstDist > 5)
            {
                var dir = target.position - transform.position;
                // dp is the target's sideways offset in world units, negative to the left. Beyond
                // 1 unit the steer limit grows with the gap: dp -1.5 gives 0.1 + 0.25 = 0.35, and
                // dp -3 gives 1.1, which is clamped to 1.
                var dp = Vector3.Dot(this.bike.right, dir);
                if (dp < -1)
                {
                    maxSteer = 0.1f - (1 + dp) / 2; if (maxSteer > 1) maxSteer = 1;
                    turningLeft = true; turningRight = false;
                }
                else if (dp > 1)
                {
                    maxSteer = 0.1f + (dp - 1) / 2; if (maxSteer > 1) maxSteer = 1;
                    turningLeft = false; turningRight = true;
                }
                else
                {
                    maxSteer = 1;
                    turningLeft = false; turningRight = false;
                }
                // dn is how far ahead the target is; the AI uses nitro while it is more than 0.5
                // ahead.
                var dn = Vector3.Dot(this.bike.forward, dir);
                if (dn > 0.5f)
                {
                    nitro = true;
                }
                else
                {
                    nitro = false;
                }
                // The AI attacks only when the target is less than 1 ahead and within 1 to either
                // side. The sign of dp picks the side, and dp of exactly zero gives no attack.
                if (dn < 1 && dn > 0 && dp > -1 && dp < 1 && attackTimer <= 0)
                {
                    if (dp > 0)
                    {
                        attackTimer = 1;
                        timer = 0.35f;
                        rightWeapon.SetActive(true);
                        if (rightWeapon2 != null)
                            rightWeapon2.SetActive(true);
                        if (animator != null)
                        {
                            animator.SetTrigger("AttackRight");
                        }
                    }
                    if (dp < 0)
                    {
                        attackTimer = 1;
                        timer = 0.35f;
                        leftWeapon.SetActive(true);
                        if (leftWeapon2 != null)
                            leftWeapon2.SetActive(true);
                        if (animator != null)
                        {
                            animator.SetTrigger("AttackLeft");
                        }
                    }
                }
            }
            else
            {
                // With no target, or with an obstacle close ahead, the AI rides straight and uses
                // nitro while stock lasts. It steers around firstObstacle by its world x: below -4
                // it goes right, above 4 it goes left, and in between it follows decision.
                maxSteer = 1;
                turningLeft = false; turningRight = false;
                if (nitroStock > 0)
                {
                    nitro = true;
                }
                else
                {
                    nitro = false;
                }
                if (firstObstacle != null)
                {
                    if (firstObstacle.transform.position.x < -4)
                    {
                        turningLeft = false; turningRight = true;
                    }
                    else if (firstObstacle.transform.position.x > 4)
                    {
                        turningLeft = true; turningRight = false;
                    }
                    else
                    {
                        if (decision < 0)
                        {
                            turningLeft = true; turningRight = false;
                        }
                        else
                        {
                            turningLeft = false; turningRight = true;
                        }
                    }
                }
            }

            // Avoidance runs last, so it overrides the steering chosen above. The AI turns left
            // when the obstacle has a larger x and right otherwise. It stops once the x gap
            // reaches 1 or the z gap exceeds 5.
            if (avoiding && avoidingObstacle != null)
            {
                var dx = avoidingObstacle.transform.position.x - transform.position.x;
                var dz = avoidingObstacle.transform.position.z - transform.position.z;
                maxSteer = 1;
                if (dx > 0)
                {
                    turningLeft = true; turningRight = false;
                }
                else
                {
                    turningLeft = false; turningRight = true;
                }
                if (Mathf.Abs(dx) >= 1 || Mathf.Abs(dz) > 5)
                {
                    turningLeft = false; turningRight = false;
                    StopAvoiding();
                }
            }
        }
    }

    /// <summary>
    /// The first target is kept; later calls are ignored until RemoveTarget is called with that
    /// same transform.
    /// </summary>
    public void SetTarget(Transform _target)
    {
        if (target != null)
            return;
        target = _target;
    }

    public void RemoveTarget(Transform _target)
    {
        if (target != _target)
            return;
        target = null;
    }

    /// <summary>
    /// An l of zero or less crashes the bike. It stops, shifts 2 * d units sideways, goes
    /// kinematic, and is destroyed by Update 2 s later. Any positive l only plays the hit
    /// animation.
    /// </summary>
    public void Hit(float l, int d)
    {
        if (l <= 0f)
        {
            if (animator != null)
            {
                animator.SetTrigger("Crash");
            }
            crashed = true;
            direction = 0;
            currentSpeed = 0;
            crashTimer = 2f;
            if (rb != null)
            {
                transform.position += 2 * d * transform.right;
                rb.isKinematic = true;
            }
        }
        else
        {
            if (animator != null)
            {
                animator.SetTrigger("Hit1");
            }
        }

    }

    /// <summary>
    /// Duplicates are ignored. The nearest obstacle is kept by its projection on bike.forward, so
    /// an obstacle behind the bike has a negative distance and can win.
    /// </summary>
    public void AddObstacle(Obstacle obstacle)
    {
        if (obstacles.Contains(obstacle))
            return;
        obstacles.Add(obstacle);
        var dv = obstacle.transform.position - transform.position;
        var dist = Vector3.Dot(bike.transform.forward, dv);
        if (firstObstacle != null)
        {
            if (dist < firstObstDist)
            {
                firstObstacle = obstacle;
                firstObstDist = dist;
            }
        }
        else
        {
            firstObstacle = obstacle;
            firstObstDist = dist;
        }
    }

    /// <summary>
    /// Rescans the remaining list, skipping destroyed entries. With none left, firstObstacle stays
    /// null and firstObstDist stays 100, which lets target chasing resume. An obstacle 100 or more
    /// ahead is never chosen.
    /// </summary>
    public void RemoveObstacle(Obstacle obstacle)
    {
        if (!obstacles.Contains(obstacle))
            return;
        obstacles.Remove(obstacle);
        firstObstDist = 100;
        firstObstacle = null;
        for (var i = 0; i < obstacles.Count; i++)
        {
            obstacle = obstacles[i];
            if (obstacle == null)
                continue;
            var dv = obstacle.transform.position - transform.position;
            var dist = Vector3.Dot(bike.transform.forward, dv);
            if (dist < firstObstDist)
            {
                firstObstacle = obstacle;
                firstObstDist = dist;
            }
        }
    }

    /// <summary>
    /// Called by name through Invoke 0.33 s after a rider hit trigger; it also re-enables Shot.
    /// </summary>
    void _SetIdle()
    {

        _animatorSC.SetTrigger("Is Idle");
        _isShot = false;
    }

    /// <summary>
    /// Uses the same 0.5 s cooldown and 0.35 s weapon window as the key attack. The rider animator
    /// is only triggered when the bike animator exists.
    /// </summary>
    public void AttackLeft()
    {
        if (attackTimer <= 0)
        {
            attackTimer = 0.5f;
            timer = 0.35f;
            leftWeapon.SetActive(true);
            if (leftWeapon2 != null)
                leftWeapon2.SetActive(true);
            if (animator != null)
            {
                animator.SetTrigger("AttackLeft");

				if (_animatorSC != null)
				{
					// Cancelling first means repeated hits restart the 0.33 s window instead of
					// stacking idle calls.
					CancelInvoke("_SetIdle");
					_animatorSC.SetTrigger("Is Left Hit");
					Invoke("_SetIdle", 0.33f);
				}
            }
        }
    }

    /// <summary>
    /// Mirrors AttackLeft for the right-hand weapons and animations.
    /// </summary>
    public void AttackRight()
    {
        if (attackTimer <= 0)
        {
            attackTimer = 0.5f;
            timer = 0.35f;
            rightWeapon.SetActive(true);
            if (rightWeapon2 != null)
                rightWeapon2.SetActive(true);
            if (animator != null)
            {
                animator.SetTrigger("AttackRight");
				if (_animatorSC != null)
				{
					CancelInvoke("_SetIdle");
					_animatorSC.SetTrigger("Is Right Hit");
					Invoke("_SetIdle", 0.33f);
				}
            }
        }
    }

    /// <summary>
    /// Only sets the flag. The AI branch of Update reassigns nitro every frame, and for the player
    /// the Shift key handling can overwrite it.
    /// </summary>
    public void Nitro(bool n)
    {
        nitro = n;
    }

    /// <summary>
    /// Read only by the AI branch of Update, which steers away and calls StopAvoiding itself once
    /// clear.
    /// </summary>
    public void StartAvoiding(Transform obstacle)
    {
        avoiding = true;
        avoidingObstacle = obstacle;
        return;
    }

    public void StopAvoiding()
    {
        avoiding = false;
        avoidingObstacle = null;
        return;
    }

    /// <summary>
    /// Plays animations only: no cooldown and no weapons. _isShot is set only when _animatorSC
    /// exists, so without it repeated calls are never blocked.
    /// </summary>
    public void Shot()
    {
        if (_isShot)
            return;

        if (animator != null)
        {
            animator.SetTrigger("AttackShot");

            animator.SetTrigger("AttackRight");
        }

        if (_animatorSC != null)
        {
            _isShot = true;
            CancelInvoke("_SetIdle");
            _animatorSC.SetTrigger("Is Right Hit");
            Invoke("_SetIdle", 0.33f);
        }
    }

    /// <summary>
    /// Only switches the animation; speed and steering keep updating.
    /// </summary>
    public void Finish()
    {
        if (animator != null)
        {
            animator.SetTrigger("Ride");
        }
    }
}

/*
 * Runs a networked first-person player: for the local owner it reads input, turns body and camera,
 * drives a Rigidbody for walking, sprinting, double jumping, lunging and grappling, bobs the
 * weapon, and tracks health. Update gathers input and sets flags such as isJumping, isLunging and
 * isSprinting, and FixedUpdate consumes those flags to push the body. Copies owned by other
 * clients turn off their camera rig and skip all of this. Swing start, stop and rope drawing go
 * through RPCs whose bodies act only on the owner. Death respawns a player through Manager before
 * destroying this object.
 */
using Photon.Pun;
using UnityEngine;
using TMPro;

namespace Com.Norvotec.BioRunner
{  
    public class PlayerController : MonoBehaviourPunCallbacks
    {
        #region Variables
        //movement
        Manager manager;
        /// <summary>
        /// Base walk speed. FixedUpdate multiplies it by Time.deltaTime to build the target
        /// velocity, so with the default 0.02 s fixed step a value of 500 gives a 10 units/s
        /// target.
        /// </summary>
        public float movementSpeed;
        const float SPRINT_MULTIPLIER = 1.5f;
        const float CROUCH_MULTIPLIER = 0.8f;
        /// <summary>
        /// Speed used to build the target velocity: movementSpeed, movementSpeed × 1.5 while
        /// sprinting, or _lungeSpeed during a lunge.
        /// </summary>
        float currentSpeed;

        /// <summary>
        /// Replaces currentSpeed while swinging, with the same Time.deltaTime scaling.
        /// </summary>
        public float _swingSpeed = 500f;

        /// <summary>
        /// Second jump charge. Together with jumpCounter it makes the double jump, and it is
        /// refilled on landing and by each grapple that attaches.
        /// </summary>
        bool _grappleJump = true;

        public float _lungeForce = 10f;
        public float _lungeSpeed = 400f;
        /// <summary>
        /// isLunging stays set for _lungeDuration seconds, through Invoke of resetLunge.
        /// </summary>
        public float _lungeDuration = 0.15f;
        public float _lungeCooldown = 1.5f;
        /// <summary>
        /// Seconds left before another lunge. It is set when the impulse fires, not on key press,
        /// and updateMovement counts it down in frame time.
        /// </summary>
        public float _lungeCooldownTimer;


        /// <summary>
        /// Added in a single FixedUpdate with the default ForceMode.Force, so the resulting jump
        /// depends on the physics step and the body's mass.
        /// </summary>
        float jumpForce;
        /// <summary>
        /// 1 while the ground jump is available, 0 once it is used.
        /// </summary>
        float jumpCounter;
        const float DEFAULT_JUMP_FORCE = 600f;
        const float SPRINT_JUMP_FORCE = 700f;
        bool canDoubleJump;

        bool isMovingForward = false;
        bool _isMovingBackward = false;
        bool isGrounded = false;
        bool isJumping = false;
        bool isSprinting = false;
        bool isLunging = false;
        float groundedCooldown = 0;

        bool isAiming = false;

        //cam
        public float mouseSensitivity;
        [Header("pov cam and related")]
        public Camera povCam;
        public GameObject cameraParent;
        public Transform povCamTransform;
        /// <summary>
        /// Camera's starting local rotation. A pitch step is accepted only while the result stays
        /// under MAX_ANGLE degrees from it.
        /// </summary>
        private Quaternion povCamCenter;
        /// <summary>
        /// Read once in Start. Aim and sprint FOVs are multiples of it, so a base of 60 widens to
        /// 72 while sprinting or airborne.
        /// </summary>
        float baseFOV;
        const float AIM_FOV_MULTIPLIER = 0.8f;
        const float SPRINT_FOV_MULTIPLIER = 1.2f;
        const float MAX_ANGLE = 85;

        [Header("ground check")]
        public LayerMask ground;
        /// <summary>
        /// The player counts as grounded when a 0.1-unit downward ray from this point hits a layer
        /// in ground.
        /// </summary>
        public Transform groundDetector;

        //other components
        public Transform player;
        Rigidbody rig;

        bool isAlive = true;

        //damageables
        public float _maxHealth = 100;
        float _currentHealth;
        /// <summary>
        /// Found by scene path only for the owner; remote copies leave these UI references unset.
        /// </summary>
        Transform _healthBarUI;
        TextMeshProUGUI _ammoCountUI;

        #region grapple stuff
        LineRenderer lineRenderer;
        Vector3 grapplePoint;
        public LayerMask Grappleable;
        public Transform releasePoint;
        public Transform grappleCamera;
        /// <summary>
        /// Grapple ray length in world units.
        /// </summary>
        const float MAX_DISTANCE = 20f;
        /// <summary>
        /// Exists only while swinging; drawRope checks for it before drawing.
        /// </summary>
        SpringJoint joint;
        #endregion

        bool isSwinging = false;

        [Header("weapon stuff")]
        public Transform weapon;
        public Transform weaponParent;

        Vector3 targetWeaponBobPosition;
        Vector3 weaponParentOrigin;
        /// <summary>
        /// Phase counters for headBob. Each advances at its own rate in FixedUpdate, so idle,
        /// walking and sprinting bob at different speeds.
        /// </summary>
        float movementCounter;
        float idleCounter;
        float sprintingCounter;

        Weapon _weaponScript;

        public GameObject _damageNumbers;
        #endregion

        void Start()
        {
            // Needs a scene object named exactly Manager with a Manager component; respawning and
            // the P key depend on it.
            manager = GameObject.Find("Manager").GetComponent<Manager>();

            _weaponScript = GetComponent<Weapon>();

            // Only the owner keeps its camera rig active, so other clients see this player without
            // its camera.
            cameraParent.SetActive(photonView.IsMine);
            if (!photonView.IsMine)
            {
                gameObject.layer = 12;
            }

            // Turns off the scene's main camera so the pov camera renders instead.
            if (Camera.main)
                Camera.main.enabled = false;
            
            baseFOV = povCam.fieldOfView;

            povCamCenter = povCamTransform.localRotation;
            rig = GetComponent<Rigidbody>();
            Cursor.lockState = CursorLockMode.Locked;
            currentSpeed = movementSpeed;
            jumpForce = DEFAULT_JUMP_FORCE;

            // Rest position that the bob target is offset from, and that the weapon eases back to.
            weaponParentOrigin = weaponParent.localPosition;

            _currentHealth = _maxHealth;

            // HUD lookups by name. If either object is missing, Find returns null and the chained
            // call throws.
            if (photonView.IsMine)
            {
                _healthBarUI = GameObject.Find("HUD/Health/HealthBar").transform;
                _ammoCountUI = GameObject.Find("Ammo/AmmoCount").GetComponent<TextMeshProUGUI>();
                updateHealthBar();
            }

            lineRenderer = GetComponent<LineRenderer>();
        }

        void Update()
        {
            if (photonView.IsMine)
            {
                // U applies 25 damage to this player through the same path as hits.
                if (Input.GetKeyDown(KeyCode.U))
                    takeDamage(25f, false);

                // P asks Manager for another enemy on this client, whether or not it is the
                // master.
                if (Input.GetKeyDown(KeyCode.P))
                    manager.spawnEnemy();

                updateLook();
                updateMovement();
                updateHealthBar();

                _weaponScript.refreshAmmo(_ammoCountUI);

                // Falling below y = -5 deals the full max health, so the player dies and respawns.
                if (player.transform.position.y < -5)
                {
                    takeDamage(_maxHealth, false);
                }
            }
        }

        private void LateUpdate()
        {
            if (photonView.IsMine)
            {
                // Sent to all clients every frame, but drawRope acts only where photonView.IsMine.
                // Running in LateUpdate draws the rope after this frame's movement.
                photonView.RPC("drawRope", RpcTarget.All);
            } 
            
        }

        #region movement
        void FixedUpdate()
        {
            if (photonView.IsMine)
            {
                if (isAlive)
                {
                    float hMove = Input.GetAxisRaw("Horizontal");
                    float vMove = Input.GetAxisRaw("Vertical");

                    // Grounded is tested again here, at the physics rate.
                    isGrounded = Physics.Raycast(groundDetector.position, Vector3.down, 0.1f, ground);

                    // GetAxisRaw gives -1, 0 or 1 for keys, so exact comparisons work. An analog
                    // value in between counts as neither forward nor backward.
                    if (vMove == 1)
                    {
                        isMovingForward = true;
                        _isMovingBackward = false;
                    }
                    else if (vMove == -1)
                    {
                        isMovingForward = false;
                        _isMovingBackward = true;
                    }
                    else
                    {
                        isMovingForward = false;
                        _isMovingBackward = false;
                    }

                    if(isJumping)
                    {
                        //sets y velocity to 0 so its less floaty
                        Vector3 velocity = rig.velocity;
                        velocity.y = 0;
                        rig.velocity = velocity;

                        rig.AddForce(Vector3.up * jumpForce);
                        // Clearing the flag here makes each accepted press add the jump force in
                        // one step only.
                        isJumping = false;
                    }

                    // The cooldown starts with the push, so the impulse is added in one physics
                    // step only.
                    if (isLunging && _lungeCooldownTimer <= 0)
                    {
                        _lungeCooldownTimer = _lungeCooldown;
                        // Uses the camera's forward, so looking upward lunges upward too.
                        Vector3 ForceDirection = povCamTransform.forward * _lungeForce;

                        rig.AddForce(ForceDirection, ForceMode.Impulse);
                        // resetLunge clears isLunging after _lungeDuration seconds. Until then the
                        // input velocity below is not applied, so the impulse carries the body.
                        Invoke("resetLunge", _lungeDuration);
                    }

                    //changing FOV
                    if (!isSprinting && isGrounded)
                    {
                        // Each lerp with factor deltaTime × 8 closes about 16% of the remaining
                        // gap per 0.02 s step, so the FOV eases toward its target instead of
                        // snapping.
                        if (isAiming)
                        {
                            povCam.fieldOfView = Mathf.Lerp(povCam.fieldOfView, baseFOV * _weaponScript._weaponData._adsFOVMultiplier, Time.deltaTime * 8f);
                        }
                        else
                        {
                            povCam.fieldOfView = Mathf.Lerp(povCam.fieldOfView, baseFOV, Time.deltaTime * 8f);
                        }
                    }
                    else
                    {
                        // Reached while sprinting or while not grounded, so jumping also widens
                        // the view to baseFOV × 1.2.
                        povCam.fieldOfView = Mathf.Lerp(povCam.fieldOfView, baseFOV * SPRINT_FOV_MULTIPLIER, Time.deltaTime * 8f);
                    }

                    //headbob
                    if (!isAiming && !isLunging && !isJumping)
                    {
                        // Each branch sets the bob target through headBob, then eases the weapon
                        // toward it. Sprinting has both the fastest counter and the fastest lerp.
                        if (isSprinting)
                        {
                            headBob(sprintingCounter, 0.035f, 0.035f);
                            sprintingCounter += Time.deltaTime * 5f;

                            weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, targetWeaponBobPosition, Time.deltaTime * 10f);
                        }
                        else if (hMove == 0 && vMove == 0)
                        {
                            headBob(idleCounter, 0.025f, 0.025f);
                            idleCounter += Time.deltaTime;

                            weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, targetWeaponBobPosition, Time.deltaTime * 2f);

                        }
                        else
                        {
                            headBob(movementCounter, 0.03f, 0.03f);
                            movementCounter += Time.deltaTime * 3f;

                            weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, targetWeaponBobPosition, Time.deltaTime * 6f);
                        }
                    }
                    else
                    {
                        // While aiming, lunging or jumping, the weapon eases back to its rest
                        // position instead of bobbing.
                        weaponParent.localPosition = Vector3.Lerp(weaponParent.localPosition, weaponParentOrigin, Time.deltaTime * 6f);
                    }

                    //clamping (diagonal) speed
                    Vector3 playerSpeed = new Vector3(hMove, 0f, vMove);
                    // (1, 0, 1) becomes about (0.71, 0, 0.71), so diagonal input is no faster than
                    // straight input.
                    playerSpeed.Normalize();

                    //converting speed from local to worldspace
                    Vector3 newVelocity = transform.TransformDirection(playerSpeed) * currentSpeed * Time.deltaTime;

                    // While swinging, _swingSpeed replaces currentSpeed in the target velocity.
                    if (isSwinging)
                        newVelocity = transform.TransformDirection(playerSpeed) * _swingSpeed * Time.deltaTime;

                    //adding physics velocity to Y axis so Y axis is unaffected by speed changes
                    newVelocity.y = rig.velocity.y;

                    //allowing velocity to be added to rigidbody
                    if (!isLunging)
                    {
                        // Input velocity is blended in only when not lunging, so the lunge impulse
                        // is not overwritten for its duration.
                        if (hMove != 0 || vMove != 0)
                        {
                            // While swinging, forward or sideways input leaves the velocity to the
                            // spring joint; only input that includes backward steers.
                            if (isSwinging && !_isMovingBackward)
                            {

                            }
                            else
                            {
                                // A factor of deltaTime × 15 (0.3 per 0.02 s step) keeps some
                                // momentum. Y was copied from the rigidbody, so gravity is
                                // untouched.
                                rig.velocity = Vector3.Lerp(rig.velocity, newVelocity, Time.deltaTime * 15f);
                            }
                        }
                        else
                        {
                            // With no input, speed decays only on the ground, on all three axes;
                            // in the air the momentum is kept.
                            if (isGrounded)
                            {
                                rig.velocity = Vector3.Lerp(rig.velocity, new Vector3(0, 0, 0), Time.deltaTime * 4f);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region camera
        void updateLook()
        {
            //rotate the rb
            float horizontalLook = Input.GetAxis("Mouse X") * mouseSensitivity * Time.deltaTime;
            // Mouse X yaws the player transform, while Mouse Y below pitches only the camera.
            Quaternion horizontalRot = Quaternion.AngleAxis(horizontalLook, Vector3.up);
            Quaternion headRotation = player.localRotation * horizontalRot;

            //rotate the camera
            float verticalLook = Input.GetAxis("Mouse Y") * mouseSensitivity * Time.deltaTime;
            Quaternion verticalRot = Quaternion.AngleAxis(verticalLook, -Vector3.right);
            Quaternion camRotation = povCamTransform.localRotation * verticalRot;
            //apply them to the actual transform
            player.localRotation = headRotation;

            // A pitch step that would reach 85° from the start rotation is dropped, not clamped,
            // so the view stops just short of the limit.
            if (Quaternion.Angle(povCamCenter, camRotation) < MAX_ANGLE)
            {
                povCamTransform.localRotation = camRotation;
            }

            //apply cam tilt to weapon
            weapon.rotation = Quaternion.Euler(povCamTransform.rotation.eulerAngles.x, povCamTransform.rotation.eulerAngles.y, weapon.rotation.eulerAngles.z);

            if (Input.GetKey(Controls.aimDownSightKey))
            {
                isAiming = true;
            }
            else
            {
                isAiming = false;
            }
        }
        #endregion

        #region update movement
        void updateMovement()
        {
            if (isAlive)
            {
                //getting input keys
                bool jump = Input.GetKeyDown(Controls.jumpKey);
                // GetKeyDown makes sprint a toggle on each press rather than a held key.
                bool sprint = Input.GetKeyDown(Controls.sprintKey);
                bool lunge = Input.GetKeyDown(Controls.lungeKey);
                bool swing = Input.GetKeyDown(Controls.swingKey);
                
                isGrounded = Physics.Raycast(groundDetector.position, Vector3.down, 0.1f, ground);

                //resetting conditions
                if(isGrounded && jumpCounter != 1)
                {
                    // The !isJumping check avoids refilling on the frame a jump is queued, since
                    // the body is still on the ground until FixedUpdate pushes it.
                    if (!isJumping)
                    {
                        jumpCounter = 1;
                        _grappleJump = true;
                    }
                }

                //these if statements are what allow for double jumping
                if (jump)
                {
                    if(!isSwinging)
                    {
                        // From the ground, the first press spends jumpCounter, the second spends
                        // _grappleJump, and a third press finds both empty.
                        if (jumpCounter > 0)
                        {
                            jumpCounter = 0;
                            isJumping = true;
                        }
                        else if (jumpCounter == 0 && _grappleJump)
                        {
                            _grappleJump = false;
                            isJumping = true;
                        }
                        else
                        {
                            isJumping = false;
                            _grappleJump = false;
                        }
                    }
                }

                if (lunge)
                {
                    if (_lungeCooldownTimer <= 0)
                    {
                        if (!isSwinging)
                        {
                            isLunging = true;
                            currentSpeed = _lungeSpeed;
                        }
                    }
                }

                if (_lungeCooldownTimer > 0)
                {
                    // Counted down in frame time here while FixedUpdate tests it. With the field's
                    // initial 1.5, the next lunge is possible 1.5 s after the impulse.
                    _lungeCooldownTimer -= Time.deltaTime;
                }

                // Speed and sprint changes are skipped during a lunge, so only resetLunge restores
                // the speed.
                if(!isLunging)
                { 
                    //changing basics
                    if (!isSprinting)
                    {
                        currentSpeed = movementSpeed;
                        jumpForce = DEFAULT_JUMP_FORCE;
                    }

                    // Releasing forward or starting to aim cancels a sprint.
                    if (!isMovingForward || isAiming)
                    {
                        currentSpeed = movementSpeed;
                        jumpForce = DEFAULT_JUMP_FORCE;
                        isSprinting = false;
                    }

                    //sprint
                    if (sprint && isGrounded)
                    {
                        // Pressing sprint while sprinting turns it off. Turning it on needs
                        // forward input, ground contact and no queued jump.
                        if (!isSprinting)
                        {
                            if (isMovingForward && !isJumping)
                            {
                                isAiming = false;
                                currentSpeed = movementSpeed * SPRINT_MULTIPLIER;
                                jumpForce = SPRINT_JUMP_FORCE;

                                isSprinting = true;
                            }
                        }
                        else
                        {
                            currentSpeed = movementSpeed;
                            jumpForce = DEFAULT_JUMP_FORCE;
                            isSprinting = false;
                        }
                    }

                    if (swing)
                    {
                        if (!isSwinging)
                        {
                            // The RPC reaches all clients, but startSwing and stopSwing act only
                            // for the owner.
                            photonView.RPC("startSwing", RpcTarget.All);
                        }
                        else if (isSwinging)
                        {
                            photonView.RPC("stopSwing", RpcTarget.All);
                            // Leaves only the _grappleJump charge, so a released swing grants
                            // exactly one air jump.
                            if (_grappleJump)
                                jumpCounter = 0;
                        }
                    }
                }
            }
        }
        #endregion

        void headBob(float z, float xIntensity, float yIntensity)
        {
            // Cos(z) for x and Sin(2z) for y trace a figure-eight as z grows. At z = 0 the offset
            // is (xIntensity, 0).
            targetWeaponBobPosition = weaponParentOrigin + new Vector3(Mathf.Cos(z) * xIntensity, Mathf.Sin(z * 2) * yIntensity, 0);
        }

        void resetLunge()
        {
            isLunging = false;

            currentSpeed = movementSpeed;

            while(rig.velocity.magnitude > 10)
            {
                rig.velocity = Vector3.Lerp(rig.velocity, new Vector3(0, 0, 0), Time.deltaTime * 4f);
            }
        }

        void updateHealthBar()
        {
            // Scales the bar's x to the health fraction, so 75 of 100 gives 0.75, easing there at
            // deltaTime × 8 from each call.
            float _healthRatio = _currentHealth / _maxHealth;
            _healthBarUI.localScale = Vector3.Lerp(_healthBarUI.localScale, new Vector3(_healthRatio, 1, 1), Time.deltaTime * 8f);
        }

         [PunRPC]
            public void takeDamage(float damage, bool critical)
            {
                // Runs as an RPC on every client, but only the owner changes health.
                if(photonView.IsMine)
                {
                    _currentHealth -= damage;

                    updateHealthBar();

                    // At zero health or below, the owner spawns a new player through Manager, then
                    // destroys this networked object for every client.
                    if (_currentHealth <= 0)
                    {
                        rig.constraints = RigidbodyConstraints.None;
                        manager.spawnPlayer();
                        PhotonNetwork.Destroy(gameObject);
                    }

                }
            }

        [PunRPC]
        void startSwing()
        {
            if (photonView.IsMine)
            {
                RaycastHit hit;
                // A grapple attaches only when the camera ray hits a Grappleable layer within 20
                // units; a miss leaves all state unchanged.
                if (Physics.Raycast(grappleCamera.position, grappleCamera.forward, out hit, MAX_DISTANCE, Grappleable))
                {
                    isSwinging = true;
                    _grappleJump = true;
                    grapplePoint = hit.point;
                    joint = player.gameObject.AddComponent<SpringJoint>();
                    joint.autoConfigureConnectedAnchor = false;
                    // With no connected body, connectedAnchor is a world-space point, so the rope
                    // pins to the hit location.
                    joint.connectedAnchor = grapplePoint;

                    float distanceFromPoint = Vector3.Distance(player.position, grapplePoint);

                    // Slack range is set from the starting distance: at 10 units the spring holds
                    // between 2.5 and 8, so attaching at once pulls the player about 2 units in.
                    joint.maxDistance = distanceFromPoint * 0.8f;
                    joint.minDistance = distanceFromPoint * 0.25f;

                    joint.spring = 10f;
                    joint.damper = 5f;
                    joint.massScale = 4f;

                    // Two points turn the rope line on; stopSwing sets the count to 0 to hide it.
                    lineRenderer.positionCount = 2;
                }
            }
        }
            
        [PunRPC]
        void stopSwing()
        {
            if (photonView.IsMine)
            {
                isSwinging = false;
                lineRenderer.positionCount = 0;
                // Removing the joint frees the player, and drawRope then stops at its joint check.
                Destroy(joint);
            }
        }

        [PunRPC]
        void drawRope()
        {
            if (photonView.IsMine)
            {
                if (!joint) return;
                lineRenderer.SetPosition(0, releasePoint.position);
                lineRenderer.SetPosition(1, grapplePoint);
            }
        }
    }
}

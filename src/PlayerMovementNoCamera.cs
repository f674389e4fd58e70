/*
 * Moves the local player's CharacterController from axis input, with gravity, a jump that allows a
 * grace period, and rotation toward the direction of travel. It teleports the player back if they
 * fall below a fixed height. Every frame the local player sends input magnitude, grounded state,
 * jump state and velocity to the server through Commands into SyncVars, and also to
 * SyncVarPlayerAnimationState. ySpeed carries vertical speed from frame to frame. The two nullable
 * timestamps let a jump press or a grounded moment still count for jumpButtonGracePeriod seconds
 * afterward.
 */
using Mirror;


using UnityEngine;

[RequireComponent(typeof(SyncVarPlayerAnimationState))] 
[RequireComponent(typeof(NetworkTransform))]
[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(LobbyClient))]
public class PlayerMovementNoCamera : NetworkBehaviour
{
    [Header("Movement")]
    public float maximumSpeed = 5;
    public int RotationSpeed = 650;
    public float JumpSpeed = 5;
    public float jumpButtonGracePeriod = .2f;
    /// <summary>
    /// Vertical speed kept between frames. Gravity is added every frame, and it is reset to -0.5
    /// while the player is within the grounded grace period.
    /// </summary>
    public float ySpeed = -.5f;
    
    public bool checkFallingOff = true;
    
    [Header("Animation")]
    public bool SyncAnimation = true;
    public bool ServerSideAnimation;
    
    [Header("SyncVars")]
    [SyncVar]
    public float AnimatorInputMagnitude;  
    [SyncVar]
    public bool AnimatorIsJumping;
    [SyncVar]
    public Vector3 AnimatorVelocity;
    [SyncVar]
    public bool AnimatorIsGrounded;
    
    private float? lastGroundedTime;
    private float? jumpButtonPressedTime;
    /// <summary>
    /// Step offset read in Awake. It is restored while the player is near the ground and set to
    /// zero while airborne.
    /// </summary>
    private float orgininalStepOffset;

    private CharacterController characterController;
    private SyncVarPlayerAnimationState syncPlayerAnimation;
    private NetworkIdentity networkIdentity;
    
    private void Awake() {
        characterController = GetComponent<CharacterController>();
        syncPlayerAnimation = GetComponent<SyncVarPlayerAnimationState>();
        networkIdentity = GetComponent<NetworkIdentity>();
        orgininalStepOffset = characterController.stepOffset;
    }
    private void Start() {
    }
    private void Update()
    {
        // Only the owning client reads input and moves this object.
        if (!isLocalPlayer) return;

        //manual key input
        float horizontalInput = Input.GetAxis("Horizontal");
        float verticalInput = Input.GetAxis("Vertical");
        if (LobbyChat.chatOpen) {
            horizontalInput = 0;
            verticalInput = 0;
        }

        Vector3 movementDirection = new Vector3(horizontalInput, 0, verticalInput);
        // The clamp keeps diagonal input from going above 1. For example, (1,0,1) has magnitude
        // about 1.41, which clamps to 1 and gives speed 5 with the default maximumSpeed.
        float inputMagnitude = Mathf.Clamp01(movementDirection.magnitude);
        
        bool isGrounded = characterController.isGrounded;
        updateAnimatorInputMagnitude(inputMagnitude);
        updateIsGrounded(isGrounded);
        
        syncPlayerAnimation.OnInputMagnitudeChange(inputMagnitude);
        syncPlayerAnimation.OnGroundChange(isGrounded);
        
        float speed = inputMagnitude * maximumSpeed; 
        
        // Normalizing after the magnitude is taken keeps direction separate from speed, so moving
        // diagonally is not faster.
        movementDirection.Normalize();
        

        ySpeed += Physics.gravity.y * Time.deltaTime;

        if (isGrounded)
        {   
            lastGroundedTime = Time.time;
        }

        if (Input.GetButtonDown("Jump")) {
            jumpButtonPressedTime = Time.time;
        }

        
        // If a timestamp is null, the lifted subtraction is null and the comparison is false. So
        // after a jump clears lastGroundedTime, this branch is skipped until the player is
        // grounded again. Example: last grounded at 10.0, now 10.15, grace 0.2: 0.15 <= 0.2, so
        // the player still counts as grounded.
        if (Time.time - lastGroundedTime <= jumpButtonGracePeriod) {
            characterController.stepOffset = orgininalStepOffset;
            ySpeed = -0.5f;
            
            //updateAnimator
            bool isJumping = Time.time - jumpButtonPressedTime <= jumpButtonGracePeriod;
            updateAnimatorIsJumping(isJumping);
            syncPlayerAnimation.OnJumpChange(isJumping);
            
            if (isJumping) {
                ySpeed = JumpSpeed;
                // Clearing both timestamps stops the same press or ground contact from starting
                // another jump on later frames.
                jumpButtonPressedTime = null;
                lastGroundedTime = null;
            }
            
        }else
        {
            // With zero step offset, the controller does not climb step-height edges while
            // airborne.
            characterController.stepOffset = 0;
        }

        Vector3 velocity = movementDirection * speed;
        velocity.y += ySpeed;

        updateAnimatorVelocity(velocity);
        syncPlayerAnimation.OnVelocityChange(velocity);
        
        characterController.Move(velocity * Time.deltaTime);

        if (movementDirection != Vector3.zero) {
            Quaternion toRotation = Quaternion.LookRotation(movementDirection, Vector3.up);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, toRotation, RotationSpeed * Time.deltaTime);
        }
        
        //call falling off
        if(checkFallingOff)
            FallingOff();
    }
    
    /// <summary>
    /// Update calls these Commands every frame. Each one only stores its argument in a SyncVar,
    /// which Mirror then sends to clients.
    /// </summary>
    [Command]
    void updateIsGrounded(bool isGrounded) {
        AnimatorIsGrounded = isGrounded;
    }

    [Command]
    void updateAnimatorInputMagnitude(float inputmagnitude) {
        AnimatorInputMagnitude = inputmagnitude;
        
    }
    
    [Command]
    void updateAnimatorVelocity(Vector3 velocity) {
        AnimatorVelocity = velocity;
    }
    
    [Command]
    void updateAnimatorIsJumping(bool isJumping) {
        AnimatorIsJumping=isJumping;
    }
    
    private void FallingOff()
    {
        // Below y = -50 the player is moved to (0, 2, -20). The controller is disabled around the
        // move so it does not overwrite the new position.
        if(transform.position.y < -50)
        {
            characterController.enabled = false;
            gameObject.transform.position = new Vector3(0, 2, -20);
            characterController.enabled = true;
        }
    }
}

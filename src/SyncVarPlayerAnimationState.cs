/*
 * Keeps a player's animation values in SyncVar fields that the server sends to clients; each
 * On...Change method passes a value that differs from its field to a Command, which sets the field
 * on the server's copy.
 */
using Mirror;
using UnityEngine;

/// <summary>
/// The local player's animation state, shared with every client through the server.
/// </summary>
public class SyncVarPlayerAnimationState : NetworkBehaviour
{
    [SyncVar] public float inputMagnitude;
    [SyncVar] public bool isGrounded;
    [SyncVar] public bool isJumping;
    [SyncVar] public Vector3 velocity;

    public void OnInputMagnitudeChange(float value)
    {
        // Skipping an unchanged value saves a Command message; until the server's update comes
        // back, the same new value can be sent again.
        if (value != inputMagnitude) SetInputMagnitude(value);
    }

    public void OnGroundChange(bool value)
    {
        if (value != isGrounded) SetGrounded(value);
    }

    public void OnJumpChange(bool value)
    {
        if (value != isJumping) SetJumping(value);
    }

    public void OnVelocityChange(Vector3 value)
    {
        if (value != velocity) SetVelocity(value);
    }

    [Command]
    private void SetInputMagnitude(float value)
    {
        inputMagnitude = value;
    }

    [Command]
    private void SetGrounded(bool value)
    {
        isGrounded = value;
    }

    [Command]
    private void SetJumping(bool value)
    {
        isJumping = value;
    }

    [Command]
    private void SetVelocity(Vector3 value)
    {
        velocity = value;
    }
}

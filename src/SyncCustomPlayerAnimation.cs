using UnityEngine;

/// <summary>
/// Sets the model's animator parameters from the shared animation state each frame.
/// </summary>
public class SyncCustomPlayerAnimation : MonoBehaviour
{
    public Animator animator;
    public SyncVarPlayerAnimationState SyncVarAnimationReference;

    private void Update()
    {
        animator.SetFloat("InputMagnitude", SyncVarAnimationReference.inputMagnitude);
        animator.SetBool("IsGrounded", SyncVarAnimationReference.isGrounded);
        animator.SetBool("IsJumping", SyncVarAnimationReference.isJumping);
        animator.SetFloat("VelocityY", SyncVarAnimationReference.velocity.y);
    }
}

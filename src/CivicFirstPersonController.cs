/*
 * Drives a first-person rig from mouse and keyboard: the mouse yaws the body and pitches a
 * separate camera pivot, and the move keys walk relative to where the body faces. Escape toggles
 * the cursor lock, and looking only works while the cursor is locked. With a CharacterController
 * present, gravity and collisions apply, and a fall below a fixed height teleports the rig back to
 * where it started.
 */
using UnityEngine;

namespace Melredor.UnityXR
{
    public sealed class CivicFirstPersonController : MonoBehaviour
    {
        public float MoveSpeed = 7f;
        public float MouseSensitivity = 2.2f;
        public Transform CameraPivot;
        /// <summary>
        /// Accumulated look-up/down angle in degrees, clamped to ±65 and applied only to
        /// CameraPivot so the body never tilts.
        /// </summary>
        float pitch;
        CharacterController controller;
        float verticalVelocity;
        /// <summary>
        /// Captured once in Start and used as the respawn point after a fall.
        /// </summary>
        Vector3 spawnPosition;
        Quaternion spawnRotation;

        void Start()
        {
            controller = GetComponent<CharacterController>();
            spawnPosition = transform.position;
            spawnRotation = transform.rotation;
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Flipping the lock also flips cursor visibility, so an unlocked cursor is shown
                // and look input is ignored below.
                Cursor.lockState = Cursor.lockState == CursorLockMode.Locked ? CursorLockMode.None : CursorLockMode.Locked;
                Cursor.visible = Cursor.lockState != CursorLockMode.Locked;
            }
            if (Cursor.lockState == CursorLockMode.Locked)
            {
                transform.Rotate(Vector3.up, Input.GetAxis("Mouse X") * MouseSensitivity);
                pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * MouseSensitivity, -65f, 65f);
                if (CameraPivot != null) CameraPivot.localRotation = Quaternion.Euler(pitch, 0f, 0f);
            }
            // Normalizing keeps diagonal movement at the same speed as straight movement.
            var desired = new Vector3(Input.GetAxisRaw("Horizontal"), 0f, Input.GetAxisRaw("Vertical")).normalized;
            var delta = transform.TransformDirection(desired) * (MoveSpeed * Time.deltaTime);
            // Without a CharacterController the rig just translates, with no gravity or collision.
            if (controller == null)
            {
                transform.position += delta;
                return;
            }
            // While grounded, falling speed resets to a small downward value instead of growing
            // every frame, which keeps the controller pressed against the floor.
            if (controller.isGrounded && verticalVelocity < 0f) verticalVelocity = -0.5f;
            verticalVelocity += Physics.gravity.y * Time.deltaTime;
            delta.y = verticalVelocity * Time.deltaTime;
            controller.Move(delta);
            if (transform.position.y < -8f)
            {
                // The controller is disabled around the teleport because an enabled
                // CharacterController can override a direct position change.
                controller.enabled = false;
                transform.SetPositionAndRotation(spawnPosition, spawnRotation);
                verticalVelocity = 0f;
                controller.enabled = true;
            }
        }
    }
}

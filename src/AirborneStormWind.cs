/*
 * Pushes an airborne loose item's x velocity toward the storm's wind speed each physics step,
 * changing it by no more than the storm's item acceleration allows. Ensure adds one instance to
 * the Rigidbody found from an Interactable upward and gives it that owner. FixedUpdate skips the
 * push in several cases: there is no wind, the owner is not an Item or Ballon, it is held or
 * disabled, the body is kinematic or ignores collisions, a PlayerController is above it, or it
 * touches a support.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Подхватывает предмет в воздухе и не даёт горизонтальной скорости расти
/// неограниченно. На земле или в руках трение/игрок продолжают управлять.
/// </summary>
[DisallowMultipleComponent]
public sealed class AirborneStormWind : MonoBehaviour
{
    private Interactable item;
    private Rigidbody body;
    /// <summary>
    /// Colliders touched through an upward-facing contact; any live entry means the body is resting
    /// and gets no wind.
    /// </summary>
    private readonly HashSet<Collider> supports = new HashSet<Collider>();

    public static void Ensure(Interactable owner)
    {
        Rigidbody rb = owner.GetComponentInParent<Rigidbody>();
        if (rb == null) return;

        AirborneStormWind wind = rb.GetComponent<AirborneStormWind>();
        if (wind == null) wind = rb.gameObject.AddComponent<AirborneStormWind>();
        wind.item = owner;
        wind.body = rb;
    }

    private void Awake() => body = GetComponent<Rigidbody>();

    private void FixedUpdate()
    {
        StormController storm = StormController.Instance;
        if (storm == null || storm.WindVelocity.sqrMagnitude == 0f) return;
        if (!(item is Item || item is Ballon)) return;
        if (!item.isActiveAndEnabled || item.IsHeld) return;
        if (body == null || body.isKinematic || !body.detectCollisions) return;
        if (item.GetComponentInParent<PlayerController>() != null || HasSupport()) return;

        // Подтягивает горизонтальную скорость к скорости ветра, но не быстрее,
        // чем позволяет настройка ускорения.
        float impulse = Mathf.Clamp(storm.WindVelocity.x - body.velocity.x,
            -storm.ItemWindAcceleration * Time.fixedDeltaTime,
             storm.ItemWindAcceleration * Time.fixedDeltaTime);
        // Example: with wind 10, velocity 2, acceleration 5 and a 0.02 s step, the change is
        // clamped to 0.1, so the speed rises by 0.1 per step until it reaches 10.
        body.AddForce(Vector3.right * impulse, ForceMode.VelocityChange);
    }

    private bool HasSupport()
    {
        foreach (Collider collider in supports)
        {
            if (collider != null && collider.enabled && collider.gameObject.activeInHierarchy)
                return true;
        }
        return false;
    }

    private void OnCollisionEnter(Collision collision) => UpdateSupport(collision);
    private void OnCollisionStay(Collision collision) => UpdateSupport(collision);
    private void OnCollisionExit(Collision collision) => supports.Remove(collision.collider);

    private void UpdateSupport(Collision collision)
    {
        for (int i = 0; i < collision.contactCount; i++)
        {
            if (collision.GetContact(i).normal.y > .35f)
            {
                supports.Add(collision.collider);
                return;
            }
        }
        supports.Remove(collision.collider);
    }

    private void OnDisable() => supports.Clear();
}

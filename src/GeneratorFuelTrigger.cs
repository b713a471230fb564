/*
 * Activates the linked generator when a collider tagged "fuel", or one with a tagged ancestor, is
 * inside this trigger box. It destroys the entering collider's object only if activation
 * succeeded.
 */
using UnityEngine;

[DisallowMultipleComponent, RequireComponent(typeof(BoxCollider))]
public class GeneratorFuelTrigger : MonoBehaviour
{
    [SerializeField] private Generator generator;

    private void Reset()
    {
        generator = GetComponentInParent<Generator>();
        GetComponent<BoxCollider>().isTrigger = true;
    }

    private void OnTriggerEnter(Collider other) => ReceiveFuel(other);
    /// <summary>
    /// Stay retries every physics step, so fuel left inside activates a generator that becomes
    /// enabled later.
    /// </summary>
    private void OnTriggerStay(Collider other) => ReceiveFuel(other);

    private void ReceiveFuel(Collider other)
    {
        if (generator == null || generator.IsActive) return;
        for (Transform item = other.transform; item != null; item = item.parent)
        {
            if (item.CompareTag("fuel"))
            {
                if (!generator.TryActivate()) return;
                Destroy(other.gameObject);
                return;
            }
        }
    }
}

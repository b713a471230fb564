using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

// Триггер: срабатывает один раз, когда в него входит объект.

public class ColliderTrigger : MonoBehaviour
{

    private bool _isTriggered = false;

    public UnityEvent onTrigger;

    /// <summary>
    /// Any collider that enters fires the event; nothing checks what it is.
    /// </summary>
    public void OnTriggerEnter(Collider other)
    {
        if (_isTriggered) return;
        onTrigger.Invoke();
        // Set after the Invoke, so a listener that re-enters the trigger would fire the event
        // again.
        _isTriggered = true;
    }
}

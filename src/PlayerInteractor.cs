/*
 * Finds the interactable under the view ray each frame and forwards E, right-click and left-press
 * input to it, tracking a left-button hold in Held until release. An oxygen tank targeted with E
 * is also passed to OxygenHpController on the same object so contents are swapped. Look start and
 * end notices go out when the ray target changes, and reach is refreshed on each scan.
 */
using UnityEngine;

public class PlayerInteractor : MonoBehaviour
{
    public float detectDistance = 8f;
    public float interactDistance = 3f;
    public Transform rayOrigin;
    public LayerMask layers = ~0;

    public KeyCode interactKey = KeyCode.E;

    public Interactable Target { get; private set; }
    public bool TargetInReach { get; private set; }
    public Interactable Held { get; private set; }
    public Transform RayOrigin => rayOrigin;
    public Collider[] OwnerColliders { get; private set; }
    public Vector3 OwnerVelocity =>
        ownerController != null ? ownerController.velocity : Vector3.zero;

    private OxygenHpController ohc;
    private CharacterController ownerController;


    void Awake()
    {
        // Without an assigned origin, a child camera is used, else the main camera.
        if (rayOrigin == null)
        {
            Camera cam = GetComponentInChildren<Camera>();
            rayOrigin = cam != null ? cam.transform : Camera.main.transform;
        }
        OwnerColliders = GetComponentsInChildren<Collider>();
        ownerController = GetComponent<CharacterController>();
        ohc = GetComponent<OxygenHpController>();
    }

    void Update()
    {
        if (Time.timeScale == 0) return;

        // Release if the held object was destroyed or invalidated
        if (Held != null && !Held.IsHeld)
        {
            Held = null;
        }

        // While holding, scanning stops and the held object stays the target in reach wherever the
        // ray points.
        if (Held != null) { Target = Held; TargetInReach = true; }
        else Scan();

        // Releasing the left button ends the hold.
        if (Held != null && !Input.GetMouseButton(0)) { Held.LMBRelease(); Held = null; }

        // Input reaches targets only with a locked cursor and a target in reach.
        if (Cursor.lockState != CursorLockMode.Locked || Target == null || !TargetInReach) return;

        if (Input.GetKeyDown(interactKey))
        {
            Target.E();
            // A tank runs its own E handler first, then the contents swap.
            if(Target is Ballon ballon)
            {
                ohc.ChangeBallon(ballon);
            }
        }

        if (Input.GetMouseButtonDown(1))
        {
            Target.RMB();
        }

        if (Held == null && Input.GetMouseButtonDown(0))
        {
            Target.LMB();
            // Held is set only if the LMB call leaves the object held.
            if (Target.IsHeld) Held = Target;
        }
    }

    void Scan()
    {
        Interactable found = null;
        float foundDistance = 0f;
        // Trigger colliders are ignored, and the interactable may sit on a parent of the hit
        // collider.
        if (Physics.Raycast(rayOrigin.position, rayOrigin.forward,
                            out RaycastHit hit, detectDistance, layers, QueryTriggerInteraction.Ignore))
        {
            found = hit.collider.GetComponentInParent<Interactable>();
            if (found != null && !found.isActiveAndEnabled) found = null;
            foundDistance = hit.distance;
        }

        // LookEnd and LookStart fire only on a change of target, not every frame.
        if (found != Target)
        {
            if (Target != null) Target.LookEnd();
            Target = found;
            if (Target != null) Target.LookStart(this);
        }

        // Detection reaches detectDistance but interaction only interactDistance: with defaults, a
        // hit at 5 m is targeted yet out of reach.
        TargetInReach = Target != null && foundDistance <= interactDistance;
        if (Target != null) Target.SetInReach(TargetInReach);
    }
}

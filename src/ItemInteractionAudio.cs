/*
 * Plays positional impact and handling sounds for a carried item. Awake turns the component off
 * unless the Interactable beside it is an Item or a Ballon, fills missing clips from Resources
 * using a surface prefix, and adds its own 3D AudioSource. Collisions pick a non-repeating impact
 * clip, scale its loudness with contact speed and space impacts with a cooldown. PlayUse is called
 * when carrying begins.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class ItemInteractionAudio : MonoBehaviour
{
    [SerializeField] private AudioClip[] impactClips;
    [SerializeField] private AudioClip handlingClip;

    [SerializeField, Range(0f, 1f)] private float volume = 0.65f;
    [SerializeField, Min(0.01f)] private float minimumImpactSpeed = 0.45f;
    [SerializeField, Min(0.1f)] private float fullVolumeSpeed = 5f;
    [SerializeField, Min(0.02f)] private float impactCooldown = 0.15f;

    private Interactable item;
    private AudioSource source;
    private float nextImpactTime;
    private int lastImpact = -1;

    /// <summary>
    /// Returns the existing component or adds one, so a caller never creates a second copy.
    /// </summary>
    public static ItemInteractionAudio Ensure(Interactable owner)
    {
        ItemInteractionAudio result = owner.GetComponent<ItemInteractionAudio>();
        return result != null ? result : owner.gameObject.AddComponent<ItemInteractionAudio>();
    }

    private void Awake()
    {
        item = GetComponent<Interactable>();
        if (!(item is Item) && !(item is Ballon))
        {
            enabled = false;
            return;
        }

        string surface = item is Ballon ? "Metal" : "Generic";
        if (impactClips == null || impactClips.Length == 0)
        {
            // Three slots, loaded with indices 0 to 2; a clip that fails to load stays null, and
            // Play skips it.
            impactClips = new AudioClip[3];
            for (int i = 0; i < impactClips.Length; i++)
            {
                impactClips[i] = Resources.Load<AudioClip>(
                    $"Audio/ItemInteractions/{surface}_Impact_{i}");
            }
        }
        if (handlingClip == null)
        {
            handlingClip = Resources.Load<AudioClip>(
                $"Audio/ItemInteractions/{surface}_Handle");
        }

        source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.loop = false;
        // Fully 3D sound that fades between 1.5 m and 25 m, with no Doppler pitch shift.
        source.spatialBlend = 1f;
        source.rolloffMode = AudioRolloffMode.Logarithmic;
        source.minDistance = 1.5f;
        source.maxDistance = 25f;
        source.dopplerLevel = 0f;
    }

    private void OnEnable()
    {
        // Clears the cooldown, so the first impact after enabling plays.
        nextImpactTime = float.NegativeInfinity;
    }

    public void PlayUse()
    {
        if (isActiveAndEnabled)
        {
            // The handling sound plays at 0.65 of volume, which is about 0.42 with the default
            // volume.
            Play(handlingClip, 0.65f);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (item == null || !item.isActiveAndEnabled || Time.time < nextImpactTime)
        {
            return;
        }

        float impactSpeed = 0f;
        // Every contact counts: a side impact may be listed after a top contact.
        for (int i = 0; i < collision.contactCount; i++)
        {
            // Takes the relative velocity along each contact normal and keeps the largest: (3,0,0)
            // against normal (0,1,0) counts 0, and against (1,0,0) counts 3.
            impactSpeed = Mathf.Max(impactSpeed, Mathf.Abs(Vector3.Dot(
                collision.relativeVelocity, collision.GetContact(i).normal)));
        }
        if (impactSpeed < minimumImpactSpeed || impactClips == null || impactClips.Length == 0)
        {
            return;
        }

        // Equal-weight selection, never the same clip twice in a row.
        int next = Random.Range(0, impactClips.Length);
        // A repeat moves to the next index with wrap-around: with three clips, 2 after 2 becomes
        // 0.
        if (impactClips.Length > 1 && next == lastImpact)
        {
            next = (next + 1) % impactClips.Length;
        }
        lastImpact = next;
        nextImpactTime = Time.time + impactCooldown;
        // Speed maps to 0..1 between the threshold and fullVolumeSpeed, then to 0.15..1: 2.725 m/s
        // gives 0.5, then 0.575. The Max keeps the range at least 0.01 wide.
        float strength = Mathf.InverseLerp(minimumImpactSpeed,
            Mathf.Max(minimumImpactSpeed + 0.01f, fullVolumeSpeed), impactSpeed);
        Play(impactClips[next], Mathf.Lerp(0.15f, 1f, strength));
    }

    private void Play(AudioClip clip, float strength)
    {
        if (source == null || clip == null)
        {
            return;
        }
        // Pitch varies by up to 6% on each play, and PlayOneShot lets sounds overlap on one
        // source.
        source.pitch = Random.Range(0.94f, 1.06f);
        source.PlayOneShot(clip, volume * strength);
    }

    private void OnDisable()
    {
        if (source != null)
        {
            source.Stop();
        }
    }

    private void OnDestroy()
    {
        if (source != null)
        {
            // The AudioSource was added in Awake, so it is removed along with this component.
            Destroy(source);
        }
    }
}

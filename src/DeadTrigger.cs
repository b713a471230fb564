/*
 * Tracks which colliders of each OxygenHpController are inside this object's triggers. The
 * contacts map links each collider to its owner, and the players map holds a count per owner. Only
 * an owner's first contact calls AddDeadTimer(1), registers this volume and starts water audio.
 * The reverse calls run only when that count falls back to zero, either through OnTriggerExit or
 * through the per-frame LateUpdate sweep. OnDisable reverses every owner still tracked.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Размещается на водных объёмах. Касания коллайдеров каждого игрока считаются независимо:
/// при первом касании запускаются таймер и звук под водой, после исчезновения
/// последнего касания они отменяются.
/// </summary>
public class DeadTrigger : MonoBehaviour
{
    [SerializeField]
    private AudioClip splashClip;

    [SerializeField]
    private AudioClip underwaterLoop;
    [SerializeField]
    private UnityEngine.Audio.AudioMixerGroup waterMixer;

    // Коллайдеры этого объекта; заполняются при первом вызове ContainsPoint.
    private Collider[] waterVolumes;
    /// <summary>
    /// Remembers the owner of each tracked collider, so that an exit can be matched to the right
    /// controller without searching the hierarchy again.
    /// </summary>
    private readonly Dictionary<Collider, OxygenHpController> contacts =
        new Dictionary<Collider, OxygenHpController>();
    /// <summary>
    /// Holds the colliders-inside count for each controller; an entry exists only while its count
    /// is at least one.
    /// </summary>
    private readonly Dictionary<OxygenHpController, int> players =
        new Dictionary<OxygenHpController, int>();
    /// <summary>
    /// Scratch list that LateUpdate reuses every frame.
    /// </summary>
    private readonly List<Collider> inactiveContacts =
        new List<Collider>();

    /// Проверяет, находится ли точка внутри одного из включённых
    /// коллайдеров-триггеров этого объекта.
    public bool ContainsPoint(Vector3 point)
    {
        if (!isActiveAndEnabled)
            return false;

        // The cache is filled once, so colliders added to this object later are never tested.
        if (waterVolumes == null)
            waterVolumes = GetComponents<Collider>();

        foreach (Collider volume in waterVolumes)
        {
            // ClosestPoint returns the point itself when the point lies inside, so a squared
            // distance under 0.0001 (0.01 units) counts as inside.
            if (volume != null && volume.enabled && volume.isTrigger &&
                (volume.ClosestPoint(point) - point).sqrMagnitude < 0.0001f)
            {
                return true;
            }
        }
        return false;
    }

    public void OnTriggerEnter(Collider other)
    {
        if (!isActiveAndEnabled)
            return;
        OxygenHpController oxygen = other.GetComponentInParent<OxygenHpController>();
        // A collider that is already tracked is ignored, so a repeated enter cannot raise the
        // count twice.
        if (oxygen == null || contacts.ContainsKey(other))
            return;

        contacts.Add(other, oxygen);
        // TryGetValue leaves contactCount at 0 for a new owner. With two colliders on one player,
        // the first enter goes 0→1 and starts the effects, and the second goes 1→2 and returns
        // early.
        players.TryGetValue(oxygen, out int contactCount);
        players[oxygen] = contactCount + 1;
        if (contactCount != 0)
            return;

        oxygen.AddDeadTimer(1);
        oxygen.RegisterWaterVolume(this);
        oxygen.EnterWaterAudio(splashClip, underwaterLoop, waterMixer);
    }

    public void OnTriggerExit(Collider other)
    {
        ReleaseContact(other);
    }

    private void ReleaseContact(Collider other)
    {
        if (!contacts.TryGetValue(other, out OxygenHpController oxygen))
            return;

        contacts.Remove(other);
        if (!players.TryGetValue(oxygen, out int contactCount))
            return;

        contactCount--;
        if (contactCount > 0)
        {
            // Going from two contacts to one only stores the new count, because the player is
            // still in the water.
            players[oxygen] = contactCount;
            return;
        }

        players.Remove(oxygen);
        // The entry is removed even if the controller has been destroyed; only the calls on it are
        // skipped.
        if (oxygen == null)
            return;
        oxygen.AddDeadTimer(-1);
        oxygen.UnregisterWaterVolume(this);
        oxygen.ExitWaterAudio();
    }

    private void LateUpdate()
    {
        // Деактивация активного объёма может пропустить OnTriggerExit.
        // Поэтому каждый кадр снимаем касания выключенных или уничтоженных коллайдеров.
        inactiveContacts.Clear();
        // ReleaseContact removes entries from contacts, which cannot change while it is being
        // enumerated, so the keys are collected first.
        foreach (var contact in contacts)
        {
            if (contact.Key == null || !contact.Key.enabled ||
                !contact.Key.gameObject.activeInHierarchy)
            {
                inactiveContacts.Add(contact.Key);
            }
        }
        foreach (Collider contact in inactiveContacts)
        {
            ReleaseContact(contact);
        }
    }

    private void OnDisable()
    {
        // Объём может отключиться в любой момент.
        // Не оставлять состояние счетчика.
        foreach (OxygenHpController oxygen in players.Keys)
        {
            // Each owner gets one -1 whatever its count was, matching the single +1 it received on
            // its first contact.
            if (oxygen == null)
                continue;
            oxygen.AddDeadTimer(-1);
            oxygen.UnregisterWaterVolume(this);
            oxygen.ExitWaterAudio();
        }
        contacts.Clear();
        players.Clear();
    }
}

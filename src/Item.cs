using UnityEngine;

[RequireComponent(typeof(Rigidbody))] //при добавлении скрипта Item к объекту автоматом добавит компонент Rigidbody
public class Item : Interactable
{
    void Awake()
    {
        // Each item gets its audio and wind helpers at Awake. AirborneStormWind does nothing if no
        // Rigidbody is found.
        ItemInteractionAudio.Ensure(this);
        AirborneStormWind.Ensure(this);
    }

    public override void FakeUpdate()
    {

    }
}

/*
 * Tracks the generators and reacts to each activation through the static Generator.Activated
 * event. With automatic search on, the list is rebuilt from every Generator in loaded scenes,
 * inactive ones included, whenever it is read or an activation arrives. Each activation of a
 * listed generator raises a counter that drives the quest text. The counter starts the storm when
 * it reaches 3 and invokes onComplite when it reaches 4.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro ;

[DisallowMultipleComponent]
public class GeneratorGameManager : MonoBehaviour
{
    [SerializeField] private TMP_Text _generatorsQuest ;

    [SerializeField]
    private bool findGeneratorsAutomatically = true;

    [SerializeField]
    private List<Generator> generators = new List<Generator>();

    public UnityEvent onComplite ;
    private bool allGeneratorsActivationReported;

    private int activeCount ;
    public IReadOnlyList<Generator> Generators => generators;

    private void OnEnable()
    {
        RefreshIfAutomatic();
        Generator.Activated += HandleGeneratorActivated;
        CheckAllGeneratorsActivated();
    }

    private void OnDisable()
    {
        Generator.Activated -= HandleGeneratorActivated;
    }

    [ContextMenu("Найти все генераторы")]
    public void FindAllGenerators()
    {
        generators.Clear();
        generators.AddRange(FindObjectsOfType<Generator>(true));
    }

    public bool AreAllGeneratorsActive()
    {
        RefreshIfAutomatic();
        // An empty list counts as not all active, and a destroyed entry also makes the result
        // false.
        if (generators.Count == 0) return false;

        foreach (var generator in generators)
        {
            if (generator == null || !generator.IsActive) return false;
        }

        return true;
    }

    private void RefreshIfAutomatic()
    {
        if (findGeneratorsAutomatically) FindAllGenerators();
    }

    private void HandleGeneratorActivated(Generator generator)
    {
        RefreshIfAutomatic();
        if (!generators.Contains(generator)) return;
        activeCount++;
        // Example: with 4 generators, the second activation shows 2/4, and the fourth shows the
        // evacuation message instead.
        if(activeCount == generators.Count)
        {
            _generatorsQuest.text = "Сообщение об эвакуации дошло, идите к ЗЕЛЕНОМУ фонарю у 3 генератора для эвакуации" ;
        }
        else
        {
            _generatorsQuest.text = "Активированно генераторов: " + activeCount.ToString() + "/" + generators.Count.ToString() ;
        }
        if(activeCount == 3)
        {
            StormController.Instance.StartStorm();
        }
        if(activeCount == 4)
        {
            onComplite.Invoke();
        }
        CheckAllGeneratorsActivated();
    }

    private void CheckAllGeneratorsActivated()
    {
        if (allGeneratorsActivationReported || !AreAllGeneratorsActive()) return;
        allGeneratorsActivationReported = true;
    }
}

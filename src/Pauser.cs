/*
 * Pauses this object's AudioSource while Time.timeScale is 0 and resumes it otherwise, every
 * frame.
 */
using UnityEngine;

public class Pauser : MonoBehaviour
{
    public AudioSource source;
    public void Awake()
    {
        source = GetComponent<AudioSource>();
    }
    private void Update()
    {
        if (Time.timeScale == 0)
        {
            source.Pause();
        }
        else
        {
            source.UnPause();
        }
    }
}

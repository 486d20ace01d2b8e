using UnityEngine;

/// <summary>
/// The component on the current model: its kind and its sounds.
/// </summary>
public class ModelControl : MonoBehaviour
{
    public const int M_HELI = 1;
    public const int M_PLANE = 2;
    public const int M_BOAT = 3;
    public const int M_CAR = 4;

    public Controller ctl;
    public float throttleHold = 0;
    public float idleUp = 0;

    void Start()
    {
        ctl = Context.getContext().ctl;
    }

    /// Mutes or unmutes every sound of the model.
    public void muteSound(bool mute)
    {
        foreach (AudioSource a in GetComponentsInChildren<AudioSource>(true)) a.mute = mute;
    }
}

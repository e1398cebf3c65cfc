using UnityEngine;

/// <summary>
/// On the area root. While init is set, the agents' OnEpisodeBegin spawns no pile.
/// </summary>
public class initPile : MonoBehaviour
{
    public bool init;
}

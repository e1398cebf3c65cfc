/*
 * Runs the environment side of a sand-pile episode: it rebuilds the pile on request, samples start
 * positions inside the ground's bounds, and turns particle positions into a reward through a
 * registered side channel. Start has to run first, because it caches the ground bounds, registers
 * the channel and builds the three-channel grid buffer. SpawnSandPile and ComputeReward are
 * coroutines that set finishReset and finishRewardCompute, which other code polls to learn when a
 * pile exists and when another reward may be requested.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using MBaske.Sensors.Grid;
using Unity.MLAgents;
using Unity.MLAgents.SideChannels;
namespace Gather {
public class GatherEnvController : MonoBehaviour
{
    public float agentRunSpeed;
    public float spawnAreaMarginMultiplier;
    [HideInInspector]public Bounds areaBounds;
    public GameObject ground;
    public GameObject pilePrefabs;
    [HideInInspector]public bool finishReset;
    [HideInInspector]public bool finishRewardCompute;
    public int spawnRewardHz=10;
    private float spawnInterval=0.01f;
    private GameObject currentPile;


    [HideInInspector] public List<GameObject> particles;
    [HideInInspector] public List<Vector3> particlePositions;
    private ParticlePositionChannel particlePositionChannel;
    [HideInInspector]public float reward;

    private void Start()
    {
        areaBounds = ground.GetComponent<Collider>().bounds;
        particlePositionChannel = new ParticlePositionChannel();
        SideChannelManager.RegisterSideChannel(particlePositionChannel);
        // Starts true so that the first ComputeReward request can go ahead.
        finishRewardCompute=true;
        gridBuffer = new ColorGridBuffer(numChannels, grid_x, grid_z);

    }
    private void OnDestroy()
    {
        // The field is still null if Start never ran, and then there is nothing to unregister.
        if (particlePositionChannel != null)
            SideChannelManager.UnregisterSideChannel(particlePositionChannel);
    }
    public IEnumerator SpawnSandPile()
    {
        if (currentPile != null)
        {
            Destroy(currentPile);
        }
        // Destroy only takes effect at the end of the frame, so this wait lets the old pile's
        // particles disappear before the tag search below.
        yield return new WaitForSeconds(spawnInterval);
        currentPile = Instantiate(pilePrefabs, transform.position, transform.rotation);
        finishReset=true;
        // Collects every active object tagged particle in the scene, not only the children of this
        // pile.
        particles= new List<GameObject>(GameObject.FindGameObjectsWithTag("particle"));
    }

    public Vector3 GetRandomPos(float height)
    {
        // Offsets are taken about the ground's position, not the bounds centre; e.g. extents.x 5
        // and multiplier 0.8 give x offsets in [-4, 4].
        float randomX = Random.Range(-areaBounds.extents.x * spawnAreaMarginMultiplier, areaBounds.extents.x * spawnAreaMarginMultiplier);
        float randomZ = Random.Range(-areaBounds.extents.z * spawnAreaMarginMultiplier, areaBounds.extents.z * spawnAreaMarginMultiplier);
        return ground.transform.position + new Vector3(randomX, height, randomZ);
    }
    

    public IEnumerator ComputeReward()
    {
        finishRewardCompute=false;
        foreach (var part in particles)
        {
            particlePositions.Add(part.transform.position);
        }
        particlePositionChannel.SendParticlePositions(particlePositions);
        particlePositions.Clear();
        // Negates whatever value the channel's message holds right after sending, so a larger
        // message means a lower reward.
        reward = -particlePositionChannel.message;
        // Keeps finishRewardCompute false for spawnRewardHz physics steps, so at most one
        // computation starts per that many steps.
        for (int i = 0; i < spawnRewardHz; i++)
        {
            yield return new WaitForFixedUpdate();
        }
        finishRewardCompute=true;
    }
    //////////////////////////////////GridOberservationState/////////////////////////////////////
    public bool isLocalDM;
    public bool isGlobalDM;
    public GridBuffer gridBuffer;
    public RenderTexture vectorTexture;
    public int grid_x;
    public int grid_z;
    public float cell_size=0.1f;       

    [HideInInspector]public List<string> detectableTags1 = new List<string>
    {
        "particle"
    };
    [HideInInspector]public List<string> detectableTags2 = new List<string>
    {
        "ground"
    };
    [HideInInspector]public List<string> detectableTags3 = new List<string>
    {
        "mold"
    };
    /// <summary>
    /// Matches the three single-tag lists above, one buffer layer each.
    /// </summary>
    private int numChannels=3;
}

}

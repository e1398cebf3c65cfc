/*
 * Holds the shape task's environment state: it caches the ground bounds, registers a
 * particle-position side channel and allocates a three-channel grid buffer in Start. SpawnSandPile
 * and ComputeReward are coroutines that rebuild the pile and refresh a negated side-channel value
 * as the reward, and they signal progress through finishReset and finishRewardCompute. The agent
 * reads those flags and also reads the grid settings at the bottom to fill gridBuffer and
 * vectorTexture.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using MBaske.Sensors.Grid;
using Unity.MLAgents;
using Unity.MLAgents.SideChannels;
//Make sure that all object or prefabs are correctly linked.
namespace Shape
{
public class ShapeEnvController : MonoBehaviour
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
        // Starts true so the agent's first step can launch a reward computation.
        finishRewardCompute=true;
        // One layer per detectable tag list; its size comes from the grid_x and grid_z set before
        // Start.
        gridBuffer = new ColorGridBuffer(numChannels, grid_x, grid_z);

    }
    private void OnDestroy()
    {
        // Skips unregistering when Start never ran and the channel was never made.
        if (particlePositionChannel != null)
            SideChannelManager.UnregisterSideChannel(particlePositionChannel);
    }
    public IEnumerator SpawnSandPile()
    {
        if (currentPile != null)
        {
            Destroy(currentPile);
        }
        // The previous pile is only destroyed at the end of the frame, so this wait keeps its
        // particles out of the search below.
        yield return new WaitForSeconds(spawnInterval);
        currentPile = Instantiate(pilePrefabs, transform.position, transform.rotation);
        finishReset=true;
        // Gathers all active particle-tagged objects in the scene, including any outside this
        // pile.
        particles= new List<GameObject>(GameObject.FindGameObjectsWithTag("particle"));
    }

    public Vector3 GetRandomPos(float height)
    {
        // Offsets are drawn about the ground's position; e.g. extents.z 4 with multiplier 0.5
        // gives z offsets in [-2, 2].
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
        // Reads the channel's message right after sending and negates it.
        reward = -particlePositionChannel.message;
        // At most one computation can start every spawnRewardHz physics steps; until then, callers
        // reuse the old reward.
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
    /// <summary>
    /// Side length of one grid cell in world units; e.g. a 10 by 10 grid at 0.1 covers 1 by 1.
    /// </summary>
    public float cell_size=0.1f;       

    /// <summary>
    /// shapeAgent matches collider tags against lists 1, 2 and 3 and writes the results to buffer
    /// channels 0, 1 and 2.
    /// </summary>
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
    private int numChannels=3;
}

}

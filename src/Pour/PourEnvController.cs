/*
 * Runs the environment side of the pour episode: it caches the ground bounds and registers a
 * particle-position side channel in Start, rebuilds the sand pile on request and derives a reward
 * from particle positions. The coroutines set finishReset and finishRewardCompute, which the agent
 * reads to learn when a pile exists and when another reward computation may start.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Unity.MLAgents.SideChannels;
namespace Pour {
public class PourEnvController : MonoBehaviour
{
    public float agentRunSpeed;
    public float spawnAreaMarginMultiplier;
    [HideInInspector]public Bounds areaBounds;
    public GameObject ground;
    public GameObject pilePrefabs;
    public GameObject agent;
    public GameObject goal;
    [HideInInspector]public bool finishReset;
    private GameObject currentPile;
    public List<GameObject> particles;
    private float sumDistance;
    private ParticlePositionChannel particlePositionChannel;
    [HideInInspector]public bool finishRewardCompute;
    [HideInInspector] public List<Vector3> particlePositions;
    [HideInInspector]public float reward;
    private void Start()
    {
        areaBounds = ground.GetComponent<Collider>().bounds;
        particlePositionChannel = new ParticlePositionChannel();
        SideChannelManager.RegisterSideChannel(particlePositionChannel);
        finishRewardCompute=true;
    }
    private void OnDestroy()
    {
        if (particlePositionChannel != null)
            SideChannelManager.UnregisterSideChannel(particlePositionChannel);
    }
    public IEnumerator SpawnSandPile()
    {
        if (currentPile != null)
        {
            Destroy(currentPile);
        }
        // Destroy is deferred to the end of the frame, so waiting keeps the old pile's particles
        // out of the tag search.
        yield return new WaitForSeconds(spawnInterval);
        // The pile takes the agent object's pose at the moment this coroutine resumes, not this
        // controller's pose.
        currentPile = Instantiate(pilePrefabs, agent.transform.position, agent.transform.rotation);
        finishReset=true;
        // Finds every active particle-tagged object in the scene, not only this pile's.
        particles= new List<GameObject>(GameObject.FindGameObjectsWithTag("particle"));
    }
    private float spawnInterval=0.01f;
    public int spawnRewardHz=10;

    public Vector3 GetRandomPos(float height)
    {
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
            print(part.transform.position);

        }
        particlePositionChannel.SendParticlePositions(particlePositions);
        particlePositions.Clear();
        // The channel's message value is negated, so a larger value gives a lower reward.
        reward = -particlePositionChannel.message;
        // Blocks new computations for spawnRewardHz physics steps; during that time callers keep
        // reusing the stored reward.
        for (int i = 0; i < spawnRewardHz; i++)
        {
            yield return new WaitForFixedUpdate();
        }
        finishRewardCompute=true;
    }
    
}

}

/*
 * Moves and rotates a rigidbody from six continuous actions inside a height band and a box around
 * the ground bounds, and takes its reward from PourEnvController. OnEpisodeBegin resets the pose,
 * clears the controller's finishReset and requests a new pile unless initPile's init is set.
 * OnActionReceived does nothing until the spawn coroutine sets finishReset again. Each acting step
 * may start ComputeReward on this agent's coroutine runner and then adds the controller's current
 * reward. Heuristic maps keys onto the same six actions for manual control.
 */
using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;


namespace Pour {
public class pourAgent : Agent
{
    Rigidbody m_AgentRb;
    PourEnvController m_PourEnvController;
    initPile my_initPile;

    private void Awake()
    {
        //We grab all the Components we need for this agent.
        m_PourEnvController = GetComponentInParent<PourEnvController>();
        my_initPile = GetComponentInParent<initPile>();
    }

    public override void Initialize()
    {
        // The Rigidbody cached here is used by the action, observation and episode-reset code.
        m_AgentRb = GetComponent<Rigidbody>();
        my_initPile = GetComponentInParent<initPile>();
    }
    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        // Actions are dropped from OnEpisodeBegin until SpawnSandPile has rebuilt the pile and set
        // finishReset.
        if (m_PourEnvController.finishReset){
            var continuousActions = actionBuffers.ContinuousActions;
            var move = Vector3.zero;
            var rotation = Vector3.zero;

            // Actions 0-2 give world-space velocity along z, x and y; actions 3-5 turn about the
            // local y, x and z axes.
            move = Vector3.forward * continuousActions[0];
            move += Vector3.right * continuousActions[1];
            move += Vector3.up * continuousActions[2];
            rotation = Vector3.up * continuousActions[3];
            rotation += Vector3.right * continuousActions[4];
            rotation += Vector3.forward * continuousActions[5];

            // Turns about the combined axis by its length times Time.fixedDeltaTime*50 degrees.
            transform.Rotate(rotation, rotation.magnitude * Time.fixedDeltaTime * 50f);
            // Velocity is set outright each step; e.g. action 0 of 0.5 with agentRunSpeed 2 gives
            // 1 unit per second along z.
            m_AgentRb.velocity = move * m_PourEnvController.agentRunSpeed;
            Vector3 clampedPosition = transform.position;
            // Clamp the y-coordinate within the specified range
            clampedPosition.y = Mathf.Clamp(clampedPosition.y, 0.95f, 1.15f);
            // x and z limits scale the bounds about their centre by spawnAreaMarginMultiplier; e.g.
            // centre 10, extents 5, multiplier 0.8 give [6, 14].
            clampedPosition.x = Mathf.Clamp(clampedPosition.x,
            m_PourEnvController.areaBounds.center.x - m_PourEnvController.areaBounds.extents.x * m_PourEnvController.spawnAreaMarginMultiplier,
                m_PourEnvController.areaBounds.center.x + m_PourEnvController.areaBounds.extents.x * m_PourEnvController.spawnAreaMarginMultiplier);
            clampedPosition.z = Mathf.Clamp(clampedPosition.z,
                m_PourEnvController.areaBounds.center.z - m_PourEnvController.areaBounds.extents.z * m_PourEnvController.spawnAreaMarginMultiplier,
                m_PourEnvController.areaBounds.center.z + m_PourEnvController.areaBounds.extents.z * m_PourEnvController.spawnAreaMarginMultiplier);
            // Only the position is snapped back and the velocity is kept, so motion past a limit
            // is undone on every step.
            transform.position = clampedPosition;
            if (m_PourEnvController.finishRewardCompute){
                // StartCoroutine runs ComputeReward up to its first yield immediately, so a fresh
                // reward is stored before the AddReward below.
                StartCoroutine(m_PourEnvController.ComputeReward());
            }
            // On steps where no computation starts, the same stored reward is added again.
            AddReward(m_PourEnvController.reward);
        }
    }
    public override void CollectObservations(VectorSensor sensor)
    {
        // 13 values in all: position 3, rotation quaternion 4, velocity 3 and angular velocity 3.
        sensor.AddObservation(transform.position);
        sensor.AddObservation(transform.rotation);
        sensor.AddObservation(m_AgentRb.velocity);
        sensor.AddObservation(m_AgentRb.angularVelocity);
    }
    public override void Heuristic(in ActionBuffers actionsOut)
    {
        var continuousActionsOut = actionsOut.ContinuousActions;
        // Because of the else-if chain, only the first held key in the order D, W, A, S, J, K, O,
        // P, N, M, G, H sets an action. D/A, W/S and J/K drive actions 1, 0 and 2, and O/P, N/M
        // and G/H drive turns 3, 4 and 5.
        if (Input.GetKey(KeyCode.D))
        {
            continuousActionsOut[1] = 1;
        }else if (Input.GetKey(KeyCode.W))
        {
            continuousActionsOut[0] = 1;
        }
        else if (Input.GetKey(KeyCode.A))
        {
            continuousActionsOut[1] = -1;
        }
        else if (Input.GetKey(KeyCode.S))
        {
            continuousActionsOut[0] = -1;
        }
        else if (Input.GetKey(KeyCode.J))
        {
            continuousActionsOut[2] = 1;
        }
        else if (Input.GetKey(KeyCode.K))
        {
            continuousActionsOut[2] = -1;
        }
        else if (Input.GetKey(KeyCode.O))
        {
            continuousActionsOut[3] = 1;
        }
        else if (Input.GetKey(KeyCode.P))
        {
            continuousActionsOut[3] = -1;
        }
        else if (Input.GetKey(KeyCode.N))
        {
            continuousActionsOut[4] = 1;
        }
        else if (Input.GetKey(KeyCode.M))
        {
            continuousActionsOut[4] = -1;
        }
        else if (Input.GetKey(KeyCode.G))
        {
            continuousActionsOut[5] = 1;
        }
        else if (Input.GetKey(KeyCode.H))
        {
            continuousActionsOut[5] = -1;
        }

    

    }
    public override void OnEpisodeBegin()
    {
        // Places the agent 0.62 above the ground's origin, at a random x and z inside the margin.
        transform.position = m_PourEnvController.GetRandomPos(0.62f);
        transform.rotation = Quaternion.Euler(0f, 0f, 0f);
        m_AgentRb.velocity = Vector3.zero;
        m_AgentRb.angularVelocity = Vector3.zero;
        m_PourEnvController.finishReset=false;
        // A pile is spawned only when initPile's init is false, and only SpawnSandPile sets
        // finishReset back to true.
        if (!my_initPile.init){
            StartCoroutine(m_PourEnvController.SpawnSandPile());
        }
    }



}

}

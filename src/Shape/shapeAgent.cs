/*
 * Controls a rigidbody with six continuous actions, confined to a box around the ground, and
 * rewards it from ShapeEnvController's stored reward, as the pour agent does but with different
 * limits. When the controller's isLocalDM or isGlobalDM flag is set, Update also samples the scene
 * every frame. It probes a grid of boxes for particle, ground and mold colliders and writes counts
 * and flags into the controller's three-channel gridBuffer. It then packs those channels into a
 * small texture and blits that into vectorTexture. The local grid follows the agent, and the
 * global grid stays on the ground bounds' centre.
 */
using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;


namespace Shape
{
public class shapeAgent :Agent
{
    Rigidbody m_AgentRb;
    ShapeEnvController m_ShapeEnvController;
    initPile my_initPile;
    Texture2D tempTexture;


    private void Start()
    {
        //We grab all the Components we need for this agent.
        m_ShapeEnvController = GetComponentInParent<ShapeEnvController>();
        my_initPile = GetComponentInParent<initPile>();
        // One texel per grid cell; the half-float format keeps green above 1 when a cell holds
        // more than 45 particles.
        tempTexture = new Texture2D(m_ShapeEnvController.grid_x, m_ShapeEnvController.grid_z, TextureFormat.RGBAHalf, false);
    }
    private void UpdateTexture2D(float[] particleCounts, float[] groundCells, float[] moldCells)
    {
        // Element i of each channel array becomes texel i, so pixels has one entry per particle
        // count.
        Color[] pixels = new Color[particleCounts.Length];
        for (int i = 0; i < particleCounts.Length; i++)
        {
            // 45 particles map to full green; e.g. 9 particles give 0.2.
            float particleIntensity = particleCounts[i]/45f;
            float groundIntensity = groundCells[i];
            float moldIntensity = moldCells[i];
            // Where a cell flags both ground and mold, the mold flag is dropped so the cell reads
            // as ground only.
            if (groundIntensity==1f && moldIntensity ==1f){
                moldIntensity=0f;
            }
            // Ground and mold flags reach at most 1/3 in red and blue; e.g. ground only with 9
            // particles gives (0.33, 0.2, 0).
            pixels[i] = new Color(groundIntensity/3f, particleIntensity, moldIntensity/3f);
        }
        tempTexture.SetPixels(pixels);
        // Apply uploads the pixels to the GPU; without it, Blit would copy the old texture
        // contents.
        tempTexture.Apply();
        Graphics.Blit(tempTexture, m_ShapeEnvController.vectorTexture);
    }

    public override void Initialize()
    {
        // The Rigidbody cached here is used by the action, observation and reset code.
        m_AgentRb = GetComponent<Rigidbody>();
    }
    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        // Actions are ignored from OnEpisodeBegin until SpawnSandPile has rebuilt the pile and set
        // finishReset.
        if (m_ShapeEnvController.finishReset){
            var continuousActions = actionBuffers.ContinuousActions;
            var move = Vector3.zero;
            var rotation = Vector3.zero;

            // Actions 0-2 set world-space velocity along z, x and y; actions 3-5 turn about the
            // local y, x and z axes.
            move = Vector3.forward * continuousActions[0];
            move += Vector3.right * continuousActions[1];
            move += Vector3.up * continuousActions[2];
            rotation = Vector3.up * continuousActions[3];
            rotation += Vector3.right * continuousActions[4];
            rotation += Vector3.forward * continuousActions[5];

            // Turns about the combined axis by its length times Time.fixedDeltaTime*50 degrees, so
            // the action sets the turn rate.
            transform.Rotate(rotation, rotation.magnitude * Time.fixedDeltaTime * 50f);
            // E.g. action 1 of -1 with agentRunSpeed 3 gives a velocity of 3 units per second
            // toward negative x.
            m_AgentRb.velocity = move * m_ShapeEnvController.agentRunSpeed;
            Vector3 clampedPosition = transform.position;
            // Clamp the y-coordinate within the specified range
            clampedPosition.y = Mathf.Clamp(clampedPosition.y, 0f, 1f);
            // The box is the ground's bounds widened by 1.2 about their centre; e.g. centre.x 0 and
            // extents.x 5 give [-6, 6].
            clampedPosition.x = Mathf.Clamp(clampedPosition.x, m_ShapeEnvController.areaBounds.center.x - m_ShapeEnvController.areaBounds.extents.x * 1.2f, m_ShapeEnvController.areaBounds.center.x + m_ShapeEnvController.areaBounds.extents.x * 1.2f);
            clampedPosition.z = Mathf.Clamp(clampedPosition.z, m_ShapeEnvController.areaBounds.center.z - m_ShapeEnvController.areaBounds.extents.z * 1.2f, m_ShapeEnvController.areaBounds.center.z + m_ShapeEnvController.areaBounds.extents.z * 1.2f);
            // The velocity is left unchanged, so any motion past a limit is undone by this snap on
            // every step.
            transform.position = clampedPosition;

            // Update reward
            if (m_ShapeEnvController.finishRewardCompute){
                // ComputeReward runs synchronously until its first yield, so the stored reward is
                // already refreshed when AddReward runs below.
                StartCoroutine(m_ShapeEnvController.ComputeReward());
            }
            // On steps where no computation starts, the last stored reward is added again.
            AddReward(m_ShapeEnvController.reward);



        }
    }
    
    public override void CollectObservations(VectorSensor sensor)
    {
        // 13 values: position 3, rotation quaternion 4, velocity 3 and angular velocity 3; the
        // grid texture is not added here.
        sensor.AddObservation(transform.position);
        sensor.AddObservation(transform.rotation);
        sensor.AddObservation(m_AgentRb.velocity);
        sensor.AddObservation(m_AgentRb.angularVelocity);
    }
    public override void Heuristic(in ActionBuffers actionsOut)
    {
        var continuousActionsOut = actionsOut.ContinuousActions;
        // Only the first held key in the order D, W, A, S, J, K, O, P, N, M, G, H sets an action.
        // D/A, W/S and J/K drive actions 1, 0 and 2, and O/P, N/M and G/H drive actions 3, 4 and
        // 5.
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
        // Places the agent 0.7 above the ground's origin, at a random x and z inside the margin.
        transform.position = m_ShapeEnvController.GetRandomPos(0.7f);
        transform.rotation = Quaternion.Euler(0f, 0f, 0f);
        m_AgentRb.velocity = Vector3.zero;
        m_AgentRb.angularVelocity = Vector3.zero;
        m_ShapeEnvController.finishReset=false;
        // A pile is spawned only when initPile's init is false, and only SpawnSandPile sets
        // finishReset to true again.
        if (!my_initPile.init){
            StartCoroutine(m_ShapeEnvController.SpawnSandPile());
        }
    }
    public void Update()
    {
        // Runs every rendered frame, separately from decision steps, whenever either mode is on;
        // the local grid wins when both flags are set.
        if (m_ShapeEnvController.isLocalDM||m_ShapeEnvController.isGlobalDM)
        {
        // Clearing first stops cells with no hits this frame from keeping last frame's values.
        m_ShapeEnvController.gridBuffer.Clear();

        for (int x = 0; x < m_ShapeEnvController.grid_x; x++)
        {
            for (int z = 0; z < m_ShapeEnvController.grid_z; z++)
            {
                Vector3 cell;
                if (m_ShapeEnvController.isLocalDM){
                // Cell centres lie symmetrically about the agent; e.g. grid_x 4 and cell_size 0.1
                // give x offsets -0.15, -0.05, 0.05 and 0.15. The grid axes stay world-aligned and
                // do not turn with the agent.
                cell = this.transform.position
                    + new Vector3((0.5f + x - m_ShapeEnvController.grid_x / 2f) * m_ShapeEnvController.cell_size, 0.4f, (0.5f + z - m_ShapeEnvController.grid_z / 2f) * m_ShapeEnvController.cell_size);
                }
                else{
                // Uses the same offsets around the ground bounds' centre, so this grid stays fixed
                // while the agent moves.
                cell = 
                    m_ShapeEnvController.areaBounds.center
                    + new Vector3((0.5f + x - m_ShapeEnvController.grid_x / 2f) * m_ShapeEnvController.cell_size, 0.4f, (0.5f + z - m_ShapeEnvController.grid_z / 2f) * m_ShapeEnvController.cell_size);

                }   

                // The half-extents make each probe one cell wide and 4 units tall, reaching from
                // 1.6 below to 2.4 above the anchor height.
                Collider[] hitColliders = Physics.OverlapBox(
                    cell, new Vector3(m_ShapeEnvController.cell_size/2, 2f, m_ShapeEnvController.cell_size/2));

                int numParticles = 0;
                foreach (var collider in hitColliders)
                {
                    // Each tag list holds a single tag, so each index is either 0 or -1.
                    int index1 = m_ShapeEnvController.detectableTags1.IndexOf(collider.gameObject.tag);
                    int index2 = m_ShapeEnvController.detectableTags2.IndexOf(collider.gameObject.tag);
                    int index3 = m_ShapeEnvController.detectableTags3.IndexOf(collider.gameObject.tag);

                    if (index1 != -1)
                    {
                        numParticles ++;
                        // The running count overwrites the cell each time, so the cell ends up
                        // holding the number of particle-tagged colliders in the box.
                        m_ShapeEnvController.gridBuffer.Write(0, x, z, numParticles);
                    }
                    if (index2 != -1)
                    {
                        // Ground and mold are presence flags: a single hit and many hits both
                        // write 1.
                        m_ShapeEnvController.gridBuffer.Write(1, x, z, 1f);
                    }
                    if (index3 != -1)
                    {
                        m_ShapeEnvController.gridBuffer.Write(2, x, z, 1f);
                    }
                }
            }
        }
        // Channels 0, 1 and 2 become the particle counts, ground flags and mold flags for the
        // texture.
        UpdateTexture2D(m_ShapeEnvController.gridBuffer.Read(0),m_ShapeEnvController.gridBuffer.Read(1),m_ShapeEnvController.gridBuffer.Read(2));
         
        }   


    }
}

}

using System.Collections.Generic;
using UnityEngine;
using Unity.MLAgents.SideChannels;

/// <summary>
/// Side channel to the trainer: sends the particle positions and keeps the float the trainer answers.
/// </summary>
public class ParticlePositionChannel : SideChannel
{
    /// <summary>The trainer's last answer; the controllers take its negative as reward.</summary>
    public float message;

    public ParticlePositionChannel()
    {
        ChannelId = new System.Guid("adcf8c87-5f92-4b6f-b5c4-3d3d7a28de4f");
    }

    protected override void OnMessageReceived(IncomingMessage msg)
    {
        message = msg.ReadFloat32();
    }

    /// <summary>Queues one message: the positions as one float list of x, y, z triples.</summary>
    public void SendParticlePositions(List<Vector3> positions)
    {
        var floats = new List<float>();
        foreach (var position in positions)
        {
            floats.Add(position.x);
            floats.Add(position.y);
            floats.Add(position.z);
        }
        var msg = new OutgoingMessage();
        msg.WriteFloatList(floats);
        QueueMessageToSend(msg);
    }
}

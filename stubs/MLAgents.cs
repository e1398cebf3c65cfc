// Stand-in for Unity ML-Agents (Unity.MLAgents, .Actuators, .Sensors, .SideChannels): not served by
// any registry here. Only the members that src/ and the example call. As ML-Agents does with no model
// set, the academy asks each agent's Heuristic for its actions; queued side channel messages go to the
// trainer stand-in (stubs/Trainer.cs), whose answers come back at the start of the next step.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using Unity.MLAgents.SideChannels;

namespace Unity.MLAgents
{
    public abstract class Agent : MonoBehaviour
    {
        /// <summary>Steps in an episode; 0 means no limit. Set in the editor.</summary>
        public int MaxStep;
        /// <summary>The size of the continuous action space, set in the editor's behaviour parameters.</summary>
        public int NumContinuousActions;
        int stepCount;
        bool inEpisode;
        float cumulativeReward;
        float[] observations = new float[0];

        protected virtual void OnEnable()
        {
            Academy.EnsureInScene();
            Initialize();
        }

        public virtual void Initialize() { }
        public virtual void OnEpisodeBegin() { }
        public virtual void CollectObservations(VectorSensor sensor) { }
        public virtual void Heuristic(in ActionBuffers actionsOut) { }
        public virtual void OnActionReceived(ActionBuffers actionBuffers) { }

        public void AddReward(float increment) => cumulativeReward += increment;

        public float GetCumulativeReward() => cumulativeReward;

        /// <summary>The observations collected in the last step.</summary>
        public IReadOnlyList<float> GetObservations() => observations;

        /// <summary>One academy step: a new episode on the first step and after MaxStep steps, then observe and act.</summary>
        internal void Step()
        {
            if (!inEpisode || MaxStep > 0 && stepCount >= MaxStep)
            {
                inEpisode = true;
                stepCount = 0;
                cumulativeReward = 0;
                OnEpisodeBegin();
            }
            var sensor = new VectorSensor();
            CollectObservations(sensor);
            observations = sensor.observations.ToArray();
            var actions = new ActionBuffers(new float[NumContinuousActions]);
            Heuristic(in actions);
            OnActionReceived(actions);
            stepCount++;
        }
    }

    /// <summary>The academy, on a hidden object of the scene, stepped in each fixed step.</summary>
    internal class Academy : MonoBehaviour
    {
        static Academy current;
        readonly List<(System.Guid id, byte[] message)> answers = new List<(System.Guid, byte[])>();

        internal static Academy EnsureInScene()
        {
            if (current == null || !current.gameObject.inScene)
                current = new GameObject("Academy").AddComponent<Academy>();
            return current;
        }

        void FixedUpdate()
        {
            foreach (var (id, message) in answers)
                if (SideChannelManager.channels.TryGetValue(id, out var channel))
                    channel.Receive(message);
            answers.Clear();
            foreach (var agent in FindObjectsOfType<Agent>())
                agent.Step();
            foreach (var channel in SideChannelManager.channels.Values)
            {
                foreach (var message in channel.queued)
                    if (Trainer.PythonTrainer.Answer(channel.ChannelId, message) is byte[] answer)
                        answers.Add((channel.ChannelId, answer));
                channel.queued.Clear();
            }
        }
    }
}

namespace Unity.MLAgents.Actuators
{
    public readonly struct ActionSegment<T> where T : struct
    {
        readonly T[] array;

        public ActionSegment(T[] array) { this.array = array; }

        public T this[int index]
        {
            get => array[index];
            set => array[index] = value;
        }
    }

    public readonly struct ActionBuffers
    {
        public ActionSegment<float> ContinuousActions { get; }

        public ActionBuffers(float[] continuousActions) { ContinuousActions = new ActionSegment<float>(continuousActions); }
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        internal readonly List<float> observations = new List<float>();

        public void AddObservation(Vector3 observation) => observations.AddRange(new[] { observation.x, observation.y, observation.z });

        public void AddObservation(Quaternion observation) => observations.AddRange(new[] { observation.x, observation.y, observation.z, observation.w });
    }
}

namespace Unity.MLAgents.SideChannels
{
    public abstract class SideChannel
    {
        internal readonly List<byte[]> queued = new List<byte[]>();

        public System.Guid ChannelId { get; protected set; }

        protected abstract void OnMessageReceived(IncomingMessage msg);

        protected void QueueMessageToSend(OutgoingMessage msg) => queued.Add(msg.ToByteArray());

        internal void Receive(byte[] message) => OnMessageReceived(new IncomingMessage(message));
    }

    /// <summary>Registrations outlive a scene; an id may only be registered once until it is unregistered.</summary>
    public static class SideChannelManager
    {
        internal static readonly Dictionary<System.Guid, SideChannel> channels = new Dictionary<System.Guid, SideChannel>();

        public static void RegisterSideChannel(SideChannel sideChannel)
        {
            if (channels.ContainsKey(sideChannel.ChannelId))
                throw new System.ArgumentException($"A side channel with id {sideChannel.ChannelId} is already registered.");
            channels[sideChannel.ChannelId] = sideChannel;
        }

        public static void UnregisterSideChannel(SideChannel sideChannel) => channels.Remove(sideChannel.ChannelId);
    }

    /// <summary>Little-endian floats; a list is its count, then its floats.</summary>
    public class OutgoingMessage
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public OutgoingMessage() { writer = new BinaryWriter(stream); }

        public void WriteFloat32(float value) => writer.Write(value);

        public void WriteFloatList(IList<float> floatList)
        {
            writer.Write(floatList.Count);
            foreach (var value in floatList)
                writer.Write(value);
        }

        internal byte[] ToByteArray()
        {
            writer.Flush();
            return stream.ToArray();
        }
    }

    public class IncomingMessage
    {
        readonly BinaryReader reader;

        internal IncomingMessage(byte[] data) { reader = new BinaryReader(new MemoryStream(data)); }

        public float ReadFloat32() => reader.ReadSingle();

        public IList<float> ReadFloatList()
        {
            var floats = new List<float>();
            for (int count = reader.ReadInt32(); count > 0; count--)
                floats.Add(reader.ReadSingle());
            return floats;
        }
    }
}

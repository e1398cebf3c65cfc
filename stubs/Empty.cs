// Stand-ins for namespaces that src/ imports but takes nothing from (Barracuda, Unity.Collections,
// UI Elements, ML-Agents demonstrations): none is served by a registry here.
namespace Unity.Barracuda { }
namespace Unity.Collections { }
namespace UnityEngine.UIElements { }
namespace Unity.MLAgents.Demonstrations { }

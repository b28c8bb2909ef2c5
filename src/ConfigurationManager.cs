using System.Collections.Generic;
using TrackLayout.Behaviours;
using UnityEngine;

// The named data nodes of a loaded track, children of this object: "default", the track's own start line and
// checkpoints, and the network start points sub-races are started from, named by their kind ("drift", "time",
// "tandem", "clipping" when the track has clipping zones, "xds" when it has XDS sectors; UICreateCompetitionContext
// sorts them by these prefixes). They are made from what the layout built: the CheckpointManager's start line and
// checkpoints. Activating a CheckpointsData node points the CheckpointManager at its start line and checkpoints.
public class ConfigurationManager : MonoBehaviour
{
    public const string DEFAULT_NODE = "default";

    private readonly List<Component> m_nodes = new List<Component>();
    private readonly List<Component> m_networkNodes = new List<Component>();
    private CheckpointManager m_checkpointManager;
    private Component m_active;

    // The network node activated last (null after a default node was activated).
    public CheckpointsData lastNetworkPoint { get; private set; }

    // The manager of the track the CheckpointManager belongs to, made on its object on first use.
    public static ConfigurationManager GetOrCreate(CheckpointManager checkpointManager)
    {
        if (checkpointManager == null)
            return FindObjectOfType<ConfigurationManager>();
        var config = checkpointManager.GetComponent<ConfigurationManager>();
        if (config == null)
            config = checkpointManager.gameObject.AddComponent<ConfigurationManager>();
        config.Build(checkpointManager);
        return config;
    }

    private void Build(CheckpointManager checkpointManager)
    {
        if (m_checkpointManager == checkpointManager && m_nodes.Count > 0)
            return;
        m_checkpointManager = checkpointManager;
        Clear(m_nodes);
        Clear(m_networkNodes);

        m_nodes.Add(MakeNode(DEFAULT_NODE));
        m_networkNodes.Add(MakeNode("drift"));
        m_networkNodes.Add(MakeNode("time"));
        m_networkNodes.Add(MakeNode("tandem"));
        if (checkpointManager.clippingObjects.Count > 0)
            m_networkNodes.Add(MakeNode("clipping"));
        LegacyTrackContainer sectors = TrackLayoutController.instance.legacyTrackContainer;
        if (sectors != null && sectors.sectors.Count > 0)
            m_networkNodes.Add(MakeNode("xds"));
        m_active = m_nodes[0];
    }

    private CheckpointsData MakeNode(string nodeName)
    {
        var go = new GameObject(nodeName);
        go.transform.SetParent(transform, false);
        var data = go.AddComponent<CheckpointsData>();
        data.startLine = m_checkpointManager.startLine;
        data.checkpoints = new List<Checkpoint>(m_checkpointManager.checkpoints);
        return data;
    }

    private static void Clear(List<Component> nodes)
    {
        foreach (var node in nodes)
        {
            if (node != null)
                Destroy(node.gameObject);
        }
        nodes.Clear();
    }

    public List<string> GetAllNetworkNodes()
    {
        var names = new List<string>();
        foreach (var node in m_networkNodes)
        {
            if (node != null)
                names.Add(node.name);
        }
        return names;
    }

    public T GetAndActivateData<T>(string nodeName) where T : Component
    {
        T data = Find<T>(m_nodes, nodeName);
        if (data != null)
        {
            Activate(data);
            lastNetworkPoint = null;
        }
        return data;
    }

    public T GetAndActivateNetworkData<T>(string nodeName) where T : Component
    {
        T data = Find<T>(m_networkNodes, nodeName);
        if (data != null)
        {
            Activate(data);
            lastNetworkPoint = data as CheckpointsData;
        }
        return data;
    }

    // The active node of that type, else the first one.
    public T GetDataByType<T>() where T : Component
    {
        if (m_active is T active)
            return active;
        foreach (var node in m_nodes)
        {
            if (node is T data)
                return data;
        }
        return null;
    }

    private static T Find<T>(List<Component> nodes, string nodeName) where T : Component
    {
        foreach (var node in nodes)
        {
            if (node != null && node.name == nodeName && node is T data)
                return data;
        }
        return null;
    }

    private void Activate(Component node)
    {
        m_active = node;
        var checkpoints = node as CheckpointsData;
        if (checkpoints == null || m_checkpointManager == null)
            return;
        StartLine line = checkpoints.GetStartLine();
        bool changed = m_checkpointManager.startLine != line;
        m_checkpointManager.startLine = line;
        m_checkpointManager.checkpoints = new List<Checkpoint>(checkpoints.checkpoints);
        if (changed)
            m_checkpointManager.ResetRace();
    }
}

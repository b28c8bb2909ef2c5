/*
 * Shares chat endpoints by URI with reference counting. Get creates and connects an endpoint on
 * first use or raises its count, and Release lowers the count and stamps the time. Each frame, the
 * update hook evicts at most one endpoint that has had no references for over 60 seconds of
 * unscaled time. It also reconnects any referenced endpoint that a Get flagged and that is not
 * connected.
 */
using UnityEngine;
using System.Collections.Generic;

namespace chats
{
public static class ChatClientEndpointManager
{
    static Dictionary<string, EndPointDescriptor> m_endpoints;

    class EndPointDescriptor
    {
        public ChatClientEndpoint endpoint;
        /// <summary>
        /// Can drop below zero if released more often than taken; any value at or below zero counts
        /// as unused.
        /// </summary>
        public int refCount;
        public float releasedTime;
        public bool requested;
    }

    static ChatClientEndpointManager()
    {
        m_endpoints = new Dictionary<string, EndPointDescriptor>();
        TimeController.onUpdate += () =>
        {
            foreach (var endpoint in m_endpoints.Values)
            {
                if (endpoint.refCount <= 0)
                {
                    // Example: released at 100 s, the endpoint is evicted on the first frame after
                    // 160 s unless a Get raises the count first.
                    if (Time.unscaledTime > endpoint.releasedTime + 60f)
                    {
                        endpoint.endpoint.Disconnect();
                        m_endpoints.Remove(endpoint.endpoint.uri);
                        // Leaves the loop because removing from the dictionary invalidates the
                        // enumerator; further expired entries wait for later frames.
                        break;
                    }
                }
                else
                {
                    if (endpoint.requested)
                    {
                        endpoint.requested = false;
                        if(!endpoint.endpoint.isConnected)
                            endpoint.endpoint.Connect();
                    }
                }
            }
        };
    }

    public static ChatClientEndpoint Get(string endpoint)
    {
        EndPointDescriptor desc;
        if (m_endpoints.TryGetValue(endpoint, out desc))
        {
            desc.refCount++;
        }
        else
        {
            desc = new EndPointDescriptor();
            desc.endpoint = new ChatClientEndpoint(endpoint);
            desc.refCount++;
            m_endpoints.Add(endpoint, desc);
            desc.endpoint.Connect();
        }

        desc.requested = true;
        return desc.endpoint;
    }

    /// <summary>
    /// Nulls the caller's reference; an endpoint no longer tracked is disconnected directly instead
    /// of counted.
    /// </summary>
    public static void Release(ref ChatClientEndpoint endpoint)
    {
        if (endpoint == null)
            return;

        EndPointDescriptor desc;
        if (m_endpoints.TryGetValue(endpoint.uri, out desc))
        {
            desc.refCount--;
            desc.releasedTime = Time.unscaledTime;
        }
        else
        {
            endpoint.Disconnect();
        }

        endpoint = null;
    }
}
}

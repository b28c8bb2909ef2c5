using System;
using UnityEngine;

namespace SyncMultiplayer
{
    // Placed under a network start point; describes the sub-race started there (a default one when absent).
    public partial class NetworkSubraceDescriptor : MonoBehaviour
    {
        [Serializable]
        public partial class Descriptor
        {
        }

        public Descriptor descriptor = new Descriptor();

        public static Descriptor GetDefault()
        {
            return new Descriptor();
        }
    }
}

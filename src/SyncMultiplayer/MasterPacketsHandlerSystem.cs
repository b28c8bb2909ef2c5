/*
 * Routes incoming packets to the delegates subscribed for their packet id. The single lazily
 * created instance scans, on first construction, every type DynamicTypesManager reports as
 * implementing ISingleMasterPacketAutoHandler. It creates each one and subscribes its Handle under
 * its OpCode, and Subscribe can add more handlers later. Handle then calls each delegate
 * registered for the packet's id, in subscription order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using SyncMultiplayer;

namespace SyncMultiplayer
{
	public class MasterPacketsHandlerSystem
	{
		private readonly Dictionary<PacketId, List<PacketHandleDelegate>> m_Handlers;
		private static MasterPacketsHandlerSystem m_Instance;

		public static MasterPacketsHandlerSystem GetInstance()
		{
			// The first call runs the constructor, so the handler scan happens once, on first use.
			return m_Instance ?? (m_Instance = new MasterPacketsHandlerSystem());
		}

		private MasterPacketsHandlerSystem()
		{
			m_Handlers = new Dictionary<PacketId, List<PacketHandleDelegate>>();

			foreach (Type t in DynamicTypesManager.GetInterfacedTypes<ISingleMasterPacketAutoHandler>())
			{
				// Activator.CreateInstance uses the type's parameterless constructor.
				object instance = Activator.CreateInstance(t);
				if (instance != null)
				{
					ISingleMasterPacketAutoHandler handler = instance as ISingleMasterPacketAutoHandler;
					Subscribe(handler.OpCode, handler.Handle);
				}
				else
				{
					Debug.LogError("NetworkHandlers: No handler for " + t.FullName);
				}
			}
		}

		public void Handle(NetworkPlayer sender, SmartfoxDataPackage data)
		{
			// Packets whose payload is empty are dropped before any lookup, so no handler ever
			// sees one.
			if (data.Data.Size() == 0) return;

			List<PacketHandleDelegate> handlers = null;

			// An id with no subscribers is ignored without logging.
			if (m_Handlers.TryGetValue(data.PacketIdValue, out handlers))
			{
				foreach (PacketHandleDelegate del in handlers)
				{
					del(sender, data);
				}
			}
		}

		public void Subscribe(PacketId id, PacketHandleDelegate handler)
		{
			// Null handlers are skipped. Duplicates are not checked, so subscribing the same
			// delegate twice makes it run twice per packet.
			if (handler == null) return;

			List<PacketHandleDelegate> handlers = null;

			if (!m_Handlers.TryGetValue(id, out handlers))
			{
				handlers = new List<PacketHandleDelegate>();
				m_Handlers.Add(id, handlers);
			}

			handlers.Add(handler);
		}
	}
}

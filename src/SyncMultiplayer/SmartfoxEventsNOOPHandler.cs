/*
 * Implements ISmartfoxEventsHandler with every callback left empty, so any connection, login,
 * room, user or message event delivered to it is ignored. Each method returns at once without
 * reading its arguments.
 */
using System.Collections.Generic;
using SyncMultiplayer;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace SyncMultiplayer
{
	/// <summary>
	/// An instance can stand in wherever an events handler is required but no reaction to SmartFox
	/// events is wanted.
	/// </summary>
	public class SmartfoxEventsNOOPHandler : ISmartfoxEventsHandler
	{
		public void OnInternalError(string message)
		{
		}

		public void OnStateChanged(ClientState previousState, ClientState newState)
		{
		}

		public void OnLoginError(short code, string message)
		{
		}

		public void OnSocketError(short code, string message)
		{
		}

		public void OnJoinedLobby(SmartfoxClient client)
		{
		}

		public void OnRoomAdded(Room room)
		{
		}

		public void OnRoomRemoved(Room room)
		{
		}

		public void OnRoomJoined(Room room)
		{
		}

		public void OnRoomVariablesUpdate(Room room, HashSet<string> changedProps)
		{
		}

		public void OnRoomJoinError(short code, string message)
		{
		}

		public void OnRoomCreateError(short code, string message)
		{
		}

		public void OnUserVariablesUpdate(SFSUser sender, HashSet<string> changedProps)
		{
		}

		public void OnPlayerJoinedRoom(User user)
		{
		}

		public void OnPlayerLeftRoom(User user)
		{
		}

		public void OnRoomMessage(SFSUser sender, ISFSObject data)
		{
		}

		public void OnServerCommand(string cmd, ISFSObject parameters)
		{
		}
	}
}

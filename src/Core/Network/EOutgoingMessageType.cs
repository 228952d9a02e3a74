/*
 * The session messages the client sends, named by what they carry. Each value is the message code
 * that OpCodes gives the same message (HeartbeatResponse is CMSG_HEARTBEAT_RESPONSE, 7), so a packet
 * built from one of these goes out under the code the server expects. All fit in a byte.
 */
namespace BELRIRA.Core.Network
{
	internal enum EOutgoingMessageType : byte
	{
		HeartbeatResponse = BELRIRA.Packets.OpCodes.CMSG_HEARTBEAT_RESPONSE,
		ClientStackTrace = BELRIRA.Packets.OpCodes.CMSG_CLIENT_STACK_TRACE,
		AccountNote = BELRIRA.Packets.OpCodes.CMSG_ACCOUNT_NOTE,
		SpeedRunDataRequest = BELRIRA.Packets.OpCodes.CMSG_SPEEDRUNDATA_REQUEST,
		ChangeLocation = BELRIRA.Packets.OpCodes.CMSG_CHANGE_LOCATION,
		Message = BELRIRA.Packets.OpCodes.CMSG_MESSAGE,
		AfkStatusUpdate = BELRIRA.Packets.OpCodes.CMSG_AFK_UPDATE,
		ContextMenuAcknowledgement = BELRIRA.Packets.OpCodes.CMSG_CONTEXT_MENU_CLICK,
		PromptStringResponse = BELRIRA.Packets.OpCodes.CMSG_PROMPT_RESPONSE,
		MessageLocalizedMissing = BELRIRA.Packets.OpCodes.CMSG_LOCALIZATION_MISSING
	}
}

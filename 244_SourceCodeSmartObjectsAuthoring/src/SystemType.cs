/*
 * Lists eleven system value kinds covering this SmartObject, the connected user, and server date
 * and time.
 */
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	public enum SystemType
	{
		ThisSmartObjectName,
		ThisSmartObjectDisplayName,
		ThisSmartObjectGuid,
		ConnectedUserFQN,
		ConnectedUserEmail,
		ConnectedUserName,
		ConnectedUserDisplayName,
		ConnectedUserManager,
		ServerDate,
		ServerTime,
		ServerDateTime
	}
}

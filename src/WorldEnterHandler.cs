/*
 * Callback shape for entering the world: serial, game id, account seconds, UTC login time and game
 * time.
 */
using System;

namespace BELRIRA
{
	internal delegate void WorldEnterHandler(Serial serial, int gameID, int accountTimeSeconds, DateTime loginTimeUtc, float gameTimeSeconds);
}

/*
 * Contract for writing the contents of a battle round. It covers mobile status updates and
 * messages whose text depends on the recipient, with one or two targets and a messageElse text for
 * the rest. It also covers damage-over-time entries carrying a kill count and pauses given in
 * milliseconds.
 */
using BELRIRA.Legacy.Assets.Constants;
using BELRIRA.Legacy.Entities;

namespace BELRIRA.Legacy.Systems.Battle
{
    internal interface IRoundPacket
    {
        void WriteUpdateStatus(IMobile m);

        void WriteMessage_Selective(EMessageType type, Serial target, string messageTarget, string messageElse);
        void WriteMessage_Single(EMessageType type, Serial target, string messageTarget);
        void WriteMessage_SelectiveTwo(EMessageType type, Serial target1, string messageTarget1, Serial target2, string messageTarget2, string messageElse);

        void WriteDamageOverTime(IMobile c, string dotName, int killCount);

        void WritePause(int milliseconds);
    }
}

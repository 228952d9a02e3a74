/*
 * Hosts the tavern as one active submode at a time, switched through the SubMode setter. Setting a
 * different submode clears the client state's target, disposes the old submode and initializes the
 * new one; setting the same instance does nothing. The chatroom opens from the constructor, and
 * guilds are switched locally, but boards and records only appear when the server's reply event
 * arrives. Update is forwarded to the active submode, and disposal clears the chat cache and then
 * the submode.
 */
using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.IO;
using BELRIRA.Core.Modes;
using BELRIRA.Core.Network;
using BELRIRA.Packets.Login;
using BELRIRA.Packets.Tavern;
using BELRIRA.Legacy.Client.Modes.Tavern;
using BELRIRA.Legacy.Client.UI.Views;
using BELRIRA.Legacy.Systems.Chat;

namespace BELRIRA.Legacy.Client.Modes
{
    class ModeTavern : AMode
    {
        internal string[] SavedChatMessages;
        internal ChatMessage[] ShownChatMessages;

        private ATavernSubmode _ChildMode;

        protected ATavernSubmode SubMode
        {
            get
            {
                return _ChildMode;
            }
            set
            {
                // Without this check, assigning the current submode again would dispose it and
                // then initialize the disposed object.
                if (value == _ChildMode) return;

                // Disconnect from servicing target.
                CoreBusServices.Get<ClientState>(false)?.ClearTarget();

                // Dispose of old and initialize new.
                _ChildMode?.Dispose();
                _ChildMode = value;
                _ChildMode?.Initialize();
            }
        }

        /// <summary>
        /// The first chatroom is created with false, while later chatroom requests pass true.
        /// </summary>
        internal ModeTavern()
        {
            // Register sinks.
            EventSink.SocialBoardMessage
                += EventSink_TavernBoardMessage;
            EventSink.SocialRecordsMessage
                += EventSink_TavernRecordsMessage;

            // Open chatroom.
            SubMode = new SubmodeChatroom(this, false);
        }

        protected sealed override void OnInitialize()
        {
            // Play music.
            CoreBusServices.Get<AudioService>(true).
                PlayMusicGame("128-Tavern.mp3", false);
        }

        protected sealed override void  OnDispose()
        {
            EventSink.SocialBoardMessage
                -= EventSink_TavernBoardMessage;
            EventSink.SocialRecordsMessage
                -= EventSink_TavernRecordsMessage;

            // The chat cache is cleared before SubMode is set to null, which disposes the active
            // submode through the setter.
            CoreBusServices.Get<ClientState>(false)?.ChatCache.ClearAllMessages(true); SubMode = null;
        }

        protected sealed override void  OnUpdate(double totalSeconds, double frameSeconds)
        {
            SubMode?.Update(totalSeconds, frameSeconds);
        }
        
        #region Event sink

        /// <summary>
        /// An existing boards submode is reused; otherwise one is created and installed, and either
        /// way sm refers to the active instance before the message is handed to it.
        /// </summary>
        void EventSink_TavernBoardMessage(
            SmsgTavernBoardMessage p)
        {
            if (!(SubMode is SubmodeBoards sm))
                SubMode = sm = new SubmodeBoards(this);
            
            sm.ReceiveMessage(p);
        }

        private void EventSink_TavernRecordsMessage(SmsgTavernRecordsMessage p)
        {
            if (!(SubMode is SubmodeRecords sm))
                SubMode = sm = new SubmodeRecords(this);
            
            sm.ReceiveMessage(p);
        }
        #endregion

        #region Request submodes
        internal void RequestSubmodeChatroom()
        {
            SubMode = new SubmodeChatroom(this, true);
        }

        /// <summary>
        /// Sends only a request; the switch to boards happens when the server's board message
        /// arrives.
        /// </summary>
        internal void RequestSubmodeBoards()
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).
                Send(CmsgTavernBoardMessage.RequestBoardList());
        }

        /// <summary>
        /// Unlike boards and records, guilds switch locally without waiting for the server.
        /// </summary>
        internal void RequestSubmodeGuilds()
        {
            if (!(SubMode is SubmodeGuilds sm))
                SubMode = sm = new SubmodeGuilds(this);
            
            sm.ShowInitialScreen();
        }

        /// <summary>
        /// Like boards, the records submode only appears once the server's records message arrives.
        /// </summary>
        internal void RequestSubmodeRecords()
        {
            CoreBusServices.Get<ClientPacketHandlers>(true).
                Send(CmsgTavernRecordsMessage.RequestIndex());
        }
        #endregion
    }
}

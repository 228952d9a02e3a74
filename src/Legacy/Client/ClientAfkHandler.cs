/*
 * Tracks whether the window has been inactive for at least 600 seconds and sends a CmsgAfkUpdate
 * through ClientPacketHandlers when that state changes. Initialize sends a not-AFK status once,
 * Slice is meant to be polled, and Dispose stops further sends and unregisters the handler.
 */
using BELRIRA.Core;
using BELRIRA.Packets;

namespace BELRIRA.Legacy.Client
{
   internal class ClientAfkHandler
   {
      #region Private Members

      private bool _IsAfk;
      private bool _IsDisposed;

      #endregion

      #region Methods

      internal ClientAfkHandler Initialize()
      {
         _IsAfk = false;
         SendStatus();
         return this;
      }

      internal void Slice()
      {
         var isAfk = CoreBusServices.Get<Core.Input.IInput>(true).SecondsSinceWindowWasLastActive >= 600d;
         // Send only on a transition, so repeated polls while idle or active produce no packets.
         if (_IsAfk != isAfk)
         {
            _IsAfk = isAfk;
            SendStatus();
         }
      }

      private void SendStatus()
      {
         if (_IsDisposed)
         {
            return;
         }
         // The ?. skips the send when Get returns null instead of a handler.
         CoreBusServices.Get<ClientPacketHandlers>(false)?.Send(new CmsgAfkUpdate(_IsAfk));
      }
      #endregion

      #region Dispose

      /// <summary>
      ///   Dispose this object when finished
      /// </summary>
      public void Dispose()
      {
         if (_IsDisposed)
         {
            return;
         }
         _IsDisposed = true;
         CoreBusServices.Unregister<ClientAfkHandler>(true);
      }

      #endregion
   }
}

/*
 * Picks and installs the pointer that the user interface draws. UiPointerController registers
 * itself with CoreBusServices when built and unregisters in its finalizer. Each SetPointerType or
 * UpdateCursor call either shows a UiCursorItem for the item the client state reports as picked
 * up, or a UiCursorPointer cut from a shared cursor sheet. The pointer object is replaced only
 * when the held item or the pointer type changes. UiCursorPointer draws a fixed region offset from
 * the mouse; UiCursorItem draws the item's 32-unit icon centred on the mouse, with an optional
 * count label.
 */
using BELRIRA.Assets;
using BELRIRA.Core;
using BELRIRA.Core.Constants;
using BELRIRA.Core.Display;
using BELRIRA.Core.Extensions;
using BELRIRA.Core.UI;
using BELRIRA.Core.UI.Interfaces;
using BELRIRA.Core.Utilities;
using BELRIRA.Legacy.Assets.Icons;
using BELRIRA.Legacy.Entities.Yserbius;

using Microsoft.Xna.Framework;

namespace BELRIRA.Legacy.Client.UI.Cursors
{
	internal class UiPointerController : IPointerController
	{
		/// <summary>
		/// The last requested type, stored even while a held item is shown, so UpdateCursor can
		/// restore it once the item is gone or hidden.
		/// </summary>
		private EPointerType _CursorType;

		/// <summary>
		/// A held item replaces the cursor only while ShowPickedupItemOnThisGameMode is true and
		/// HidePickedupItem is false.
		/// </summary>
		internal bool HidePickedupItem { get; set; }
		internal bool ShowPickedupItemOnThisGameMode { get; set; } = true;

		internal UiPointerController()
		{
			CoreBusServices.Register(this, true);
		}

		~UiPointerController()
		{
			CoreBusServices.Unregister<UiPointerController>(true);
		}

		/// <summary>
		/// Re-runs the choice with the stored type; call it after the held item or either flag
		/// changes.
		/// </summary>
		internal void UpdateCursor()
		{
			SetPointerType(_CursorType);
		}

		public void SetPointerType(EPointerType cursorType)
		{
			_CursorType = cursorType;

			UiCursorItem currAsCursorItem = CoreBusServices.Get<UserInterface>(true).Pointer as UiCursorItem;
			// The null-conditional treats a missing client state as holding no item.
			YsItem heldItem = CoreBusServices.Get<ClientState>(false)?.GetPickedUpItem<YsItem>();

			if (ShowPickedupItemOnThisGameMode && !HidePickedupItem && heldItem != null)
			{
				// A new UiCursorItem, with its texture and label, is built only when a different
				// item is held.
				if (heldItem != currAsCursorItem?.Item)
					CoreBusServices.Get<UserInterface>(true).Pointer = new UiCursorItem(heldItem);

				return;
			}

			// After a held item goes away, the current pointer type is HeldItem, which differs
			// from any requested type, so a fresh cursor is built.
			if (CoreBusServices.Get<UserInterface>(true).Pointer?.PointerType == _CursorType)
				return;

			const float SIZE = 31;
			Vector2 size = new Vector2(SIZE);

			// Example: a legacy size half the current internal size gives 0.5, shrinking the
			// 31-unit cursor to 15.5 and the (-4,-4) offset to (-2,-2).
			Vector2 playSize = Vector2.One;
			if (!Settings.IsHiResMode)
			{
				// only scale to effectively fix cursor art for odd-sized UI layouts, eg hi-res modern art at low-res legacy art
				// otherwise standard cursor is fine at legacy layout and draws at lo-res, as a standard properly-sized cursor would in any layout
				Vector2 vLegacy = ResolutionInternal.SizeLegacy.ToVector2();
				Vector2 vIntern = ResolutionInternal.Current.ToVector2();
				playSize = vLegacy / vIntern;
			}

			// 31/128 ≈ 0.2422 per axis; with starting U values 0, 0.25 and 0.5, the cells sit 32
			// units apart on a 128-unit sheet.
			Vector2 texPerPixel = new Vector2(SIZE / 128f, SIZE / 128f);

			// Types with no case here, such as HeldItem, leave the current pointer unchanged.
			switch (cursorType)
			{
				// 31px
				case EPointerType.Standard:
					CoreBusServices.Get<UserInterface>(true).Pointer = new UiCursorPointer(_CursorType,
							size,
							MakeUV(new Vector2(0.00f, 0.0f), Vector2.Zero, texPerPixel),
							new Vector2(-4, -4),
							playSize);
					break;

				case EPointerType.Waiting:
					CoreBusServices.Get<UserInterface>(true).Pointer = new UiCursorPointer(_CursorType,
							size,
							MakeUV(new Vector2(0.25f, 0.0f), Vector2.Zero, texPerPixel),
							new Vector2(-10, -11),
							playSize);
					break;

				case EPointerType.Targetting:
					CoreBusServices.Get<UserInterface>(true).Pointer = new UiCursorPointer(_CursorType,
							size,
							MakeUV(new Vector2(0.50f, 0.0f), Vector2.Zero, texPerPixel),
							new Vector2(-10, -11),
							playSize);
					break;
			}
		}


		/// <summary>
		/// Returns (left, top, right, bottom); for Waiting that is (0.25, 0, 0.4922, 0.2422).
		/// </summary>
		private Vector4 MakeUV(Vector2 position, Vector2 offset, Vector2 size)
			=> new Vector4(position.X + offset.X, position.Y + offset.Y, position.X + offset.X + size.X, position.Y + offset.Y + size.Y);
	}


	internal class UiCursorPointer : IPointer
	{
		private readonly IBelriraTexture _Texture;
		private readonly Vector2 _ScreenSize;
		private readonly Vector4 _UV;
		private readonly Vector2 _ScreenOffset;
		private EPointerType _CursorType;

		public EPointerType PointerType => _CursorType;

		internal UiCursorPointer(EPointerType cursorType, Vector2 size, Vector4 uv, Vector2 screenOffset, Vector2? screenScale = null)
		{
			_CursorType = cursorType;
			if (!screenScale.HasValue)
				screenScale = Vector2.One;

			_Texture = BelriraTexture.FromFile(@"Common\Textures\cursors.png", null, false, false);
			// Size and offset are scaled once here by screenScale; Draw applies magnifyFactor on
			// each frame.
			_ScreenSize = size * screenScale.Value;
			_UV = uv;
			_ScreenOffset = screenOffset * screenScale.Value;
		}

		public void Draw(IUIDisplayBatch batch, Vector2 mousePosition, Vector2 magnifyFactor)
		{
			mousePosition += _ScreenOffset * magnifyFactor;
			
			batch.DrawUI(_Texture, new Vector3(mousePosition.X, mousePosition.Y, 0),
					_ScreenSize * magnifyFactor,
					_UV, null, null, true);
		}
	}

	internal class UiCursorItem : IPointer
	{
		private readonly YsItem _Item;
		private readonly Vector4 _DrawData;
		private readonly Core.UI.Text.RenderedText _StackOrChargesLabel;

		public EPointerType PointerType => EPointerType.HeldItem;
		public IBelriraTexture Texture { get; internal set; }

		internal UiCursorItem(YsItem item)
		{
			_Item = item;

			Texture = BelriraTexture.FromFile(MedievaIconFile.GetFullPathFromEnum(_Item.IconFile), null, false, false);
			Texture = Texture.GetTileTexture(_Item.IconIndex, 32);
			_DrawData = DataUtility.MakePaletteZ(_Item.Palette);

			// Charges take priority: MaxCharges 5 with Charges 3 labels "3"; a stack item with
			// StackCurrent 1 gets no label.
			if ((_Item.MaxCharges > 0 && _Item.Charges > 0) || (_Item.StackMax > 1 && _Item.StackCurrent > 1))
			{
				int value = _Item.MaxCharges > 0 ? _Item.Charges : _Item.StackCurrent;
				string color = _Item.MaxCharges > 0 ? "caf" : "eee";
				_StackOrChargesLabel = new Core.UI.Text.RenderedText(Html.Build(Html.SpanSmall(color, true), value), 200, true, false);
			}
		}

		internal YsItem Item => _Item;

		public void Draw(IUIDisplayBatch batch, Vector2 mousePosition, Vector2 magnifyFactor)
		{
			// Both axes use the width ratio; for example, a hi-res width twice the current width
			// doubles the icon.
			Vector2 ratio = new Vector2((float)ResolutionInternal.SizeHiRes.X / ResolutionInternal.Current.X);
			magnifyFactor *= ratio;

			Vector2 halfSize = new Vector2(16) * magnifyFactor;
			Vector2 fullSize = new Vector2(32) * magnifyFactor;
			batch.DrawUI(Texture, new Vector3(mousePosition - halfSize, 0), fullSize, null, null, _DrawData);

			if (_StackOrChargesLabel != null)
			{
				// Right-aligns the label so its right edge sits 20 units right of the mouse and 9
				// units below it.
				Vector2 labelOffset = new Vector2(20 - _StackOrChargesLabel.Width, 9) * magnifyFactor;
				_StackOrChargesLabel.Draw(batch, mousePosition + labelOffset, magnifyFactor.X);
			}
		}
	}
}
